// Stand-in for the ValreviaDiscovery channel library, which cannot be had here: it only builds a
// WCF client channel to the payroll application service at net.tcp://{host}:{port}/KNmIeplaWCF.
using System.ServiceModel;

namespace ValreviaDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="valueA">the server's host</param>
        /// <param name="valueB">the server's port</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmIeplaWCF"));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
            // The factory goes with its channel, whether that is closed or aborted.
            ((ICommunicationObject)Channel).Closed += delegate { factory.Abort(); };
        }
    }
}
