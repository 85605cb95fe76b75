// Stand-in for the remote membership data service, which can't be had: one ServiceHost for all
// service paths and one handler for all contracts, which reads the SOAP action, finds the
// operation on the project's own contract interface (GarreLix.RDB.Data.MembershipPlus) and lets the store carry it out.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using GarreLix.RDB.Data.MembershipPlus;

namespace MembershipPlusDataService
{
    /// <summary>
    /// Every message, whatever its contract or operation, arrives at Process.
    /// </summary>
    [ServiceContract]
    public interface IAnyOperation
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    public class DataServiceHost
    {
        public const string ServicePath = "/Services/DataService/MembershipPlus/";

        public DataStore Store { get; } = new DataStore();

        private ServiceHost host;

        /// <summary>
        /// Serves every path under &lt;base&gt;/Services/DataService/MembershipPlus/: &lt;X&gt;Set2.svc and
        /// MembershipPlusDatabase2.svc alike, since the SOAP action names the contract. (Under
        /// Mono 6.8 a ServiceHost per path works, but each further host on the port delays every
        /// request by about two seconds, so one host takes them all.)
        /// </summary>
        public void Start(string baseAddress)
        {
            host = new ServiceHost(new MessageHandler(Store), new Uri(baseAddress.TrimEnd('/') + ServicePath));
            host.AddServiceEndpoint(typeof(IAnyOperation), Binding(), "");
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                    endpoint.AddressFilter = new MatchAllMessageFilter();
        }

        public void Close()
        {
            host.Close();
        }

        private static BasicHttpBinding Binding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            return binding;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class MessageHandler : IAnyOperation
    {
        // The contracts carry no namespace of their own, so WCF's default applies.
        private const string Ns = "http://tempuri.org/";

        private readonly DataStore store;

        public MessageHandler(DataStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// The action is ".../I&lt;X&gt;Service2/&lt;Operation&gt;"; the body is the wrapped request
        /// &lt;Operation&gt; with one child element per parameter, named as the parameter.
        /// </summary>
        public Message Process(Message request)
        {
            string action = request.Headers.Action;
            string[] parts = action.Split('/');
            Type contract = DataStore.ModelAssembly.GetType(typeof(CallContext).Namespace + "." + parts[parts.Length - 2], true);
            MethodInfo operation = contract.GetMethod(parts[parts.Length - 1]);
            ParameterInfo[] parameters = operation.GetParameters();
            object[] args = new object[parameters.Length];
            using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
            {
                reader.ReadStartElement(operation.Name, Ns);
                while (reader.IsStartElement())
                {
                    ParameterInfo p = parameters.First(x => x.Name == reader.LocalName);
                    args[p.Position] = new DataContractSerializer(p.ParameterType, p.Name, Ns).ReadObject(reader);
                }
            }
            object result;
            lock (store)
                result = store.Invoke(contract, operation, args);
            return Message.CreateMessage(request.Version, action + "Response", new ResultWriter(operation, result));
        }

        /// <summary>
        /// Writes &lt;OperationResponse&gt;&lt;OperationResult&gt;…&lt;/OperationResult&gt;&lt;/OperationResponse&gt;.
        /// </summary>
        private class ResultWriter : BodyWriter
        {
            private readonly MethodInfo operation;
            private readonly object result;

            public ResultWriter(MethodInfo operation, object result) : base(true)
            {
                this.operation = operation;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(operation.Name + "Response", Ns);
                if (operation.ReturnType != typeof(void))
                    new DataContractSerializer(operation.ReturnType, operation.Name + "Result", Ns).WriteObject(writer, result);
                writer.WriteEndElement();
            }
        }
    }
}
