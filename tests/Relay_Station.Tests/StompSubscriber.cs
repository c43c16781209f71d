/*
 * Speaks just enough STOMP 1.2 over a raw TCP socket to watch /topic/Data: the constructor sends
 * CONNECT, then SUBSCRIBE with a receipt, asserting each reply, and Receive then splits each later
 * MESSAGE frame into headers and body. Frames are NUL-terminated UTF-8, and a read that waits over
 * 10 seconds makes the socket throw.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Relay_Station.Tests
{
    /// <summary>
    /// A STOMP subscriber on /topic/Data at 127.0.0.1:61616, subscribed once the constructor returns.
    /// </summary>
    class StompSubscriber : IDisposable
    {
        private readonly TcpClient _client = new TcpClient("127.0.0.1", 61616) { ReceiveTimeout = 10000 };

        public StompSubscriber()
        {
            Write("CONNECT\naccept-version:1.2\nhost:localhost\n\n");
            Assert.StartsWith("CONNECTED\n", Read());
            Write("SUBSCRIBE\nid:0\ndestination:/topic/Data\nreceipt:0\n\n");
            Assert.StartsWith("RECEIPT\n", Read());
        }

        /// <summary>Takes the next MESSAGE frame: its headers and its body.</summary>
        public (Dictionary<string, string> Headers, string Body) Receive()
        {
            var frame = Read();
            // Headers end at the first blank line, so for "MESSAGE\ndestination:/topic/Data\n\nhi"
            // the body taken after end + 2 is "hi".
            var end = frame.IndexOf("\n\n");
            var lines = frame.Substring(0, end).Split('\n');
            Assert.Equal("MESSAGE", lines[0]);
            var headers = new Dictionary<string, string>();
            for (int i = 1; i < lines.Length; i++)
            {
                // Splitting at the first colon keeps any later colons inside the value.
                var colon = lines[i].IndexOf(':');
                headers[lines[i].Substring(0, colon)] = lines[i].Substring(colon + 1);
            }
            return (headers, frame.Substring(end + 2));
        }

        private string Read()
        {
            var bytes = new List<byte>();
            for (int b; (b = _client.GetStream().ReadByte()) != 0;)
            {
                Assert.True(b >= 0, "the broker closed the connection");
                // STOMP allows newlines between frames, so these are dropped until the first byte
                // of the frame itself.
                if (bytes.Count > 0 || b != '\n')
                {
                    bytes.Add((byte)b);
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private void Write(string frame)
        {
            var bytes = Encoding.UTF8.GetBytes(frame + "\0");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose() => _client.Close();
    }
}
