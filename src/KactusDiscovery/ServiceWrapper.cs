using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the service valueB of the application server at valueA
    /// (for example net.tcp://localhost:8523 and KNmParpu), over net.tcp with no security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(valueA.TrimEnd('/') + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
