using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The tests share one topic on one broker, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Relay_Station.Tests
{
    public class RelayTests
    {
        /// <summary>Starts Relay_Station.exe under mono in a new folder holding the two settings files.</summary>
        private static Process StartRelay(string serverIP, string timeSpen)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "ServerIP.txt"), serverIP);
            File.WriteAllText(Path.Combine(folder, "TimeSpen.txt"), timeSpen);
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Relay_Station.exe"))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // MONO_IOMAP=all lets mono match file paths regardless of case and slash direction, so
            // the relay finds the settings files in its working folder.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        [Fact]
        public void Relay_publishes_each_printed_document_to_topic_Data_every_interval()
        {
            // Subscribing before the relay starts keeps its first document from being missed.
            using (var subscriber = new StompSubscriber())
            {
                var relay = StartRelay("127.0.0.1:61616", "500");
                (Dictionary<string, string> Headers, string Body)[] messages;
                try
                {
                    messages = new[] { subscriber.Receive(), subscriber.Receive() };
                    // A third document is sent only after the second has been printed.
                    subscriber.Receive();
                }
                finally
                {
                    if (!relay.HasExited)
                    {
                        relay.Kill();
                    }
                }
                // ReadToEnd can finish only because the process has exited or been killed, which
                // ends its output stream.
                var printed = relay.StandardOutput.ReadToEnd();
                var times = new DateTime[2];
                for (int i = 0; i < 2; i++)
                {
                    var (headers, body) = messages[i];
                    Assert.Contains(body, printed);
                    Assert.Equal(new[] { "CorrelationID", "GroupID", "Header", "true" },
                        new[] { headers["correlation-id"], headers["NMSXGroupID"], headers["myHeader"], headers["persistent"] });
                    // The time attribute is 17 digits read as yyyyMMddHHmmssfff; replacing it with
                    // T and each value such as 3.1416 or 7 with V leaves only the fixed shape of
                    // the document to compare.
                    var time = Regex.Match(body, @"time=""(\d{17})""").Groups[1].Value;
                    times[i] = DateTime.ParseExact(time, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
                    Assert.Equal(@"<Params>
  <Param name=""OilPress"" time=""T"" type=""Array"">
    <Value name=""1"" type=""FLT"">V</Value>
    <Value name=""2"" type=""FLT"">V</Value>
  </Param>
  <Param name=""aaa"" time=""T"" type=""Scalar"">
    <Value name=""abc"" type=""FLT"">V</Value>
  </Param>
</Params>", Regex.Replace(body.Replace(time, "T"), @">\d(\.\d{1,4})?<", ">V<"));
                }
                // With a 500 ms interval the two time stamps must lie 500 to 800 ms apart, so up
                // to 300 ms of delay is tolerated.
                Assert.InRange((times[1] - times[0]).TotalMilliseconds, 500, 800);
            }
        }

        [Fact]
        public void Relay_ends_with_FormatException_before_connecting_when_TimeSpen_is_not_an_integer()
        {
            // The relay must end on its own within 30 seconds, and its standard error must name
            // System.FormatException.
            var relay = StartRelay("127.0.0.1:1", "1s");
            Assert.True(relay.WaitForExit(30000));
            Assert.Contains("System.FormatException", relay.StandardError.ReadToEnd());
        }
    }
}
