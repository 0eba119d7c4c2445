// Stands in for the Lextm.SharpSnmpLib package, which is not served: SNMP v1 GET over UDP and
// agent discovery by a request sent to a broadcast address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class Messenger
    {
        private static int _requestId = new Random().Next(1, 1 << 30);

        /// <summary>
        /// Sends one GET for the given variables and returns the agent's values. Throws
        /// ErrorException when the agent reports an error status and TimeoutException when no
        /// matching reply arrives within the timeout (milliseconds).
        /// </summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            int requestId = NextRequestId();
            using (var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.SendTo(Ber.EncodeGet(version, requestId, community, variables), endpoint);
                Response response = Receive(socket, requestId, DateTime.UtcNow.AddMilliseconds(timeout));
                if (response == null)
                {
                    throw new TimeoutException(string.Format("No reply from {0} within {1} ms", endpoint, timeout));
                }
                if (response.ErrorStatus != 0)
                {
                    throw new ErrorException(string.Format("Agent {0} answered error status {1} at index {2}",
                        endpoint, response.ErrorStatus, response.ErrorIndex));
                }
                return response.Variables;
            }
        }

        internal static int NextRequestId() => Interlocked.Increment(ref _requestId) & int.MaxValue;

        /// <summary>
        /// Waits until the deadline for a well-formed response carrying the request id; other
        /// datagrams are skipped. Returns null at the deadline.
        /// </summary>
        internal static Response Receive(Socket socket, int requestId, DateTime deadline)
        {
            byte[] buffer = new byte[65535];
            while (true)
            {
                double wait = (deadline - DateTime.UtcNow).TotalMilliseconds;
                if (wait <= 0)
                {
                    return null;
                }
                if (!socket.Poll((int)Math.Min(Math.Ceiling(wait), 1000000) * 1000, SelectMode.SelectRead))
                {
                    continue; // Mono's Poll can return early when the runtime interrupts the thread
                }
                EndPoint from = new IPEndPoint(socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue; // an earlier datagram was refused; keep waiting for an answer
                }
                Response response = Ber.DecodeResponse(buffer, length);
                if (response != null && response.RequestId == requestId)
                {
                    response.Sender = (IPEndPoint)from;
                    return response;
                }
            }
        }
    }

    public sealed class Discoverer
    {
        private static readonly ObjectIdentifier SysDescr = new ObjectIdentifier("1.3.6.1.2.1.1.1.0");

        public event EventHandler<AgentFoundEventArgs> AgentFound;

        /// <summary>
        /// Sends a GET of sysDescr to the broadcast address, then raises AgentFound for each
        /// answer that arrives within the interval (milliseconds).
        /// </summary>
        public void Discover(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval)
        {
            int requestId = Messenger.NextRequestId();
            using (var socket = new Socket(broadcastAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                if (broadcastAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    socket.EnableBroadcast = true;
                }
                socket.SendTo(Ber.EncodeGet(version, requestId, community, new List<Variable> { new Variable(SysDescr) }), broadcastAddress);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(interval);
                Response response;
                while ((response = Messenger.Receive(socket, requestId, deadline)) != null)
                {
                    AgentFound?.Invoke(this, new AgentFoundEventArgs(response.Sender));
                }
            }
        }

        public Task DiscoverAsync(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval)
        {
            return Task.Run(() => Discover(version, broadcastAddress, community, interval));
        }
    }

    public sealed class AgentFoundEventArgs : EventArgs
    {
        internal AgentFoundEventArgs(IPEndPoint agent)
        {
            Agent = agent;
        }

        public IPEndPoint Agent { get; }
    }

    public sealed class ErrorException : SnmpException
    {
        public ErrorException(string message) : base(message)
        {
        }
    }

    public sealed class TimeoutException : SnmpException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
