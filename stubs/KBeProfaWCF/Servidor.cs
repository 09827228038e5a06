// Stand-in for the Kactus application server: hosts IKBeProfaWCF on net.tcp, at the address KactusDiscovery.ServiceWrapper builds.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KBeProfaBD.ServiceReference;

namespace KBeProfaWCF
{
    public static class Servidor
    {
        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKBeProfaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KBeProfaWCF");
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus (stand-in) en el puerto " + args[0] + "; Enter para terminar");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            host.Close();
        }
    }
}
