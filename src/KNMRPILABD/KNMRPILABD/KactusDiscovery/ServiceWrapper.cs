/*
 * Builds a WCF channel for contract T over unsecured net.tcp to server/service, applying the array
 * serializer to the contract before the channel is created.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + service));
            SerializadorArreglos.Aplicar(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
