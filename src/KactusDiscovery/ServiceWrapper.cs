using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;


namespace KactusDiscovery
{
  /// <summary>
  /// Opens a session channel of contract T to the application server at net.tcp://servidor:puerto/.
  /// </summary>
  public class ServiceWrapper<T>
  {
    public T Channel { get; private set; }

    public ServiceWrapper(string servidor, string puerto)
    {
      ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
        new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
      ObjectArrayKnownType.AddTo(factory.Endpoint);
      Channel = factory.CreateChannel();
    }
  }

  /// <summary>
  /// Mono's WCF reads no [ServiceKnownType], so object[] is given as a known type on each operation.
  /// </summary>
  public class ObjectArrayKnownType : DataContractSerializerOperationBehavior
  {
    public ObjectArrayKnownType(OperationDescription operation) : base(operation)
    {
    }

    public static void AddTo(ServiceEndpoint endpoint)
    {
      foreach (OperationDescription operation in endpoint.Contract.Operations)
      {
        operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
        operation.Behaviors.Add(new ObjectArrayKnownType(operation));
      }
    }

    public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
    {
      knownTypes.Add(typeof(object[]));
      return base.CreateSerializer(type, name, ns, knownTypes);
    }
  }
}
