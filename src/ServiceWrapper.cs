using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server for the contract T. host is the
    /// server's host name or address and port its TCP port; the service listens at
    /// net.tcp://host:port/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);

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
