/*
 * Builds a typed WCF client channel over net.tcp with transport security to the KNmRdeicWCF path
 * of a given server and port. Before the channel is created, each contract operation's
 * DataContract serializer behavior is replaced by one that adds that operation's own known types
 * to every serializer it makes. The AppServer host calls the same Asigna on its endpoint, so both
 * ends serialize with the same known types. Asigna has to run before CreateChannel, because the
 * factory's description is fixed once it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Canal de T hacia el servicio KNmRdeicWCF del servidor de aplicaciones pServidor, puerto pPuerto.
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Set only by the constructor; every call made through it goes to the one endpoint built
        /// there.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string pServidor, string pPuerto)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + pServidor + ":" + pPuerto + "/KNmRdeicWCF"));
            // Must come before CreateChannel so the replaced behaviors are the ones the channel is
            // built with.
            TiposConocidos.Asigna(fabrica.Endpoint);
            Channel = fabrica.CreateChannel();
        }
    }

    // Mono no pasa los ServiceKnownType de una operacion sincrona a su serializador: se los pasa este.
    public class TiposConocidos : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription g_operacion;

        private TiposConocidos(OperationDescription pOperacion) : base(pOperacion)
        {
            g_operacion = pOperacion;
        }

        public static void Asigna(ServiceEndpoint pEndpoint)
        {
            foreach (OperationDescription operacion in pEndpoint.Contract.Operations)
            {
                // Takes out the default behavior so each operation is left with this one
                // serializer behavior in its place.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidos(operacion));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // Merges the caller's known types with the operation's; with an empty knownTypes list,
            // only the operation's own types are passed.
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(g_operacion.KnownTypes).ToList());
        }
    }
}
