using System.ServiceModel;

namespace KactusDiscovery
{
    // The channel to a service of the Kactus app server: valueA is its host, valueB its port,
    // and the service T is served at net.tcp://host:port/{T's name without its leading I}.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
