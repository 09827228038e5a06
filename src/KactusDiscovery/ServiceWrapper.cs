using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>Abre un canal WCF de sesión del contrato T hacia el servidor de aplicaciones (servidor y puerto).</summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string servidor, string puerto)
        {
            string path = typeof(T).Name.StartsWith("I") ? typeof(T).Name.Substring(1) : typeof(T).Name;
            EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, path));
            // The host's binding must also use SecurityMode.None.
            this.channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        public T Channel
        {
            get
            {
                return this.channel;
            }
        }
    }
}
