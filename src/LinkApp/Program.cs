/*
 * Self-hosts DefaultService as a WCF service in a console process, prints each base address, then
 * blocks the main thread forever so the service keeps running.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace GalteTec.Client.Cytebex.ERegistration.WebService
{
    public class Program
    {
        public static ServiceHost OpenHost()
        {
            ServiceHost host = new ServiceHost(typeof(DefaultService));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = OpenHost();
            foreach (Uri baseAddress in host.BaseAddresses)
            {
                Console.WriteLine("DefaultService listening at " + baseAddress);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
