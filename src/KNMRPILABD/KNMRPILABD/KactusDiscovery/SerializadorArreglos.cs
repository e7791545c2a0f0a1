/*
 * Replaces the data-contract serializer behavior on every operation of a WCF contract with one
 * that adds object[] to the known types, so object arrays nested inside object parameters and
 * results can be serialized. Both the client channel and the server host apply it to their
 * endpoint contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Mono ignora [ServiceKnownType(typeof(object[]))] en operaciones síncronas: se agrega aquí como tipo conocido.
    public class SerializadorArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public static void Aplicar(ContractDescription contrato)
        {
            foreach (OperationDescription operacion in contrato.Operations)
            {
                // The stock behavior is removed first so each operation ends up with only the
                // array-aware serializer.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorArreglos(operacion));
            }
        }
    }
}
