/*
 * Runs one Windows service instance by handing it to the service control manager, which keeps Main
 * blocked until the service stops.
 */
using System.ServiceProcess;

namespace ValueDmainDDNSClientService
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
