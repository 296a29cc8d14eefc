namespace KactusDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    /// <summary>
    /// Builds the WCF channel to the application service: address is the server's host:port,
    /// serviceName the service's name, reached over net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Serializes every operation with the known types of the whole contract (its ServiceKnownType
    /// types), as Mono leaves them out of synchronous operations. Applied on both ends of the channel.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> knownTypes;

        private KnownTypesBehavior(OperationDescription operation, IList<Type> knownTypes) : base(operation)
        {
            this.knownTypes = knownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, this.knownTypes);
        }

        public static void Apply(ContractDescription contract)
        {
            IList<Type> types = contract.Operations.SelectMany(o => o.KnownTypes).Distinct().ToList();
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation, types));
            }
        }
    }
}
