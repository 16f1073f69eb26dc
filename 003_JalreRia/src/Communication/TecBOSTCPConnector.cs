/*
 * Links this application to a local peer over loopback TCP in both directions. Init starts a
 * background thread that runs AsynchronousSocketListener. The listener accepts connections on the
 * own port and reads UTF-8 text until a closing BrironixRequest tag arrives. It parses that text
 * as XML, answers with a BrironixResponse/Success document and closes the socket; a Shutdown
 * request also ends the process, and a SchadenkontoResponse request also updates the shared static
 * GraphicModel and raises the main window. The outgoing Send methods open a new TcpClient to
 * _serverPort for each call, write a type line plus a payload, and block until they read one
 * reply.
 */
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using JalreRia.Helpers;
using JalreRia.Models;

namespace JalreRia.Communication
{
    /// <summary>
    /// Mixes per-instance state (_ownPort, _nextRequestId) with static state (_serverPort,
    /// _graphicModel, the listener) that all instances and the listener callbacks share.
    /// </summary>
    public class TecBOSTCPConnector
    {

        internal static TecBOSTCPConnector BrironixConnector;

        internal static int _serverPort = 61000;


        private Thread _tcpThread;


        /// <summary>
        /// Starts at 0. Each XML request copies the current value and then increments it. The
        /// counter is per instance, so two connectors number their requests independently.
        /// </summary>
        private int _nextRequestId;

        /// <summary>
        /// Stays -1 until Init runs. It is sent as Port in every XML request and in the closeMap
        /// message, so requests made before Init carry -1.
        /// </summary>
        private int _ownPort = -1;

        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Static because the static listener callbacks have no instance to read from. It is null
        /// until SetGraphicModel runs. A SchadenkontoResponse that arrives earlier throws at the
        /// property assignment after its reply has been sent, and ReadCallback's catch logs that
        /// exception.
        /// </summary>
        private static GraphicModel _graphicModel;

        /// <summary>
        /// Receive state for one accepted connection. The fixed buffer is reused for every read,
        /// and the StringBuilder gathers the decoded text across reads until the request is
        /// complete.
        /// </summary>
        public class StateObject
        {
            public Socket WorkSocket;
            public const int BufferSize = 1024;
            public byte[] ByteBuffer = new byte[BufferSize];
            public StringBuilder StateStringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Initialisert TCP-Verbindung zum BriroNix.Command mit XML-Austausch im Request-Response Verfahren. 
        /// </summary>
        public void Init(int newPort)
        {
            // Set before the thread starts, so outgoing requests carry the new port even while the
            // listener is still binding.
            _ownPort = newPort;

            // The listener loop blocks for good, so it runs on its own thread; IsBackground lets
            // the process exit without waiting for that thread.
            _tcpThread = new Thread(() =>
            {
                StartTcpServer(newPort);
            })
            {
                IsBackground = true
            };
            _tcpThread.Start();

            _logger.Debug("---> JalreRia.Communication.TecBOSTCPConnector.init._ownPort: " + _ownPort.ToString() + ", newPort: " + newPort.ToString());

        }

        private void StartTcpServer(int newPort)
        {
            // Must be set before StartListening, which binds to this static port. Without it, the
            // default of 50001 is used.
            AsynchronousSocketListener.ownPort = newPort;
            AsynchronousSocketListener.StartListening();
            _logger.Debug("---> JalreRia.Communication.TecBOSTCPConnector.startTcpServer. AsynchronousSocketListener.ownPort: " + AsynchronousSocketListener.ownPort.ToString());
        }


        public class AsynchronousSocketListener
        {
            /// <summary>
            /// Gates the accept loop. It is reset before each BeginAccept and set in
            /// AcceptCallback, so only one accept is pending at a time.
            /// </summary>
            public static ManualResetEvent AllDoneEvent = new ManualResetEvent(false);

            public static int ownPort = 50001;

            public AsynchronousSocketListener() { }

            public static void StartListening()
            {
                // Binding to the loopback address accepts connections only from processes on this
                // machine.
                IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), ownPort);

                Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    listener.Bind(localEndpoint);
                    listener.Listen(100);

                    // The loop has no exit condition. It is left only when an exception is thrown,
                    // for example when Bind fails because the port is taken.
                    while (true)
                    {
                        AllDoneEvent.Reset();
                        Console.WriteLine("Waiting for a connection...");
                        _logger.Debug("---> JalreRia.Communication.TecBOSTCPConnector Waiting for a connection...");
                        listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
                        AllDoneEvent.WaitOne();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector StartListening failed");
                    Console.WriteLine(e.ToString());
                }
                // Reached only after the catch, so the listener thread then blocks waiting for
                // console input.
                Console.WriteLine("\nPress ENTER to continue...");
                Console.Read();
            }

            public static void AcceptCallback(IAsyncResult asyncResult)
            {
                // Setting the event first lets the loop post the next BeginAccept while this
                // connection is being set up.
                AllDoneEvent.Set();
                Socket listener = (Socket)asyncResult.AsyncState;
                Socket handler = listener.EndAccept(asyncResult);
                StateObject stateObject = new StateObject();
                stateObject.WorkSocket = handler;
                // Starts the first read into the shared buffer. ReadCallback re-posts reads on the
                // same StateObject until the request is complete.
                handler.BeginReceive(stateObject.ByteBuffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), stateObject);
            }

            public static void ReadCallback(IAsyncResult asyncResult)
            {

                String content = String.Empty;

                StateObject stateObject = (StateObject)asyncResult.AsyncState;
                Socket handler = stateObject.WorkSocket;

                try
                {
                // A count of 0 means the peer closed its side; that case skips all handling and
                // sends no reply.
                int bytesRead = handler.EndReceive(asyncResult);

                if (bytesRead > 0)
                {
                    stateObject.StateStringBuilder.Append(Encoding.UTF8.GetString(stateObject.ByteBuffer, 0, bytesRead));

                    content = stateObject.StateStringBuilder.ToString();

                    // Framing relies only on the closing tag. Until the text contains it, another
                    // read is posted. Trim removes only whitespace, so non-whitespace after the
                    // tag makes LoadXml throw, and then no reply is sent.
                    if (content.IndexOf("</BrironixRequest>") > -1)
                    {
                        content = content.Trim();


                        Console.WriteLine("1.) Read {0} bytes from socket.", content.Length);
                        Console.WriteLine("2.) requestType: {0}", content);


                        XmlDocument xmlRequestDocument = new XmlDocument();

                        //Parse the request to xml
                        xmlRequestDocument.LoadXml(content);


                        // The RequestType attribute of the first BrironixRequest element chooses
                        // the branch. A missing attribute makes GetNamedItem return null, the
                        // access throws, and the connection gets no reply.
                        XmlNode recordNode = xmlRequestDocument.GetElementsByTagName("BrironixRequest").Item(0);
                        string requestType = recordNode.Attributes.GetNamedItem("RequestType").Value;

                        Console.WriteLine("3.) requestType: {0}", requestType);

                        if (requestType == "Shutdown")
                        {
                            // RemoveAll discards the parsed request so the same document can build
                            // the reply
                            // <BrironixResponse><Success>True</Success></BrironixResponse>.
                            xmlRequestDocument.RemoveAll();
                            XmlElement brironixResponseElement = xmlRequestDocument.CreateElement("BrironixResponse");
                            XmlElement successElement = xmlRequestDocument.CreateElement("Success");
                            successElement.InnerText = "True";
                            xmlRequestDocument.AppendChild(brironixResponseElement);
                            brironixResponseElement.AppendChild(successElement);

                            string answerXml = xmlRequestDocument.OuterXml;
                            Console.WriteLine("9.) answerXml: {0}", answerXml);

                            Send(handler, answerXml);
                            // Send only starts an asynchronous write. Waiting one second gives it
                            // time to finish before Environment.Exit ends the process.
                            Thread.Sleep(1000);
                            Environment.Exit(0);
                        }
                        //SchadenkontoResponse
                        else if (requestType == "SchadenkontoResponse")
                        {
                            string requestXml = xmlRequestDocument.OuterXml;
                            Console.WriteLine("10.) requestXml: {0}", requestXml);

                            // Each value comes from the first element with that tag anywhere in
                            // the document. A missing tag makes Item(0) null, and the InnerText
                            // access throws before any reply is sent.
                            string requestId = (xmlRequestDocument.GetElementsByTagName("RequestId").Item(0)).InnerText;
                            Console.WriteLine("a.) requestId: {0}", requestId);

                            XmlNode sak_idNode = xmlRequestDocument.GetElementsByTagName("SchadenkontoId").Item(0);
                            string schadenkontoId = sak_idNode.InnerText;
                            Console.WriteLine("b.) schadenkontoId: {0}", schadenkontoId);

                            XmlNode sak_nameNode = xmlRequestDocument.GetElementsByTagName("SchadenkontoName").Item(0);
                            string schadenkontoName = sak_nameNode.InnerText;
                            Console.WriteLine("c.) schadenkontoName: {0}", schadenkontoName);

                            // All values must be read before this point, because RemoveAll drops
                            // them together with the request.
                            xmlRequestDocument.RemoveAll();
                            XmlElement brironixResponseElement = xmlRequestDocument.CreateElement("BrironixResponse");
                            XmlElement successElement = xmlRequestDocument.CreateElement("Success");
                            successElement.InnerText = "True";
                            xmlRequestDocument.AppendChild(brironixResponseElement);
                            brironixResponseElement.AppendChild(successElement);

                            string answerXml = xmlRequestDocument.OuterXml;
                            Console.WriteLine("11.) answerXml: {0}", answerXml);
                            Send(handler, answerXml);
                            Thread.Sleep(1000);
                            // These assignments run on the socket callback thread. The model
                            // method that follows is posted to the UI dispatcher instead.
                            _graphicModel.LastDamageAccountId = schadenkontoId;
                            _graphicModel.LastDamageAccountName = schadenkontoName;

                            // The two dispatcher posts run in order on the UI thread. The first
                            // restores the main window, makes it topmost and focuses it. The
                            // second applies the received account and then clears Topmost, so the
                            // window is forced to the front only for a short time.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Window win = Application.Current.MainWindow;
                                win.WindowState = WindowState.Normal;
                                win.Topmost = true;
                                win.Activate();
                                win.Focus();

                            }), new object[] { });

                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Passes the received id and name to the model on the UI thread.
                                _graphicModel.ChangeTacSymDamageAccount(null, schadenkontoId, schadenkontoName, null, null, true, false, null, null);
                                Application.Current.MainWindow.Topmost = false;
                            }), new object[] { });

                        }
                        else
                        {
                            // Any other request type must have direct child elements with these
                            // names. A missing child makes SelectSingleNode return null and the
                            // access throws. The values are only written to the console.
                            XmlNode recordNode2 = recordNode.SelectSingleNode("SchadenkontoGröße");
                            string schaKoGrosse = recordNode2.InnerText;
                            Console.WriteLine("4.) schaKoGrosse: {0}", schaKoGrosse);

                            XmlNode recordNode3 = recordNode.SelectSingleNode("SchadenkontoAuthor");
                            string schadenkontoAuthor = recordNode3.InnerText;
                            Console.WriteLine("5.) schadenkontoAuthor: {0}", schadenkontoAuthor);

                            string answerXml = new XElement("BrironixResponse", new XElement("Success", "True")).ToString();
                            Console.WriteLine("7.) answerXml: {0}", answerXml);

                            xmlRequestDocument.RemoveAll();
                            XmlElement brironixResponseElement = xmlRequestDocument.CreateElement("BrironixResponse");
                            XmlElement successElement = xmlRequestDocument.CreateElement("Success");
                            successElement.InnerText = "True";
                            xmlRequestDocument.AppendChild(brironixResponseElement);
                            brironixResponseElement.AppendChild(successElement);

                            answerXml = xmlRequestDocument.OuterXml;
                            Console.WriteLine("8.) answerXml: {0}", answerXml);

                            Send(handler, answerXml);
                        }
                    }
                    else
                    {
                        // Not all data received. Get more.
                        Console.WriteLine("A.)Read {0} bytes from socket. \n Data : {1}", content.Length, content);

                        handler.BeginReceive(stateObject.ByteBuffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), stateObject);
                    }
                }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector ReadCallback failed");
                    Console.WriteLine(e.ToString());
                }
            }

            /// <summary>
            /// Encodes the reply as UTF-8 and starts an asynchronous send. SendCallback closes the
            /// socket afterwards, so each connection carries exactly one request and one reply.
            /// </summary>
            private static void Send(Socket handler, String data)
            {
                //Convert the string data to byte data using UTF8 encoding
                byte[] byteData = Encoding.UTF8.GetBytes(data);

                try
                {
                    //Begin sending the data to the remote devices
                    handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), handler);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector Send failed");
                    Console.WriteLine(e.ToString());
                }
            }

            private static void SendCallback(IAsyncResult asyncResult)
            {
                try
                {
                    //Retrieve the socket from the state object
                    Socket handler = (Socket)asyncResult.AsyncState;

                    //Complete sending the data to the remote device
                    int bytesSent = handler.EndSend(asyncResult);

                    Console.WriteLine("Sent {0} bytes to client.", bytesSent);

                    // Shutting down and closing after the send is what ends the one-request
                    // connection started in AcceptCallback.
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendCallback failed");
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Sends a synchronous request that blocks the caller through connect, write and read. The
        /// message is the type name line, then the serialized XML, then " \r\n". The deserialized
        /// response is only logged. Every failure is logged and swallowed, so the caller gets no
        /// signal that the request failed.
        /// </summary>
        public void SendSelectSchadenkontoRequest(string iconFileName)
        {
            TcpClient socketForServer = new TcpClient();
            try
            {
                Console.Write("Enter the string to be transmitted : ");


                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();


                SelectSchadenkontoRequest selectSchadenkontoRequest = new SelectSchadenkontoRequest();
                selectSchadenkontoRequest.Requesttype = "SelectSchadenkontoRequest";
                selectSchadenkontoRequest.RequestId = _nextRequestId;

                // The base directory serves only as a length to strip from iconFileName.
                string pathToExe = AppDomain.CurrentDomain.BaseDirectory;
                _logger.Debug("TecBOSTCPConnector.SendSelectSchadenkontoRequest.PathToExe: " + pathToExe);

                // Drops the first BaseDirectory.Length characters without checking that they
                // match. For example, base "C:\App\" and "C:\App\icons/a.png" give "icons/a.png".
                // A name shorter than the base throws ArgumentOutOfRangeException, which the catch
                // logs.
                string relativeIconFileName = iconFileName.Substring(pathToExe.Length, iconFileName.Length - pathToExe.Length);

                //revert / to \
                relativeIconFileName = relativeIconFileName.Replace("/", "\\");

                _logger.Debug("TecBOSTCPConnector.SendSelectSchadenkontoRequest.relativeIconFileName: " + relativeIconFileName);

                selectSchadenkontoRequest.IconFileName = relativeIconFileName;
                // Incremented only after the icon path is cut, so a failed substring does not use
                // up an id.
                _nextRequestId++;
                selectSchadenkontoRequest.Port = _ownPort;

                DeSerializer deserilizer = new DeSerializer();
                string objectAsXml = deserilizer.SerializeObjectToXmlString<SelectSchadenkontoRequest>(selectSchadenkontoRequest) + " \r\n";

                _logger.Debug("TecBOSTCPConnector.SendSelectSchadenkontoRequest.ObjectAsXml(1): " + objectAsXml);

                string str = "SelectSchadenkontoRequest \r\n" + objectAsXml;


                // The reply buffer is 1024 * 16 = 16384 bytes.
                int BytesToRead = 1024;
                int numberOfPages = 16;

                Byte[] ba = encoding.GetBytes(str);

                Byte[] bytesToRead = new byte[BytesToRead * numberOfPages];

                Console.WriteLine("Connecting.....");

                // use the ipaddress as in the server program
                socketForServer.Connect("127.0.0.1", _serverPort);

                Console.WriteLine("Connected");


                NetworkStream networkStream = socketForServer.GetStream();
                networkStream.Write(ba, 0, ba.Length);


                // One Read call. Only the bytes it returns, at most 16384, are decoded. If the
                // peer closes without sending, the count is 0 and the trim below throws.
                int bytes = networkStream.Read(bytesToRead, 0, BytesToRead * numberOfPages);

                Console.WriteLine("has Read.....");

                Console.WriteLine("Closing.....");
                // The connection is closed before decoding. After this Close, Connected is false,
                // so the finally block closes only when an earlier step failed.
                socketForServer.Close();

                Console.WriteLine("Read....." + bytes);

                string readed = System.Text.Encoding.UTF8.GetString(bytesToRead, 0, bytes);
                Console.WriteLine("byteCount....." + bytes);
                Console.WriteLine("UTF8 (1): " + readed);

                // Removes the last two characters of the reply. A reply shorter than two
                // characters makes Substring throw, and the catch logs it.
                readed = readed.Substring(0, readed.Length - 2);
                Console.WriteLine("UTF8(2): " + readed);

                SelectSchadenkontoResponse selectSchadenkontoResponse = deserilizer.DeSerializeObjectFromXmlString<SelectSchadenkontoResponse>(readed);
                _logger.Debug("TecBOSTCPConnector.SendSelectSchadenkontoRequest.SelectSchadenkontoResponse.SchadenkontoId(4): " + selectSchadenkontoResponse.SchadenkontoId);

            }
            catch (Exception e)
            {
                _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendSelectSchadenkontoRequest failed");
                Console.WriteLine("Error..... " + e.Message + "\r" + e.StackTrace);
            }
            finally
            {
                if (socketForServer.Connected)
                {
                    socketForServer.Close();
                }
            }
        }




        /// <summary>
        /// Uses the same request pattern with the account id in the XML. The parsed response stays
        /// in a local variable and is only logged.
        /// </summary>
        public void SendOpenSchadenkontoRequest(string SchadenkontoId)
        {
            TcpClient socketForServer = new TcpClient();
            OpenSchadenkontoResponse openSchadenkontoResponse = new OpenSchadenkontoResponse();

            try
            {
                Console.Write("Enter the string to be transmitted : ");


                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();


                OpenSchadenkontoRequest openSchadenkontoRequest = new OpenSchadenkontoRequest();
                openSchadenkontoRequest.Requesttype = "OpenSchadenkontoRequest";
                // Incremented before serialization, so the id is used up even when the connect or
                // read fails later.
                openSchadenkontoRequest.RequestId = _nextRequestId;
                _nextRequestId++;
                openSchadenkontoRequest.Port = _ownPort;
                openSchadenkontoRequest.SchadenkontoId = SchadenkontoId;

                DeSerializer deserilizer = new DeSerializer();
                string objectAsXml = deserilizer.SerializeObjectToXmlString<OpenSchadenkontoRequest>(openSchadenkontoRequest) + " \r\n";

                _logger.Debug("OpenSchadenkontoRequest.ObjectAsXml(1): " + objectAsXml);

                string str = "OpenSchadenkontoRequest \r\n" + objectAsXml;


                int BytesToRead = 1024;
                int numberOfPages = 16;

                Byte[] ba = encoding.GetBytes(str);

                Byte[] bytesToRead = new byte[BytesToRead * numberOfPages];

                Console.WriteLine("Connecting.....");

                // use the ipaddress as in the server program
                socketForServer.Connect("127.0.0.1", _serverPort);

                Console.WriteLine("Connected");


                NetworkStream networkStream = socketForServer.GetStream();
                networkStream.Write(ba, 0, ba.Length);


                int bytes = networkStream.Read(bytesToRead, 0, BytesToRead * numberOfPages);

                Console.WriteLine("has Read.....");

                Console.WriteLine("Closing.....");
                socketForServer.Close();

                Console.WriteLine("Read....." + bytes);

                string readed = System.Text.Encoding.UTF8.GetString(bytesToRead, 0, bytes);
                Console.WriteLine("byteCount....." + bytes);
                Console.WriteLine("UTF8 (1): " + readed);

                readed = readed.Substring(0, readed.Length - 2);
                Console.WriteLine("UTF8(2): " + readed);

                openSchadenkontoResponse = deserilizer.DeSerializeObjectFromXmlString<OpenSchadenkontoResponse>(readed);
                _logger.Debug("openSchadenkontoResponse.Success(4): " + openSchadenkontoResponse.Success);

            }
            catch (Exception e)
            {
                _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendOpenSchadenkontoRequest failed");
                Console.WriteLine("Error..... " + e.Message + "\r" + e.StackTrace);
            }
            finally
            {
                if (socketForServer.Connected)
                {
                    socketForServer.Close();
                }
            }
        }


        /// <summary>
        /// Uses the same request pattern as the other XML requests but returns the result. On any
        /// failure it returns the default BenutzerEinsatzResponse built at the start, never null,
        /// so callers must check its fields.
        /// </summary>
        public BenutzerEinsatzResponse SendBenutzerEinsatzRequest()
        {
            TcpClient socketForServer = new TcpClient();
            BenutzerEinsatzResponse benutzerEinsatzResponse = new BenutzerEinsatzResponse();

            try
            {
                Console.Write("Enter the string to be transmitted : ");


                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();


                BenutzerEinsatzRequest benutzerEinsatzRequest = new BenutzerEinsatzRequest();
                benutzerEinsatzRequest.Requesttype = "BenutzerEinsatzRequest";
                benutzerEinsatzRequest.RequestId = _nextRequestId;
                _nextRequestId++;
                benutzerEinsatzRequest.Port = _ownPort;


                DeSerializer deserilizer = new DeSerializer();
                string objectAsXml = deserilizer.SerializeObjectToXmlString<BenutzerEinsatzRequest>(benutzerEinsatzRequest) + " \r\n";

                _logger.Debug("BenutzerEinsatzRequest.ObjectAsXml(1): " + objectAsXml);

                string str = "BenutzerEinsatzRequest \r\n" + objectAsXml;


                int BytesToRead = 1024;
                int numberOfPages = 16;

                Byte[] ba = encoding.GetBytes(str);

                Byte[] bytesToRead = new byte[BytesToRead * numberOfPages];

                Console.WriteLine("Connecting.....");

                // use the ipaddress as in the server program
                socketForServer.Connect("127.0.0.1", _serverPort);

                Console.WriteLine("Connected");


                NetworkStream networkStream = socketForServer.GetStream();
                networkStream.Write(ba, 0, ba.Length);


                int bytes = networkStream.Read(bytesToRead, 0, BytesToRead * numberOfPages);

                Console.WriteLine("has Read.....");

                Console.WriteLine("Closing.....");
                socketForServer.Close();

                Console.WriteLine("Read....." + bytes);

                string readed = System.Text.Encoding.UTF8.GetString(bytesToRead, 0, bytes);
                Console.WriteLine("byteCount....." + bytes);
                Console.WriteLine("UTF8 (1): " + readed);

                readed = readed.Substring(0, readed.Length - 2);
                Console.WriteLine("UTF8(2): " + readed);

                benutzerEinsatzResponse = deserilizer.DeSerializeObjectFromXmlString<BenutzerEinsatzResponse>(readed);
                _logger.Debug("benutzerEinsatzResponse.Success(4): " + benutzerEinsatzResponse.Success);

            }
            catch (Exception e)
            {
                _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendBenutzerEinsatzRequest failed");
                Console.WriteLine("Error..... " + e.Message + "\r" + e.StackTrace);
            }
            finally
            {
                if (socketForServer.Connected)
                {
                    socketForServer.Close();
                }
            }

            return benutzerEinsatzResponse;
        }

        /// <summary>
        /// Uses the same request pattern and carries the symbol id and account name. The response
        /// is only logged, and failures are logged and swallowed.
        /// </summary>
        public void SendShowTacticalSymbolInformationRequestX(string tacticalSymbolId, string damageAccountName)
        {
            TcpClient socketForServer = new TcpClient();
            ShowTacticalSymbolInformationResponse showTacticalSymbolInformationResponse = new ShowTacticalSymbolInformationResponse();

            try
            {
                Console.Write("Enter the string to be transmitted : ");


                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();


                ShowTacticalSymbolInformationRequest showTacticalSymbolInformationRequest = new ShowTacticalSymbolInformationRequest();
                showTacticalSymbolInformationRequest.Requesttype = "ShowTacticalSymbolInformationRequest";
                showTacticalSymbolInformationRequest.RequestId = _nextRequestId;
                _nextRequestId++;
                showTacticalSymbolInformationRequest.Port = _ownPort;
                showTacticalSymbolInformationRequest.TacticalSymbolId = tacticalSymbolId;
                showTacticalSymbolInformationRequest.DamageAccountName = damageAccountName;

                DeSerializer deserilizer = new DeSerializer();
                string objectAsXml = deserilizer.SerializeObjectToXmlString<ShowTacticalSymbolInformationRequest>(showTacticalSymbolInformationRequest) + " \r\n";

                _logger.Debug("ShowTacticalSymbolInformationRequest.ObjectAsXml(1): " + objectAsXml);

                string str = "ShowTacticalSymbolInformationRequest \r\n" + objectAsXml;

                int BytesToRead = 1024;
                int numberOfPages = 16;

                Byte[] ba = encoding.GetBytes(str);

                Byte[] bytesToRead = new byte[BytesToRead * numberOfPages];

                Console.WriteLine("Connecting.....");

                // use the ipaddress as in the server program
                socketForServer.Connect("127.0.0.1", _serverPort);

                Console.WriteLine("Connected");


                NetworkStream networkStream = socketForServer.GetStream();
                networkStream.Write(ba, 0, ba.Length);


                int bytes = networkStream.Read(bytesToRead, 0, BytesToRead * numberOfPages);

                Console.WriteLine("has Read.....");

                Console.WriteLine("Closing.....");
                socketForServer.Close();

                Console.WriteLine("Read....." + bytes);

                string readed = System.Text.Encoding.UTF8.GetString(bytesToRead, 0, bytes);
                Console.WriteLine("byteCount....." + bytes);
                Console.WriteLine("UTF8 (1): " + readed);

                readed = readed.Substring(0, readed.Length - 2);
                Console.WriteLine("UTF8(2): " + readed);

                showTacticalSymbolInformationResponse = deserilizer.DeSerializeObjectFromXmlString<ShowTacticalSymbolInformationResponse>(readed);
                _logger.Debug("ShowTacticalSymbolInformationResponse.Success(4): " + showTacticalSymbolInformationResponse.Success);

            }
            catch (Exception e)
            {
                _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendShowTacticalSymbolInformationRequestX failed");
                Console.WriteLine("Error..... " + e.Message + "\r" + e.StackTrace);
            }
            finally
            {
                if (socketForServer.Connected)
                {
                    socketForServer.Close();
                }
            }
        }


        /// <summary>
        /// Writes the static field, so the last call wins for every instance and for the listener
        /// callbacks.
        /// </summary>
        public void SetGraphicModel(GraphicModel graphicModel)
        {
            _graphicModel = graphicModel;
        }


        /// <summary>
        /// Talks to the same peer in plain text. It sends "runCheck \r\n", then a random number
        /// line, and expects a reply of the form "&lt;result&gt;A&lt;id&gt;". If the result differs
        /// from the expected value, or any step throws (no peer, malformed reply), it shows a
        /// message and exits the process. Otherwise it returns the parsed id.
        /// </summary>
        public int CheckRunningAndEsriLicence()
        {
            int myChapterId = 61001;

            _logger.Debug("checkRunningAndEsriLicence START");
            Console.WriteLine("START");

            TcpClient clientSocket = new TcpClient();
            try
            {
                _logger.Debug("checkRunningAndEsriLicence Connecting..... at Port: " + _serverPort.ToString());
                Console.WriteLine("Connecting.....");

                clientSocket.Connect("127.0.0.1", _serverPort);

                _logger.Debug("checkRunningAndEsriLicence Connected..... at Port: " + _serverPort.ToString());

                Console.WriteLine("Connected");

                NetworkStream networkStream = clientSocket.GetStream();

                Console.Write("Enter the string to be transmitted : ");

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                string returnData = "runCheck \r\n";

                byte[] arrayReturnData = encoding.GetBytes(returnData);

                networkStream.Write(arrayReturnData, 0, arrayReturnData.Length);

                int max = 99999;
                int min = 10000;

                Random random = new System.Random();
                // Random.Next excludes the upper bound, so checkRand lies in 10000..99998 and is
                // always five digits.
                int checkRand = random.Next(min, max);

                string testText = checkRand.ToString() + "\r\n";

                _logger.Debug("---> checkRunningAndEsriLicencerandom testText: " + testText);

                byte[] arrayTestData = encoding.GetBytes(testText);

                Console.WriteLine("Transmitting: " + testText);

                networkStream.Write(arrayTestData, 0, arrayTestData.Length);

                Console.WriteLine("Transmitted");


                byte[] bytesToRead = new byte[1024];

                int byteCount = networkStream.Read(bytesToRead, 0, 1024);

                Console.WriteLine("byteCount: " + byteCount);

                // Decodes the whole 1024-byte buffer and then cuts the text to byteCount
                // characters. For single-byte replies the character count equals the byte count.
                string receivedData = System.Text.Encoding.UTF8.GetString(bytesToRead);

                receivedData = receivedData.Substring(0, byteCount);

                // For example, "23579A7" splits into "23579" and "7". A reply without 'A' has no
                // second element, so the index access throws and the catch exits the process.
                string[] arrayReceivedData = receivedData.Split(new char[] { 'A' });

                string checkResult = arrayReceivedData[0];

                myChapterId = Int32.Parse(arrayReceivedData[1]);

                Console.WriteLine("UTF8: " + receivedData.Length);

                int checkResultAsInt = Int32.Parse(checkResult);

                Console.WriteLine("checkResult: " + checkResultAsInt);

                // Both operands are int, so the division truncates before the result becomes a
                // double. For example, checkRand 30001 gives 10000, then 23579.0, so
                // expectedResult is 23579.
                double result_1 = checkRand / 3;
                Console.WriteLine("result_1: " + result_1);

                double result_2 = result_1 + 13579;
                Console.WriteLine("result_2: " + result_2);

                int expectedResult = (int)Math.Floor(result_2);

                Console.WriteLine("expectedResult: " + expectedResult + ", checkResult: " + checkResultAsInt);

                _logger.Debug("---> checkRunningAndEsriLicenceexpectedResult: " + expectedResult + ", checkResult: " + checkResultAsInt);

                // A mismatch shows the licence message and ends the process. A match returns the
                // id.
                if (expectedResult != checkResultAsInt)
                {
                    ErrorMessage.Instance.Show("Für die Verwendung der " + AppVersions.Instance.TCAMVersionShort + " ist eine entsprechende BriroNix.Command-Lizenz erforderlich. Diese konnte nicht gefunden werden", "", null, null);
                    Environment.Exit(0);
                }
                else
                {
                    Console.WriteLine("Es liegt eine gültige ESRI-Lagekarten-Lizenz vor.");
                }



            }
            catch (Exception e)
            {
                Console.WriteLine("Error..... " + e.StackTrace);

                // Any exception in the exchange, including a refused connection, shows this
                // message and ends the process, so the method returns only after a successful
                // check.
                ErrorMessage.Instance.Show("Für die Verwendung der " + AppVersions.Instance.TCAMVersionShort + " ist es erforderlich, dass BriroNix.Command auf diesem Rechner als Lagekartenserver konfiguriert wurde, gegebenenfalls neu gestartet wurde und läuft", "", e, null);
                Environment.Exit(0);
            }

            finally
            {
                Console.WriteLine("finally");

                if (clientSocket.Connected)
                {
                    clientSocket.Close();
                }
            }

            Console.WriteLine("END");

            return myChapterId;
        }

        /// <summary>
        /// Sends "closeMap\r\n&lt;ownPort&gt;\r\n" and waits for one reply of up to 1024 bytes.
        /// Only the reply's length is written to the console. Errors are logged and swallowed, so
        /// the caller always continues.
        /// </summary>
        public void SendCloseMap()
        {
            Console.WriteLine("START");

            TcpClient clientSocket = new TcpClient();
            try
            {
                Console.WriteLine("Connecting.....");

                clientSocket.Connect("127.0.0.1", _serverPort);


                Console.WriteLine("Connected");

                NetworkStream networkStream = clientSocket.GetStream();

                Console.Write("Enter the string to be transmitted : ");

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                string returnData = "closeMap" + "\r\n" + _ownPort.ToString() + "\r\n";

                _logger.Debug("---> sendCloseMap closeRequest: " + returnData);

                byte[] arrayTestData = encoding.GetBytes(returnData);

                Console.WriteLine("Transmitting: " + returnData);

                networkStream.Write(arrayTestData, 0, arrayTestData.Length);


                Console.WriteLine("Transmitted");


                byte[] bytesToRead = new byte[1024];

                // Blocks until the peer replies or closes the connection; a close yields 0 bytes
                // and an empty string.
                int byteCount = networkStream.Read(bytesToRead, 0, 1024);

                Console.WriteLine("byteCount: " + byteCount);

                string receivedData = System.Text.Encoding.UTF8.GetString(bytesToRead);

                receivedData = receivedData.Substring(0, byteCount);

                Console.WriteLine("UTF8: " + receivedData.Length);

            }
            catch (Exception e)
            {
                _logger.Error(e, "JalreRia.Communication.TecBOSTCPConnector SendCloseMap failed");
                Console.WriteLine("Error..... " + e.StackTrace);

            }
            finally
            {
                Console.WriteLine("finally");
                if (clientSocket.Connected)
                {
                    clientSocket.Close();
                }
            }

            Console.WriteLine("END");
        }
    }
}
