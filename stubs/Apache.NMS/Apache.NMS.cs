// Stand-in for the Apache.NMS client library, which NuGet here does not serve: only the members
// that Relay_Station calls. It speaks STOMP 1.2 to the broker over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Apache.NMS
{
    public enum MsgDeliveryMode { Persistent, NonPersistent }

    public interface IConnectionFactory { IConnection CreateConnection(); }

    public interface IConnection { ISession CreateSession(); void Close(); }

    public interface ISession
    {
        IMessageProducer CreateProducer(IDestination destination);
        TextMessage CreateTextMessage(string text);
        void Close();
    }

    public interface IDestination { string Name { get; } }

    public interface IMessageProducer
    {
        MsgDeliveryMode DeliveryMode { get; set; }
        void Send(TextMessage message);
        void Close();
    }

    public class TextMessage
    {
        public string Text;
        public string NMSCorrelationID { get; set; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    /// <summary>Takes "activemq:tcp://host:port"; what follows the scheme names the broker.</summary>
    public class NMSConnectionFactory : IConnectionFactory
    {
        private readonly Uri _address;

        /// <summary>
        /// Apache.NMS picks a provider by the URI scheme, and its activemq provider speaks
        /// OpenWire; this stub drops the scheme, keeps only host and port, and always talks STOMP.
        /// </summary>
        public NMSConnectionFactory(Uri uri) { _address = new Uri(uri.AbsolutePath); }

        public IConnection CreateConnection() => new StompConnection(_address.Host, _address.Port);
    }

    /// <summary>One connection with one session; closing either sends DISCONNECT, once.</summary>
    class StompConnection : IConnection, ISession
    {
        private TcpClient _client;
        private int _receipts;

        public StompConnection(string host, int port)
        {
            _client = new TcpClient(host, port);
            Request($"CONNECT\naccept-version:1.2\nhost:{host}\n\n", "CONNECTED");
        }

        /// <summary>
        /// Returns the connection itself, so closing the session closes the connection, unlike
        /// Apache.NMS, where each session is a separate object closed on its own.
        /// </summary>
        public ISession CreateSession() => this;

        public IMessageProducer CreateProducer(IDestination destination) => new Producer { Connection = this, Destination = destination };

        public TextMessage CreateTextMessage(string text) => new TextMessage { Text = text };

        /// <summary>A persistent message waits for the broker's RECEIPT. With no content-length
        /// header the broker keeps it a text message.</summary>
        public void Send(string destination, TextMessage message, MsgDeliveryMode mode)
        {
            var frame = new StringBuilder($"SEND\ndestination:{destination}\ncorrelation-id:{message.NMSCorrelationID}\n");
            foreach (var property in message.Properties)
            {
                frame.Append($"{property.Key}:{property.Value}\n");
            }
            if (mode == MsgDeliveryMode.Persistent)
            {
                Request(frame.Append($"persistent:true\nreceipt:{++_receipts}\n\n{message.Text}").ToString(), "RECEIPT");
            }
            else
            {
                Write(frame.Append($"\n{message.Text}").ToString());
            }
        }

        public void Close()
        {
            if (_client != null)
            {
                Write("DISCONNECT\n\n");
                _client.Close();
                _client = null;
            }
        }

        private void Write(string frame)
        {
            var bytes = Encoding.UTF8.GetBytes(frame + "\0");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends a frame and reads the answer; an ERROR frame becomes an exception.</summary>
        private void Request(string frame, string expected)
        {
            Write(frame);
            var answer = new List<byte>();
            for (int b; (b = _client.GetStream().ReadByte()) != 0;)
            {
                if (b < 0)
                {
                    throw new IOException("The broker closed the connection.");
                }
                if (answer.Count > 0 || b != '\n')
                {
                    answer.Add((byte)b);
                }
            }
            var text = Encoding.UTF8.GetString(answer.ToArray());
            if (!text.StartsWith(expected + "\n"))
            {
                throw new InvalidOperationException(text);
            }
        }
    }

    class Producer : IMessageProducer
    {
        public StompConnection Connection;
        public IDestination Destination;

        public MsgDeliveryMode DeliveryMode { get; set; }

        public void Send(TextMessage message) => Connection.Send(Destination.Name, message, DeliveryMode);

        /// <summary>
        /// Empty body: unlike Apache.NMS, closing a producer here does nothing.
        /// </summary>
        public void Close() { }
    }

    class Destination : IDestination
    {
        public string Name { get; set; }
    }
}

namespace Apache.NMS.Util
{
    public static class SessionUtil
    {
        /// <summary>"topic://Data" names the STOMP destination "/topic/Data".</summary>
        public static IDestination GetDestination(ISession session, string name) => new Destination { Name = "/" + name.Replace("://", "/") };
    }
}
