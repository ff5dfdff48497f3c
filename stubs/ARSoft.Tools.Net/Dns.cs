// Stand-in for the 1.x line of ARSoft.Tools.Net.Dns, which NuGet no longer serves: the members
// that the program calls. The wire format and the UDP exchange are handed on to the DNS package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DNS.Client.RequestResolver;
using DNS.Protocol;
using DNS.Protocol.ResourceRecords;

namespace ARSoft.Tools.Net.Dns
{
    public enum ReturnCode
    {
        /// <summary>
        /// Names only NoError and ServerFailure, unlike the library's enum, which names the other
        /// DNS response codes too; any other code, such as a name error, is cast through as an
        /// unnamed value.
        /// </summary>
        NoError = ResponseCode.NoError,
        ServerFailure = ResponseCode.ServerFailure
    }

    public delegate DnsMessageBase ProcessQuery(DnsMessageBase message, IPAddress clientAddress, ProtocolType protocolType);

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class DnsQuestion
    {
        public DnsQuestion(string name, RecordType recordType, RecordClass recordClass)
        {
            Name = name;
            RecordType = recordType;
            RecordClass = recordClass;
        }

        public string Name { get; }
        public RecordType RecordType { get; }
        public RecordClass RecordClass { get; }
    }

    /// <summary>
    /// Only wraps the DNS package's record and exposes no name, type or TTL, unlike the library's
    /// record classes, which do.
    /// </summary>
    public class DnsRecordBase
    {
        internal DnsRecordBase(IResourceRecord record)
        {
            Record = record;
        }

        internal IResourceRecord Record { get; }
    }

    public abstract class DnsMessageBase
    {
        public bool IsQuery { get; set; }
        public ReturnCode ReturnCode { get; set; }
    }

    public class DnsMessage : DnsMessageBase
    {
        public List<DnsQuestion> Questions { get; } = new List<DnsQuestion>();
        public List<DnsRecordBase> AnswerRecords { get; } = new List<DnsRecordBase>();
        public List<DnsRecordBase> AdditionalRecords { get; } = new List<DnsRecordBase>();

        internal static DnsMessage FromRequest(IRequest request)
        {
            DnsMessage message = new DnsMessage { IsQuery = true };
            message.Questions.AddRange(request.Questions.Select(q => new DnsQuestion(q.Name.ToString(), q.Type, q.Class)));
            return message;
        }

        internal static DnsMessage FromResponse(IResponse response)
        {
            DnsMessage message = new DnsMessage { ReturnCode = (ReturnCode)response.ResponseCode };
            message.Questions.AddRange(response.Questions.Select(q => new DnsQuestion(q.Name.ToString(), q.Type, q.Class)));
            // Only answer and additional records are carried over; the library's DnsMessage also
            // holds authority records, which this stub drops.
            message.AnswerRecords.AddRange(response.AnswerRecords.Select(r => new DnsRecordBase(r)));
            message.AdditionalRecords.AddRange(response.AdditionalRecords.Select(r => new DnsRecordBase(r)));
            return message;
        }
    }

    public class DnsClient
    {
        readonly List<IPAddress> servers;
        readonly int queryTimeout;
        readonly int port;

        public DnsClient(List<IPAddress> servers, int queryTimeout, int port)
        {
            this.servers = servers;
            this.queryTimeout = queryTimeout;
            this.port = port;
        }

        // Asks each server in turn; null when none of them answers.
        public DnsMessage Resolve(string name, RecordType recordType, RecordClass recordClass)
        {
            Request request = new Request { RecursionDesired = true };
            request.Questions.Add(new Question(new Domain(name), recordType, recordClass));
            foreach (IPAddress server in servers)
            {
                try
                {
                    UdpRequestResolver resolver = new UdpRequestResolver(new IPEndPoint(server, port), queryTimeout);
                    return DnsMessage.FromResponse(resolver.Resolve(request, CancellationToken.None).Result);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }

    public class DnsServer
    {
        readonly IPAddress bindAddress;
        readonly int udpListenerCount;
        readonly ProcessQuery processQuery;
        UdpClient udp;

        // Queries are served over UDP only; tcpListenerCount is taken and not used.
        public DnsServer(IPAddress bindAddress, int udpListenerCount, int tcpListenerCount, ProcessQuery processQuery)
        {
            this.bindAddress = bindAddress;
            this.udpListenerCount = udpListenerCount;
            this.processQuery = processQuery;
        }

        public event EventHandler<ExceptionEventArgs> ExceptionThrown;

        public void Start()
        {
            if (udp != null)
            {
                return;
            }
            // Bound without address reuse, so that a second server on the port fails as on Windows.
            UdpClient client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            client.Client.Bind(new IPEndPoint(bindAddress, 53));
            udp = client;
            for (int i = 0; i < udpListenerCount; i++)
            {
                new Thread(Listen) { IsBackground = true }.Start();
            }
        }

        void Listen()
        {
            while (true)
            {
                try
                {
                    IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                    byte[] query = udp.Receive(ref client);
                    Request request = Request.FromArray(query);
                    DnsMessage answer = processQuery(DnsMessage.FromRequest(request), client.Address, ProtocolType.Udp) as DnsMessage;
                    Response response = Response.FromRequest(request);
                    response.ResponseCode = (ResponseCode)(answer?.ReturnCode ?? ReturnCode.ServerFailure);
                    foreach (DnsRecordBase record in answer?.AnswerRecords ?? new List<DnsRecordBase>())
                    {
                        response.AnswerRecords.Add(record.Record);
                    }
                    foreach (DnsRecordBase record in answer?.AdditionalRecords ?? new List<DnsRecordBase>())
                    {
                        response.AdditionalRecords.Add(record.Record);
                    }
                    byte[] reply = response.ToArray();
                    udp.Send(reply, reply.Length, client);
                }
                catch (Exception e)
                {
                    ExceptionThrown?.Invoke(this, new ExceptionEventArgs(e));
                }
            }
        }
    }
}
