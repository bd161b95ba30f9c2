/*
 * Defines the WCF contract for handing one report to the receiving centre and getting a receipt
 * back. A Message carries the report's identifying numbers and its XML text. The service answers
 * with a Ticket that repeats those numbers and adds a receive date, a pass flag, result text and
 * details. ServiceReceiveClient sends each Message through the channel that ClientBase builds from
 * a named endpoint configuration.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ERespondent.Service
{
    /// <summary>
    /// Service reference of the region's receiving centre: the report message, the receipt it
    /// answers with, and the client.
    /// </summary>
    [DataContract(Namespace = "http://ERespondent/ServiceReceive")]
    public class Message
    {
        [DataMember] public int IdReport { get; set; }
        [DataMember] public int IdVersion { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public int Year { get; set; }
        [DataMember] public int Quarter { get; set; }
        [DataMember] public int Phase { get; set; }
        [DataMember] public int IndexForm { get; set; }
        [DataMember] public System.Version Version { get; set; }
        [DataMember] public string XmlData { get; set; }
    }

    /// <summary>
    /// Both sides must use the same namespace for every type. If it differs, the data contract
    /// serializer does not match the members, and they arrive with their default values.
    /// </summary>
    [DataContract(Namespace = "http://ERespondent/ServiceReceive")]
    public class Ticket
    {
        [DataMember] public int IdReport { get; set; }
        [DataMember] public int IdVersion { get; set; }
        [DataMember] public DateTime ReceiveDate { get; set; }
        [DataMember] public int IndexForm { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public int Year { get; set; }
        [DataMember] public int Quarter { get; set; }
        [DataMember] public int Phase { get; set; }
        [DataMember] public bool FinalResultAsBoolean { get; set; }
        [DataMember] public string FinalResult { get; set; }
        [DataMember] public string Detalization { get; set; }
    }

    /// <summary>
    /// ConfigurationName is what the contract attribute of a client endpoint in the config file
    /// must say, so ClientBase can find that endpoint.
    /// </summary>
    [ServiceContract(Namespace = "http://ERespondent/ServiceReceive", ConfigurationName = "Service.IServiceReceive")]
    public interface IServiceReceive
    {
        [OperationContract]
        Ticket Send(Message message);
    }

    public class ServiceReceiveClient : ClientBase<IServiceReceive>, IServiceReceive
    {
        /// <summary>
        /// endpointConfigurationName picks the endpoint element in the config file, and
        /// remoteAddress replaces the address written there.
        /// </summary>
        public ServiceReceiveClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public Ticket Send(Message message)
        {
            // ClientBase opens the channel on first use. Communication and timeout exceptions
            // reach the caller, who also owns closing or aborting the client.
            return Channel.Send(message);
        }
    }
}
