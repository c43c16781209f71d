/*
 * Publishes text messages to the ActiveMQ topic "Data" through Apache NMS. ServerIP stores a
 * "host:port" value as an activemq:tcp URI. Connection uses that URI to build the factory,
 * connection, session, destination and producer in that order. Send and Disconnection then rely on
 * these shared fields. Callers must set ServerIP first, then call Connection before Send.
 */
using Apache.NMS;
using Apache.NMS.Util;
using System;

namespace Relay_Station.DataSend
{
    class ActiveMQ_DataSend : IDataSend
    {
        private Uri _serverUrl;
        public string ServerIP
        {
            get
            {
                var address = new Uri(_serverUrl.LocalPath);
                var ip = address.Host;
                var port = address.Port;
                return $"{ip}:{port}";
            }
            set
            {
                // The stored URI has an "activemq:" scheme prefix, and the getter reads the host
                // and port of the address after it back as "host:port".
                _serverUrl = new Uri("activemq:tcp://" + value);
            }
        }

        private IConnectionFactory _factory;

        private IConnection _connection;

        private ISession _session;

        private IDestination _destination;

        private IMessageProducer _producer;

        public bool Connection()
        {
            // Only the URL is checked here. Errors while connecting surface as exceptions, so this
            // method returns only true.
            if (_serverUrl == null)
            {
                 throw new ArgumentException($"\"{nameof(_serverUrl)}\" 尚未設定！", nameof(_serverUrl));
            }

            _factory = new Apache.NMS.NMSConnectionFactory(_serverUrl);
            
            _connection = _factory.CreateConnection();
            _session = _connection.CreateSession();
            _destination = SessionUtil.GetDestination(_session, "topic://Data");
            _producer = _session.CreateProducer(_destination);
            _producer.DeliveryMode = MsgDeliveryMode.Persistent;

            return true;
        }

        public bool Disconnection()
        {
            // Null-conditional calls let this run before Connection. Objects close in the reverse
            // order of their creation.
            _producer?.Close();
            _session?.Close();
            _connection?.Close();
            return true;
        }

        public bool Send(string data)
        {
            // This needs Connection to have run first, because _session and _producer are null
            // until then.
            var textMessage = _session.CreateTextMessage(data);
            // Every message carries the same fixed correlation ID, group ID and custom header.
            textMessage.NMSCorrelationID = "CorrelationID";
            textMessage.Properties["NMSXGroupID"] = "GroupID";
            textMessage.Properties["myHeader"] = "Header";
            _producer.Send(textMessage);
            return true;
        }
    }
}
