/*
 * Reads a server address and an interval in milliseconds from two text files in the working
 * directory. It then connects an ActiveMQ sender and loops without end. Each pass builds two
 * parameter groups of random float values stamped with the current time and turns them into XML
 * through CreateXML. It sends and prints that text, then waits until the interval has passed since
 * the pass began.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Threading;
using Relay_Station.DataReceive;
using Relay_Station.DataSend;

namespace Relay_Station
{
    class Program
    {
        /// <summary>
        /// The generator is seeded from a GUID's hash, so each run produces a different value
        /// sequence.
        /// </summary>
        static Random rand = new Random(Guid.NewGuid().GetHashCode());

        static void Main(string[] args)
        {
            var sr = new System.IO.StreamReader(@".\ServerIP.txt");
            string serverIP = sr.ReadLine();
            sr.Close();

            var timeSr = new System.IO.StreamReader(@".\TimeSpen.txt");
            // int.Parse throws if the first line is not an integer. "1000" gives a one-second
            // interval.
            TimeSpan timeSpen = TimeSpan.FromMilliseconds(int.Parse(timeSr.ReadLine()));
            timeSr.Close();

            IDataSend dataSend = new ActiveMQ_DataSend();
            dataSend.ServerIP = serverIP;
            dataSend.Connection();

            // data send
            while (true)
            {
                var time = DateTime.Now;
                var data = GetDataMsg(time);
                dataSend.Send(data);
                Console.WriteLine(data);
                // Time spent building and sending counts toward the interval. With 1000 ms and a
                // 50 ms send, the wait is about 950 ms, so passes start roughly once per interval.
                SpinWait.SpinUntil(() => DateTime.Now - time >= timeSpen, timeSpen);
            }
        }

        private static string GetDataMsg(DateTime time)
        {
            List<Param> paramList = new List<Param>();
            Param param;
            param = new Param("OilPress", time);
            // NextDouble is in [0,1), so the value is in [0,10). "#0.####" keeps at least one
            // integer digit and up to four decimals, for example 3.14159265 becomes "3.1416". The
            // current culture sets the decimal separator.
            param.AddDataObject(new DataObject("1", DataType.FLT, (10 * rand.NextDouble()).ToString("#0.####")));
            param.AddDataObject(new DataObject("2", DataType.FLT, (10 * rand.NextDouble()).ToString("#0.####")));
            paramList.Add(param);

            param = new Param("aaa", time);
            param.AddDataObject(new DataObject("abc", DataType.FLT, (10 * rand.NextDouble()).ToString("#0.####")));
            paramList.Add(param);

            return CreateXML(paramList).ToString();
        }

        private static XDocument CreateXML(List<Param> paramList)
        {
            XDocument doc = new XDocument();
            XElement root = new XElement("Params");
            foreach (var param in paramList)
            {
                XElement element = new XElement("Param");
                element.SetAttributeValue("name", param.Name);
                // This yields 17 digits, from the year through milliseconds.
                element.SetAttributeValue("time", param.DataTime.ToString("yyyyMMddHHmmssfff"));
                // "OilPress" has two values, so it gets "Array", while "aaa" gets "Scalar". A
                // Param with no values would also get "Scalar".
                element.SetAttributeValue("type", param.DataObjectList.Count > 1 ? "Array" : "Scalar");

                foreach (var data in param.DataObjectList)
                {
                    XElement innerElement = new XElement("Value");
                    innerElement.SetAttributeValue("name", data.Name);
                    innerElement.SetAttributeValue("type", data.DataType.ToString());
                    // Assigning to Value stores the string as text content, and XElement escapes
                    // any markup characters.
                    innerElement.Value = data.Data;
                    element.Add(innerElement);
                }

                root.Add(element);
            }
            doc.Add(root);
            return doc;
        }
    }
}
