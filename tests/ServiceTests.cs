using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Timers;
using ValueDmainDDNSClientService;
using Xunit;

// Drives Service1 as the service host does (OnStart, then the timer's tick) and reads what it
// wrote to Mono's file-backed event log. The check runs against the provider stand-in, whose
// updates land in /etc/hosts; each test puts the file back as it found it.
public class ServiceTests : IDisposable
{
    private const string HostsFile = "/etc/hosts";
    // Characters that a query string reserves must reach the provider as they are.
    private const string Password = "se+cret#1";
    private readonly string TempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    private readonly string Hosts = File.ReadAllText(HostsFile);
    private Process Provider;
    private AppDomain Domain;
    private ServiceHost Service;

    public ServiceTests()
    {
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + TempDir);
    }

    public void Dispose()
    {
        if (Domain != null) AppDomain.Unload(Domain);
        if (Provider != null) Provider.Kill();
        File.WriteAllText(HostsFile, Hosts);
    }

    [Fact]
    public void StartWithAnEmptySettingLogsTheErrorAndLeavesTheTimerStopped()
    {
        Start("", "http://127.0.0.1:9/");

        Assert.Equal(new[] { "インストール時のすべての登録情報が入力されていません。" }, Messages());
        Assert.False(Service.TimerEnabled());
    }

    [Fact]
    public void CheckUpdatesAnOldRecordAndThenFindsNothingToUpdate()
    {
        Start(Password, StartProvider(HostsFile));
        Assert.True(Service.TimerEnabled());

        Service.Call("ServerTimer_Elapsed", null, null);
        Service.Call("ServerTimer_Elapsed", null, null);

        Assert.Equal(new[] {
            "登録されているIPアドレスとグローバルIPが異なります。",
            "グローバルIPアドレスの更新に成功しました。",
            "登録されているIPアドレスは更新する必要はありません。" }, Messages());
    }

    [Fact]
    public void CheckWithAWrongPasswordLogsTheWarning()
    {
        Start("wrong", StartProvider(HostsFile));

        Service.Call("ServerTimer_Elapsed", null, null);

        Assert.Equal(new[] {
            "登録されているIPアドレスとグローバルIPが異なります。",
            "登録されているパスワードが一致しません。" }, Messages());
        Assert.Equal(EventLogEntryType.Warning, new EventLog("Application").Entries.Cast<EventLogEntry>().Last().EntryType);
    }

    [Fact]
    public void CheckLogsAnErrorStatusFromTheProvider()
    {
        // The provider can't write the record there, and answers status 500.
        Start(Password, StartProvider(Path.Combine(TempDir, "missing", "hosts")));

        Service.Call("ServerTimer_Elapsed", null, null);

        Assert.Equal(new[] {
            "登録されているIPアドレスとグローバルIPが異なります。",
            "予期せぬエラーが発生しました。[InternalServerError]",
            "予期せぬエラーが発生しました。[]" }, Messages());
    }

    // Starts the provider stand-in for example.test with the password, writing its records to
    // recordsFile, and puts an old record for home.example.test into the hosts file.
    private string StartProvider(string recordsFile)
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DdnsProvider.exe");
        Provider = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " example.test \"" + Password + "\" \"" + recordsFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        Provider.StandardOutput.ReadLine();
        File.AppendAllText(HostsFile, "\n127.0.0.2 home.example.test\n");
        return "http://127.0.0.1:" + port + "/";
    }

    // Writes the installed settings to a config file and starts the service in an application
    // domain of its own that reads that file, as mono-service loads it.
    private void Start(string password, string baseUrl)
    {
        AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(TempDir, "service.config") };
        File.WriteAllText(setup.ConfigurationFile, "<configuration><appSettings>"
            + "<add key=\"Service Timer Interval\" value=\"60000\" />"
            + "<add key=\"Domain Name\" value=\"example.test\" />"
            + "<add key=\"Host Name\" value=\"home\" />"
            + "<add key=\"Password\" value=\"" + password + "\" />"
            + "<add key=\"ValueDmain BaseURL\" value=\"" + baseUrl + "\" />"
            + "</appSettings></configuration>");
        Domain = AppDomain.CreateDomain("service", null, setup);
        Service = (ServiceHost)Domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
        Service.Call("OnStart", new object[] { new string[0] });
    }

    private string[] Messages()
    {
        return new EventLog("Application").Entries.Cast<EventLogEntry>().Select(entry => entry.Message).ToArray();
    }
}

// Service1 inside the service's application domain, driven as the service host drives it.
public class ServiceHost : MarshalByRefObject
{
    private readonly Service1 Service = new Service1();

    public void Call(string method, params object[] args)
    {
        typeof(Service1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, args);
    }

    public bool TimerEnabled()
    {
        return ((Timer)typeof(Service1).GetField("ServerTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service)).Enabled;
    }
}
