/*
 * Adds a step to service installation: after the base installers register the service, four
 * settings taken from the install-time parameters are written into the executable's config file,
 * and that section is encrypted.
 */
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Configuration;

namespace ValueDmainDDNSClientService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // The base call runs the installers added in InitializeComponent, so the service is
            // registered before its settings are written.
            base.Install(stateSaver);

            // 登録情報の暗号化
            Configuration config = ConfigurationManager.OpenExeConfiguration(Context.Parameters["dir"] + "ValueDmainDDNSClientService.exe");
            // Parameter values come from the installer command line, and "dir" is joined to the
            // file name with no separator added, so it must end with one.
            config.AppSettings.Settings.Add("Domain Name", Context.Parameters["domain_name"]);
            config.AppSettings.Settings.Add("Host Name", Context.Parameters["host_name"]);
            config.AppSettings.Settings.Add("Password", Context.Parameters["password"]);
            config.AppSettings.Settings.Add("ValueDmain BaseURL", Context.Parameters["base_url"]);

            // RSA protection encrypts appSettings on disk, and ConfigurationManager decrypts it
            // when the service reads it, so Service1 contains no decryption step.
            config.AppSettings.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
            // ForceSave makes the protected section get written even though Modified mode
            // otherwise saves only changed sections.
            config.AppSettings.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
