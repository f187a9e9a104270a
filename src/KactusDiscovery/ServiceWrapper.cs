using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // The path is the contract name without its first letter: IKNmResoxWCF gives
            // /KNmResoxWCF.
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }
}
