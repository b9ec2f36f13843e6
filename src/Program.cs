using System.ServiceProcess;

namespace ObdaRio
{
    static class Program
    {
        /// <summary>
        /// The service's entry point: hands ObdaRioService to the service host.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new ObdaRioService() });
        }
    }
}
