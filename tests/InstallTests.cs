/*
 * Runs the service's ProjectInstaller against a copy of the service executable and its config in a
 * fresh temporary directory, as the installer host would, then checks the result: the raw config
 * text must not hold the password, yet the settings read back must equal the entered values.
 */
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using ValueDmainDDNSClientService;
using Xunit;

public class InstallTests
{
    [Fact]
    public void InstallWritesTheFourSettingsEncryptedIntoTheExeConfig()
    {
        // The trailing slash matches the /dir=BINDIR/ form the installer host passes.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "/";
        string exe = dir + "ValueDmainDDNSClientService.exe";
        File.Copy(typeof(Service1).Assembly.Location, exe);
        // OpenExeConfiguration(exe) reads exe + ".config", so the config must sit beside the
        // copied executable.
        File.Copy(typeof(Service1).Assembly.Location + ".config", exe + ".config");

        // As the installer host joins it: a Context holding the /name=value parameters, then Install.
        ProjectInstaller installer = new ProjectInstaller { Context = new InstallContext() };
        installer.Context.Parameters["dir"] = dir;
        installer.Context.Parameters["domain_name"] = "example.test";
        installer.Context.Parameters["host_name"] = "home";
        installer.Context.Parameters["password"] = "plain-password";
        installer.Context.Parameters["base_url"] = "http://127.0.0.1:8245/";
        installer.Install(new Hashtable());

        Assert.DoesNotContain("plain-password", File.ReadAllText(exe + ".config"));
        // ConfigurationManager decrypts protected sections as it reads them, so these values come
        // back as entered.
        KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
        Assert.Equal(new[] { "example.test", "home", "plain-password", "http://127.0.0.1:8245/", "60000" },
            new[] { settings["Domain Name"].Value, settings["Host Name"].Value, settings["Password"].Value, settings["ValueDmain BaseURL"].Value, settings["Service Timer Interval"].Value });
    }
}
