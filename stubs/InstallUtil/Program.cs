// Stand-in for the Windows installer host (InstallUtil.exe), whose Mono version leaves the
// installer's Context empty. It does the host's part and no more: load the assembly named first,
// create each public Installer marked [RunInstaller(true)], give it a Context whose Parameters
// hold the /name=value arguments, and call Install and then Commit with one state dictionary.
// Usage: mono InstallUtil.exe ASSEMBLY.exe /dir=BINDIR/ /name=value ...
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
    static class Program
    {
        static void Main(string[] args)
        {
            InstallContext context = new InstallContext();
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].TrimStart('/').Split(new[] { '=' }, 2);
                context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }

            IDictionary stateSaver = new Hashtable();
            foreach (Type type in Assembly.LoadFrom(args[0]).GetExportedTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (typeof(Installer).IsAssignableFrom(type) && run != null && run.RunInstaller)
                {
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    installer.Install(stateSaver);
                    installer.Commit(stateSaver);
                    Console.WriteLine("Installed " + type.FullName);
                }
            }
        }
    }
}
