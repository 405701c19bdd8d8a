using System.ServiceProcess;

namespace cynora
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            // Blocks until the service stops; the service control manager must start this process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
