using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using JalreRia.Communication;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

// The connector's port is static, and the versions test changes the working folder for a moment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalreRia.Tests
{
    /// <summary>
    /// The damage-account requests to BriroNix.Command, which the test plays on 127.0.0.1. The
    /// answers are read back only into the log, so the log is kept in memory.
    /// </summary>
    public class BrironixLinkTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the constructor reads the chosen one
        /// back from LocalEndpoint after Start.
        /// </summary>
        private readonly TcpListener _peer = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The layout keeps only the message text, so the assertions can match log lines with
        /// EndsWith.
        /// </summary>
        private readonly MemoryTarget _log = new MemoryTarget { Layout = "${message}" };

        public BrironixLinkTests()
        {
            _peer.Start();
            // Every TecBOSTCPConnector created later in the test connects to this port, because
            // the field is static.
            TecBOSTCPConnector._serverPort = ((IPEndPoint)_peer.LocalEndpoint).Port;
            LoggingConfiguration config = new LoggingConfiguration();
            config.AddRuleForAllLevels(_log);
            // All levels go to the memory target; Dispose sets the configuration back to null so
            // the next test starts with an empty log.
            LogManager.Configuration = config;
        }

        public void Dispose()
        {
            _peer.Stop();
            LogManager.Configuration = null;
        }

        /// <summary>
        /// Takes one request as BriroNix.Command would: its name line, then the XML up to " \r\n";
        /// sends the reply, and returns the name and the XML.
        /// </summary>
        private Task<Tuple<string, XElement>> Answer(string reply)
        {
            return Task.Run(() =>
            {
                using (TcpClient client = _peer.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    MemoryStream request = new MemoryStream();
                    byte[] buffer = new byte[1024];
                    int count;
                    // The end check runs before each read and decodes the whole buffer, so a
                    // terminator split across two reads is still found, and the loop stops without
                    // waiting for the client to close; a read of 0 ends it early when the client
                    // disconnects.
                    while (!Encoding.UTF8.GetString(request.ToArray()).EndsWith("> \r\n") && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        request.Write(buffer, 0, count);
                    }
                    // The reply, with "\r\n" appended, goes out only after the whole request has
                    // arrived.
                    byte[] answer = Encoding.UTF8.GetBytes(reply + "\r\n");
                    stream.Write(answer, 0, answer.Length);
                    // For "SelectSchadenkontoRequest \r\n<...> \r\n" the split gives the name and
                    // the XML; removing empty entries drops the empty piece after the final
                    // terminator.
                    string[] parts = Encoding.UTF8.GetString(request.ToArray()).Split(new[] { " \r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    return Tuple.Create(parts[0], XElement.Parse(parts[1]));
                }
            });
        }

        private static Tuple<string, XElement> Taken(Task<Tuple<string, XElement>> peer)
        {
            // A connector that never connects fails the test after five seconds instead of hanging
            // it; Result rethrows any exception from Answer.
            Assert.True(peer.Wait(5000));
            return peer.Result;
        }

        [Fact]
        public void SelectDamageAccountSendsTheSymbolAndReadsTheAccount()
        {
            Task<Tuple<string, XElement>> peer = Answer("<SelectSchadenkontoResponse><SchadenkontoId>SK-17</SchadenkontoId></SelectSchadenkontoResponse>");
            // The connector strips the program folder as a prefix (on Windows it ends with a separator).
            string icon = AppDomain.CurrentDomain.BaseDirectory + "MAPDATA/TacticalSymbols/07 Feuerwehr/LF.png";

            new TecBOSTCPConnector().SendSelectSchadenkontoRequest(icon);

            Tuple<string, XElement> request = Taken(peer);
            Assert.Equal("SelectSchadenkontoRequest", request.Item1);
            Assert.Equal("SelectSchadenkontoRequest", (string)request.Item2.Element("Requesttype"));
            // The expected name shows the program-folder prefix removed and the forward slashes
            // turned into backslashes.
            Assert.Equal(@"MAPDATA\TacticalSymbols\07 Feuerwehr\LF.png", (string)request.Item2.Element("IconFileName"));
            // The account id from the reply can only be observed in the log line the connector
            // writes.
            Assert.Contains(_log.Logs, l => l.EndsWith("SchadenkontoId(4): SK-17"));
        }

        [Fact]
        public void OpenDamageAccountSendsItsIdUnderANewRequestId()
        {
            TecBOSTCPConnector connector = new TecBOSTCPConnector();
            // One connector is used for both calls, so the request ids of the two requests can be
            // compared.
            Task<Tuple<string, XElement>> peer = Answer("<OpenSchadenkontoResponse><Success>true</Success></OpenSchadenkontoResponse>");
            connector.SendOpenSchadenkontoRequest("SK-17");
            Tuple<string, XElement> first = Taken(peer);
            // Answer accepts only one connection, so a new one must be started for the second
            // request.
            peer = Answer("<OpenSchadenkontoResponse><Success>true</Success></OpenSchadenkontoResponse>");
            connector.SendOpenSchadenkontoRequest("SK-18");
            Tuple<string, XElement> second = Taken(peer);

            Assert.Equal("OpenSchadenkontoRequest", first.Item1);
            Assert.Equal("SK-17", (string)first.Item2.Element("SchadenkontoId"));
            Assert.Equal("SK-18", (string)second.Item2.Element("SchadenkontoId"));
            // The first request carries id 0 and the second id 1.
            Assert.Equal(new[] { 0, 1 }, new[] { first, second }.Select(r => (int)r.Item2.Element("RequestId")));
            Assert.Equal(2, _log.Logs.Count(l => l.EndsWith("Success(4): True")));
        }

        [Fact]
        public void MissingBrironixIsLoggedNotThrown()
        {
            // With the listener stopped, the connection is refused; the call must return normally
            // and report the failure only in the log.
            _peer.Stop();

            new TecBOSTCPConnector().SendOpenSchadenkontoRequest("SK-17");

            Assert.Contains(_log.Logs, l => l.EndsWith("SendOpenSchadenkontoRequest failed"));
        }
    }
}
