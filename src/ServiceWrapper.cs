using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server for the contract T. valueA is the
    /// server's host name or address and valueB its TCP port; the service listens at
    /// net.tcp://valueA:valueB/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);

            // The contract requires a session, which net.tcp gives.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
        }

        /// <summary>
        /// A new channel to the server, connected when it is created.
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
