using System;
using Relay_Station.DataSend;
using Xunit;

namespace Relay_Station.Tests
{
    public class DataSendTests
    {
        [Fact]
        public void ServerIP_must_be_set_before_Connection_and_reads_back_as_set()
        {
            IDataSend dataSend = new ActiveMQ_DataSend();
            Assert.Throws<ArgumentException>(() => dataSend.Connection());
            dataSend.ServerIP = "127.0.0.1:61616";
            Assert.Equal("127.0.0.1:61616", dataSend.ServerIP);
        }

        [Fact]
        public void Sent_texts_reach_a_subscriber_of_topic_Data_in_order()
        {
            // The subscriber exists before anything is sent, because a topic delivers only to
            // subscribers present at send time.
            using (var subscriber = new StompSubscriber())
            {
                IDataSend dataSend = new ActiveMQ_DataSend { ServerIP = "127.0.0.1:61616" };
                Assert.True(dataSend.Connection());
                Assert.True(dataSend.Send("first"));
                Assert.True(dataSend.Send("second"));
                Assert.True(dataSend.Disconnection());
                Assert.Equal("first", subscriber.Receive().Body);
                Assert.Equal("second", subscriber.Receive().Body);
            }
        }
    }
}
