/*
 * Entry point that hands one DirectAccessManagerService instance to the service controller and
 * blocks until the service stops.
 */
using System.ServiceProcess;

namespace com.cydalix.directaccessmanager
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new DirectAccessManagerService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
