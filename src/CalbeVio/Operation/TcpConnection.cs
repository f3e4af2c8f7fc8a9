/*
 * Opens a local TCP listener on a free port and receives line-based progress messages from one
 * remote installer peer, which the cmdlet prints. SeizePort picks a random free port while holding
 * a named mutex and starts the listener, storing it in the listener field. One of the
 * WaitConnection overloads must be called next: it accepts a single client while a watchdog thread
 * stops the listener after connectWaitTime. The accepted client goes to a ListeningOneClient
 * overload, which reads lines until it gets a close message, reaches end of stream or times out.
 * The three-argument overload also turns lines starting with '#' into agent or manager
 * configuration objects, decoding the '!!!%%%' and '###<<<' markers, and then either saves them to
 * an answer file or writes them to the pipeline.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using UnattendedInstallation.Operation;
using UnattendedInstallation.Handler;
using System.Diagnostics.CodeAnalysis;
using CalbeVio.Log;

namespace CalbeVio.Operation
{
  /// <summary>
  /// Each instance holds at most one listener. CreateMessageListener sets it and WaitConnection and
  /// its watchdog thread read it, so an instance handles one seize-and-wait cycle at a time.
  /// </summary>
  public class TcpConnection : RemoteCmdletBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TcpConnection"/> class.
        /// </summary>
        public TcpConnection()
        {

        }
        /// <summary>
        /// The Tcp Listener instance
        /// </summary>
        private TcpListener listener = null;

        /// <summary>
        /// The logger instance
        /// </summary>
        private Logger mLogger = Logger.GetInstance(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The max time to wait client connection
        /// </summary>
        public static int connectWaitTime = 5 * 60 * 1000;
        /// <summary>
        /// Ten minutes (600000 ms). It is the socket read timeout and also the limit on time since
        /// the last non-empty line. Because it is a double, it is cast to int for ReadTimeout.
        /// </summary>
        private const double messageWaitTime = 10 * 60 * 1000;

        /// <summary>
        /// Seize the port.
        /// </summary>
        /// <param name="sendIp">The ip of manager or remoteAgent(which should equals to The listener's ip).</param>
        /// <returns></returns>
        public int SeizePort(string sendIp)
        {
            int port = 0;

            // The mutex serialises port selection across every process that uses the same name, so
            // two of them can't both choose a port CheckPort sees as free and then race to bind
            // it. The lock is held until the listener has started.
            Mutex mutex = LockProcess();
            try
            {
                // GetPort only checks the port. CreateMessageListener may replace it through ref
                // if binding fails, so the value returned is the port actually being listened on.
                port = GetPort();
                CreateMessageListener(sendIp, ref port);
            }
            finally
            {
                // Released in finally, so a failure after the last bind attempt doesn't leave
                // other processes blocked in WaitOne.
                ReleaseLock(mutex);
            }
            return port;
        }

        /// <summary>
        /// Locks this instance.
        /// </summary>
        /// <returns></returns>
        public Mutex LockProcess()
        {
            // Every process that passes this same name shares one system mutex.
            string mutexName = "NorreZoInstallAndConfigCmdletLock";
            Mutex mutex;
            try
            {
                // Opening first reuses a mutex that another process has already created.
                mutex = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // initiallyOwned is false, so ownership is taken only by the WaitOne below, the
                // same path as for an opened mutex.
                mutex = new Mutex(false, mutexName);
            }

            // Blocks with no timeout until the current owner releases. If an owning thread ended
            // without releasing, WaitOne throws AbandonedMutexException.
            mutex.WaitOne();
            // The caller owns the returned mutex and must pass it to ReleaseLock on the same
            // thread.
            return mutex;
        }

        /// <summary>
        /// Releases the lock.
        /// </summary>
        /// <param name="processLock">The process lock.</param>
        public void ReleaseLock(Mutex processLock)
        {
            // Mutex ownership is tied to a thread, so ReleaseMutex throws ApplicationException
            // when called from a thread that doesn't own it.
            processLock.ReleaseMutex();
        }

        /// <summary>
        /// Creates the message listener.
        /// </summary>
        /// <param name="host">Ip address that listen.</param>
        /// <param name="port">port that listen.</param>
        public void CreateMessageListener(string host, ref int port)
        {
            // Try 10 times in default.
            int tryTimes = 10;

            // The attempt count
            int j = 0;
            // Attempts run until one Start succeeds. j counts failures: a failure with j from 0 to
            // 9 moves to a new port, and the failure seen with j = 10 throws, so there are at most
            // 11 attempts in total.
            while (true)
            {
                // Parsing is inside the try, so a host string that isn't an IP address fails the
                // same way on every attempt and reaches the throw after 11 tries.
                try
                {
                    // Find it.
                    IPAddress Myipaddress = IPAddress.Parse(host);

                    // Create an instance of TcpListener to listen for connections from host.
                    listener = new TcpListener(Myipaddress, port);

                    // Start listening for client requests.
                    listener.Start();
                }
                catch (Exception ex)
                {
                    // Each retry asks GetPort for a fresh port rather than incrementing the failed
                    // one.
                    if (j >= tryTimes)
                    {
                        // Indicate the listening is failed.
                        ShowError(LogResource.GetString("Create_Listener_Failed") + ex.Message);
                        // The thrown exception carries no message; the reason has only gone to
                        // ShowError.
                        throw new Exception();
                    }

                    //If use the port that has been occupied, we will get a exception, in that case
                    //we create a new port and try again
                    port = GetPort();
                    j++;
                    continue;
                }
                // Reached only after Start succeeds. The started listener stays in the field for
                // WaitConnection, and port holds its number.
                break;
            }
        }

        /// <summary>
        /// Wait the connection.
        /// </summary>
        /// <returns>if the connection normally:true;else false.</returns>
        public bool WaitConnection(string remoteHost)
        {
            // Start a new thread to check whether the waiting is timeout.
            Thread waitCloseThread = new Thread(delegate() { WaitCloseListener(listener, connectWaitTime); }) { IsBackground = true };
            // The watchdog reads the listener field when it runs and stops the listener after
            // connectWaitTime. Stop makes a pending AcceptTcpClient throw, and the catch below
            // reports that as a connection timeout.
            waitCloseThread.Start();
            try
            {
                // Block until establish a connection with client.
                TcpClient client = listener.AcceptTcpClient();

                // Stop waiting thread.
                try
                {
                    // Aborting keeps the watchdog from stopping the listener later. If Abort
                    // throws, the failure is only logged and the watchdog runs until its time is
                    // up; stopping the listener then doesn't affect the client already accepted.
                    waitCloseThread.Abort();
                }
                catch (Exception ex)
                {
                    mLogger.Warn("Abort listener thread failed" + ex);
                }

                // Listening the client request.
                ListeningOneClient(client);
                // True means a client connected. ListeningOneClient reports failures inside its
                // read loop itself rather than throwing them here.
                return true;
            }
            catch (Exception ex)
            {
                //Indicate the ionnectionis failed.
                ShowError(string.Format(LogResource.GetString("Connection_Timeout"), new object[] { remoteHost }), ex);
                // Any exception reaching here, whether from a stopped listener, a null listener
                // field or elsewhere, is shown as a connection timeout for remoteHost.
                return false;
            }
        }

        /// <summary>
        /// Wait the connection.
        /// </summary>
        /// <returns>if the connection normally:true;else false.</returns>
        public bool WaitConnection(Argument argument, string args)
        {
            // Start a new thread to check whether the waiting is timeout.
            Thread waitCloseThread = new Thread(delegate() { WaitCloseListener(listener, connectWaitTime); }) { IsBackground = true };
            // Same watchdog and accept sequence as the single-argument overload. args is passed on
            // as agentOrManager, which decides how '#' lines are parsed.
            waitCloseThread.Start();
            try
            {
                // Block until establish a connection with client.
                TcpClient client = listener.AcceptTcpClient();

                // Stop waiting thread.
                try
                {
                    // Same abort step as the other overload; here the exception is passed to the
                    // logger as its own argument.
                    waitCloseThread.Abort();
                }
                catch (Exception ex)
                {
                    mLogger.Warn(ex,"Abort listener thread failed");
                }

                // Listening the client request.
                ListeningOneClient(client, args, argument);
                // argument is also read on the failure path for remoteHost, so it must be non-null
                // there too.
                return true;
            }
            catch (Exception ex)
            {
                //Indicate the ionnectionis failed.
                ShowError(string.Format(LogResource.GetString("Connection_Timeout"), argument.remoteHost), ex);
                return false;
            }
        }

        /// <summary>
        /// Close listener
        /// </summary>
        /// <param name="listener">The Tcp Listener instance</param>
        /// <param name="waitTime">The waiting time.</param>
        private void WaitCloseListener(TcpListener listener, int waitTime)
        {
            // Sleeps in 100 ms steps until the total reaches waitTime; with connectWaitTime at
            // 300000 that is 3000 sleeps. A waitTime of 0 or less skips the loop and stops the
            // listener at once.
            int i = 100;
            int n = 0;
            while (n < waitTime)
            {
                Thread.Sleep(i);
                n = n + i;
            }
            // Stop closes the listening socket. A thread blocked in AcceptTcpClient then gets a
            // SocketException.
            listener.Stop();
        }

        /// <summary>
        /// Listening the messsage from given client
        /// </summary>
        /// <param name="client">A new established indenpnet client.</param>
        public void ListeningOneClient(TcpClient client)
        {
            NetworkStream networkStream = null;
            StreamReader streamReader = null;
            // Read before the try, so an exception here goes to the caller and skips this method's
            // cleanup. The text holds the peer's address and port.
            string senderIP = client.Client.RemoteEndPoint.ToString();

            try
            {
                // Initialization variable
                DateTime messageTime = DateTime.Now;
                networkStream = client.GetStream();
                // A peer that stays silent for the message wait time ends the read with an error.
                networkStream.ReadTimeout = (int)messageWaitTime;
                // StreamReader decodes UTF-8 by default. Each ReadLine returns one message without
                // its line terminator.
                streamReader = new StreamReader(networkStream);
                string revMessage = string.Empty;

                // Listening the client
                while (true)
                {
                    // Try to read a messge
                    revMessage = streamReader.ReadLine();
                    // ReadLine returns null only at end of stream. Throwing sends it to the catch,
                    // so a peer that disconnects without the close message is reported as a failed
                    // listen rather than a normal end.
                    if (revMessage == null)
                    {
                        // The peer closed the connection without the close message.
                        throw new EndOfStreamException();
                    }
                    // Empty lines don't refresh messageTime, so they count toward the idle limit.
                    if (!string.IsNullOrEmpty(revMessage))
                    {
                        revMessage = revMessage.Trim();
                        messageTime = DateTime.Now;

                        // Replace the key before print
                        revMessage = revMessage.Replace(@"<=>", "\r\n").Replace(@"<->", "\n");

                        // The sender packs multi-line text into one line, using '<=>' for CRLF and
                        // '<->' for LF; for example 'a<=>b' prints as two lines. The close check
                        // compares the decoded, trimmed text exactly and case-sensitively.
                        if (revMessage.Trim() == "Close connection.")
                        {
                            // Receive the signal of close and stop the current listating
                            break;
                        }
                        // Call the method to print the message.
                        ShowMessage(senderIP, revMessage);
                    }
                    else
                    {
                        // Only a blank line can reach this check, because a silent peer hits
                        // ReadTimeout inside ReadLine instead. Example: last text at minute 0 and
                        // blank lines every minute; the blank line arriving after minute 10 ends
                        // the session with the timeout error.
                        if ((DateTime.Now - messageTime).TotalMilliseconds > messageWaitTime)
                        {
                            // Indicate the wating is timeout
                            ShowError(string.Format(LogResource.GetString("Wait_Message_Timeout"), senderIP));
                            break;
                        }
                    }

                    // Pauses 100 ms after every line, so a burst of n lines takes at least n × 100
                    // ms to drain.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Indicate the listening is failed
                ShowError(string.Format(LogResource.GetString("Listen_Message_Failed"), senderIP, ex));
            }
            finally
            {
                // Release the resource
                if (streamReader != null)
                {
                    // Closing the reader also closes the network stream it wraps. The later Close
                    // calls on that stream and on the client still release the client's own
                    // resources.
                    streamReader.Close();
                }
                if (networkStream != null)
                {
                    networkStream.Close();
                }
                if (client != null)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Listening the messsage from given client
        /// </summary>
        /// <param name="client">A new established indenpnet client.</param>
        public void ListeningOneClient(TcpClient client, string agentOrManager, Argument argument)
        {
            NetworkStream networkStream = null;
            StreamReader streamReader = null;
            // Read before the try, as in the other overload, so a failure here reaches
            // WaitConnection's catch instead of this method's.
            string senderIP = client.Client.RemoteEndPoint.ToString();

            try
            {
                // Initialization variable
                DateTime messageTime = DateTime.Now;
                networkStream = client.GetStream();
                // A peer that stays silent for the message wait time ends the read with an error.
                networkStream.ReadTimeout = (int)messageWaitTime;
                streamReader = new StreamReader(networkStream);
                string revMessage = string.Empty;
        
                // Listening the client
                while (true)
                {
                    // Try to read a messge
                    revMessage = streamReader.ReadLine();
                    // End of stream is treated as a failure here too, reported through the catch
                    // below.
                    if (revMessage == null)
                    {
                        // The peer closed the connection without the close message.
                        throw new EndOfStreamException();
                    }
                    if (!string.IsNullOrEmpty(revMessage))
                    {
                        revMessage = revMessage.Trim();
                        messageTime = DateTime.Now;

                        // Replace the key before print
                        revMessage = revMessage.Replace(@"<=>", "\r\n").Replace(@"<->", "\n");
                        // Lines with these prefixes are printed directly. They are never parsed as
                        // settings or compared with the close message.
                        if (revMessage.StartsWith("Warning: ") || revMessage.StartsWith("Error: ") || revMessage.StartsWith("!!!"))
                        {
                            ShowMessage(senderIP, revMessage);
                        }
                        else if (revMessage.StartsWith("#"))
                        {
                            // Tokens alternate as '#key value'; for example '#agentPort 8080'
                            // gives the tokens '#agentPort' and '8080'. Values can't contain
                            // spaces, so spaces arrive as '###<<<'. Two spaces in a row produce an
                            // empty token.
                            string[] argsTemp = revMessage.Split(new char[] { ' ' });
                            // Case-sensitive. If agentOrManager contains both words, Agent wins;
                            // if it contains neither, the '#' line is dropped without output.
                            if (agentOrManager.Contains("Agent"))
                            {
                                // All six agent keys must be present. A missing key leaves a null
                                // Hashtable entry, FillAgentConfigurations fails on ToString, and
                                // the session ends through the outer catch.
                                Hashtable agentTemp = ConvertAgentArgsToHashtable(argsTemp);
                                AgentConfigurations agentconfigurationsTemp = FillAgentConfigurations(agentTemp);
                                // A non-empty answerFilePath saves the settings to that file
                                // instead of writing them to the pipeline. A save failure is
                                // reported and the read loop continues.
                                if (!string.IsNullOrEmpty(argument.answerFilePath))
                                {
                                    try
                                    {
                                        CreateAnswerFileXml answerSaveFile = new CreateAnswerFileXml();
                                        answerSaveFile.SaveAnswerFileInfo(argument.answerFilePath, agentconfigurationsTemp);
                                        ShowInfo(LogResource.GetString("Create_AnswerFile_Successed"));
                                    }
                                    catch (Exception e)
                                    {
                                        ShowError(LogResource.GetString("Create_AnswerFile_Failed"), e);
                                    }
                                }
                                else
                                {
                                    ShowInfo(LogResource.GetString("Config_Info_List"));
                                    WriteObject(agentconfigurationsTemp);
                                }
                            }
                            else if (agentOrManager.Contains("Manager"))
                            {
                                // Every manager key must be present whatever the install flags
                                // say, since FillManagerConfigurations reads all of them into the
                                // flat fields.
                                Hashtable managerTemp = ConvertManagerArgsToHashtable(argsTemp);
                                ManagerConfigurations managerconfigurationsTemp = FillManagerConfigurations(managerTemp);
                                if (!string.IsNullOrEmpty(argument.answerFilePath))
                                {
                                    try
                                    {
                                        CreateAnswerFileXml answerSaveFile = new CreateAnswerFileXml();
                                        answerSaveFile.SaveManagerAnswerFileInfo(argument.answerFilePath, managerconfigurationsTemp);
                                        ShowInfo(LogResource.GetString("Create_AnswerFile_Successed"));
                                    }
                                    catch(Exception e)
                                    {
                                        ShowError(LogResource.GetString("Create_AnswerFile_Failed"), e);
                                    }
                                }
                                else
                                {
                                    ShowInfo(LogResource.GetString("Config_Info_List"));
                                    // Objects are written only for services whose flag is true.
                                    // ChangeKeyTrueFalse has already turned the empty marker into
                                    // 'false'; any other value that isn't true or false makes
                                    // bool.Parse throw into the outer catch.
                                    if (bool.Parse(managerconfigurationsTemp.InstallControlService))
                                    {
                                        WriteObject(managerconfigurationsTemp.mControlService);
                                    }
                                    if (bool.Parse(managerconfigurationsTemp.InstallMediaService))
                                    {
                                        WriteObject(managerconfigurationsTemp.mMediaService);
                                    }
                                    if (bool.Parse(managerconfigurationsTemp.InstallReportService))
                                    {
                                        WriteObject(managerconfigurationsTemp.mReportService);
                                    }
                                    // The install path object is written whichever services are
                                    // enabled.
                                    WriteObject(managerconfigurationsTemp.mManagerInstallPath);
                                }
                            }
                        }
                        else
                        {
                            // Checked only for lines without a special prefix or '#', so an exact
                            // 'Close connection.' still ends the session here.
                            if (revMessage.Trim() == "Close connection.")
                            {
                                // Receive the signal of close and stop the current listating
                                break;
                            }

                            // Call the method to prin the message.
                            ShowMessage(senderIP, revMessage);
                        }
                    }
                    else
                    {
                        // Same idle rule as the other overload: only a blank line after more than
                        // ten minutes without text ends the session.
                        if ((DateTime.Now - messageTime).TotalMilliseconds > messageWaitTime)
                        {
                            // Indicate the wating is timeout
                            ShowError(string.Format(LogResource.GetString("Wait_Message_Timeout"), senderIP));
                            break;
                        }
                    }
                    // Same 100 ms pause per line as the other overload.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Indicate the listening is failed
                ShowError(string.Format(LogResource.GetString("Listen_Message_Failed"), senderIP, ex));
            }
            finally
            {
                // Release the resource
                if (streamReader != null)
                {
                    // Same cleanup order as the other overload: reader first, which also closes
                    // the stream, then the client.
                    streamReader.Close();
                }
                if (networkStream != null)
                {
                    networkStream.Close();
                }
                if (client != null)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Builds a key-to-value table from the '#'-prefixed tokens, looking only for the six agent
        /// keys; any other token is ignored.
        /// </summary>
        private Hashtable ConvertAgentArgsToHashtable(string[] args)
        {
            Hashtable agentht = new Hashtable();
            ArrayList collection = new ArrayList(new string[] { "agentAddress", "agentPort", "managerAddress", "managerPort", "agentInstallPath", "Certificate" });

            ArrayList argsTemp = new ArrayList(args);
            foreach (string a in collection)
            {
                // ArrayList.Contains compares strings by value, so '#agentPort' must match
                // exactly, including case.
                if (argsTemp.Contains("#" + a))
                {
                    // The value is the token right after the first occurrence of the key. If the
                    // key is the last token, the index runs past the end and throws
                    // ArgumentOutOfRangeException. Because the key list has no duplicates, Add
                    // never sees a repeated key.
                    agentht.Add(a, argsTemp[argsTemp.IndexOf("#" + a) + 1]);
                }
            }
            return agentht;
        }

        /// <summary>
        /// Maps the six table entries to agent settings after decoding markers. tempht[key] is null
        /// for an absent key, so ToString throws.
        /// </summary>
        private AgentConfigurations FillAgentConfigurations(Hashtable tempht)
        {
            AgentConfigurations agentConfigurations = new AgentConfigurations();
            agentConfigurations.agentHost = ChangeKeyNullNot(tempht["agentAddress"].ToString());
            agentConfigurations.agentPort = ChangeKeyNullNot(tempht["agentPort"].ToString());
            agentConfigurations.managerHost = ChangeKeyNullNot(tempht["managerAddress"].ToString());
            agentConfigurations.managerPort = ChangeKeyNullNot(tempht["managerPort"].ToString());
            agentConfigurations.agentConfigurationInstallPath = ChangeKeyNullNot(tempht["agentInstallPath"].ToString());
            agentConfigurations.SSLCertification = ChangeKeyNullNot(tempht["Certificate"].ToString());

            return agentConfigurations;
        }

        /// <summary>
        /// Fills the per-service sub-objects only for services whose flag is 'true', then fills the
        /// flat fields from every key regardless of flags. Some table keys differ from the property
        /// names; for example ControlServicePort goes to WebSitePort in the control service object.
        /// </summary>
        private ManagerConfigurations FillManagerConfigurations(Hashtable tempht)
        {
            ManagerConfigurations mco = new ManagerConfigurations();
            mco.InstallControlService = ChangeKeyTrueFalse(tempht["InstallControlService"].ToString());
            mco.mManagerInstallPath.ManagerConfigurationInstallPath = ChangeKeyNullNot(tempht["managerInstallPath"].ToString());
            mco.OptionalType = ChangeKeyNullNot(tempht["OptionalType"].ToString());
            // bool.Parse accepts 'true' or 'false' in any case and throws for anything else.
            if (bool.Parse(mco.InstallControlService))
            {
                mco.mControlService.AppPoolName = ChangeKeyNullNot(tempht["AppPoolName"].ToString());
                mco.mControlService.AppPoolUserName = ChangeKeyNullNot(tempht["AppPoolUserName"].ToString());
                mco.mControlService.WebSiteName = ChangeKeyNullNot(tempht["WebSiteName"].ToString());
                mco.mControlService.ControlServiceHost = ChangeKeyNullNot(tempht["ControlServiceHost"].ToString());
                mco.mControlService.WebSitePort = ChangeKeyNullNot(tempht["ControlServicePort"].ToString());
                mco.mControlService.ControlServiceDatabaseServer = ChangeKeyNullNot(tempht["ControlServiceDatabaseServer"].ToString());
                mco.mControlService.ControlServiceDatabaseUsername = ChangeKeyNullNot(tempht["ConfigDatabaseUsername"].ToString());
                mco.mControlService.ControlServiceDatabaseName = ChangeKeyNullNot(tempht["ControlServiceDatabaseName"].ToString());
                mco.mControlService.ControlFailoverDatabaseServer = ChangeKeyNullNot(tempht["ControlFailOverDBName"].ToString());
            }
            mco.InstallMediaService = ChangeKeyTrueFalse(tempht["InstallMediaService"].ToString());
            if (bool.Parse(mco.InstallMediaService))
            {
                mco.mMediaService.MediaServiceHost = ChangeKeyNullNot(tempht["MediaServiceHost"].ToString());
                mco.mMediaService.MediaServicePort = ChangeKeyNullNot(tempht["MediaServicePort"].ToString());
                mco.mMediaService.MediaServiceDataPort = ChangeKeyNullNot(tempht["MediaServiceDataPort"].ToString());
                mco.mMediaService.MediaControlServiceHost = ChangeKeyNullNot(tempht["MediaControlServiceHost"].ToString());
                mco.mMediaService.MediaControlServicePort = ChangeKeyNullNot(tempht["MediaControlServicePort"].ToString());
            }
            mco.InstallReportService = ChangeKeyTrueFalse(tempht["InstallReportService"].ToString());
            if (bool.Parse(mco.InstallReportService))
            {
                mco.mReportService.ReportServiceHost = ChangeKeyNullNot(tempht["ReportServiceHost"].ToString());
                mco.mReportService.ReportServicePort = ChangeKeyNullNot(tempht["ReportServicePort"].ToString());
                mco.mReportService.ReportControlServiceHost = ChangeKeyNullNot(tempht["ReportControlServiceHost"].ToString());
                mco.mReportService.ReportControlServicePort = ChangeKeyNullNot(tempht["ReportControlServicePort"].ToString());
                mco.mReportService.ReportServiceDatabaseServer = ChangeKeyNullNot(tempht["ReportServiceDatabaseServer"].ToString());
                mco.mReportService.ReportServiceDatabaseName = ChangeKeyNullNot(tempht["ReportServiceDatabaseName"].ToString());
                mco.mReportService.ReportServiceDatabaseServerUsername = ChangeKeyNullNot(tempht["ReportDatabaseUsername"].ToString());
                mco.mReportService.ReportFailoverDatabaseServer = ChangeKeyNullNot(tempht["ReportFailOverDBName"].ToString());
                mco.mReportService.AuditorDatabaseServer = ChangeKeyNullNot(tempht["AuditorDatabaseServer"].ToString());
                mco.mReportService.AuditorDatabaseName = ChangeKeyNullNot(tempht["AuditorDatabaseName"].ToString());
                mco.mReportService.AuditorDatabaseServerUsername = ChangeKeyNullNot(tempht["AuditDbUser"].ToString());
                mco.mReportService.AuditorFailoverDatabaseServer = ChangeKeyNullNot(tempht["AuditorFailOverDBName"].ToString());
            }

            // The flat fields take the same values as the sub-objects but are read for every key.
            // A manager line missing any key therefore throws even when that service isn't being
            // installed.
            mco.ManagerConfigurationInstallPath = ChangeKeyNullNot(tempht["managerInstallPath"].ToString());
            mco.AppPoolName = ChangeKeyNullNot(tempht["AppPoolName"].ToString());
            mco.WebSiteName = ChangeKeyNullNot(tempht["WebSiteName"].ToString());
            mco.AppPoolUserName = ChangeKeyNullNot(tempht["AppPoolUserName"].ToString());
            mco.ControlServiceHost = ChangeKeyNullNot(tempht["ControlServiceHost"].ToString());
            mco.ControlServicePort = ChangeKeyNullNot(tempht["ControlServicePort"].ToString());
            mco.ControlServiceDatabaseServer = ChangeKeyNullNot(tempht["ControlServiceDatabaseServer"].ToString());
            mco.ControlServiceDatabaseUsername = ChangeKeyNullNot(tempht["ConfigDatabaseUsername"].ToString());
            mco.ControlServiceDatabaseName = ChangeKeyNullNot(tempht["ControlServiceDatabaseName"].ToString());
            mco.ControlFailoverDatabaseServer = ChangeKeyNullNot(tempht["ControlFailOverDBName"].ToString());
            mco.MediaServiceHost = ChangeKeyNullNot(tempht["MediaServiceHost"].ToString());
            mco.MediaServicePort = ChangeKeyNullNot(tempht["MediaServicePort"].ToString());
            mco.MediaServiceDataPort = ChangeKeyNullNot(tempht["MediaServiceDataPort"].ToString());
            mco.MediaControlServiceHost = ChangeKeyNullNot(tempht["MediaControlServiceHost"].ToString());
            mco.MediaControlServicePort = ChangeKeyNullNot(tempht["MediaControlServicePort"].ToString());
            mco.ReportServiceHost = ChangeKeyNullNot(tempht["ReportServiceHost"].ToString());
            mco.ReportServicePort = ChangeKeyNullNot(tempht["ReportServicePort"].ToString());
            mco.ReportControlServiceHost = ChangeKeyNullNot(tempht["ReportControlServiceHost"].ToString());
            mco.ReportControlServicePort = ChangeKeyNullNot(tempht["ReportControlServicePort"].ToString());
            mco.ReportServiceDatabaseServer = ChangeKeyNullNot(tempht["ReportServiceDatabaseServer"].ToString());
            mco.ReportServiceDatabaseServerUsername = ChangeKeyNullNot(tempht["ReportDatabaseUsername"].ToString());
            mco.ReportServiceDatabaseName = ChangeKeyNullNot(tempht["ReportServiceDatabaseName"].ToString());
            mco.ReportFailoverDatabaseServer = ChangeKeyNullNot(tempht["ReportFailOverDBName"].ToString());
            mco.AuditorDatabaseServer = ChangeKeyNullNot(tempht["AuditorDatabaseServer"].ToString());
            mco.AuditorDatabaseServerUsername = ChangeKeyNullNot(tempht["AuditDbUser"].ToString());
            mco.AuditorDatabaseName = ChangeKeyNullNot(tempht["AuditorDatabaseName"].ToString());
            mco.AuditorFailoverDatabaseServer = ChangeKeyNullNot(tempht["AuditorFailOverDBName"].ToString());
            return mco;
        }

        /// <summary>
        /// '!!!%%%' is the sender's marker for an empty value. For install flags it becomes 'false'
        /// so that bool.Parse still succeeds; any other value passes through unchanged.
        /// </summary>
        private string ChangeKeyTrueFalse(string value)
        {
            if (value == "!!!%%%")
            {
                return "false";
            }
            else
            {
                return value;
            }
        }


        /// <summary>
        /// Decodes a value token: the empty marker becomes an empty string, and each
        /// '###&lt;&lt;&lt;' becomes a space, so 'My###&lt;&lt;&lt;Site' gives 'My Site'.
        /// </summary>
        private string ChangeKeyNullNot(string value)
        {
            if (value == "!!!%%%")
            {
                return string.Empty;
            }
            if (value.Contains( "###<<<"))
            {
                value = value.Replace(@"###<<<", " ");
            }
            return value;
        }



        /// <summary>
        /// Same lookup as the agent version, over the manager keys. List order doesn't matter
        /// because each key is found by its own IndexOf.
        /// </summary>
        private Hashtable ConvertManagerArgsToHashtable(string[] args)
        {
            Hashtable managerht = new Hashtable();
            ArrayList collection = new ArrayList(new string[] { 
                                                                "InstallControlService",
                                                                "OptionalType",
                                                                "managerInstallPath", 

                                                                "AppPoolName",
                                                                "AppPoolUserName",
                                                                "WebSiteName",
                                                                "ControlServiceHost",
                                                                "ControlServicePort",
                                                                "ControlServiceDatabaseServer",

                                                                "ConfigDatabaseUsername",
                                                                "ControlServiceDatabaseName",
                                                                "ControlFailOverDBName",

                                                                "InstallMediaService",
                                                                "MediaServiceHost",
                                                                "MediaServicePort",
                                                                "MediaServiceDataPort",
                                                                "MediaControlServiceHost",
                                                                "MediaControlServicePort",

                                                                "InstallReportService",
                                                                "ReportServiceHost",
                                                                "ReportServicePort",
                                                                "ReportControlServiceHost",
                                                                "ReportControlServicePort",
                                                                "ReportServiceDatabaseServer",
                                                                "ReportDatabaseUsername",
                                                                "ReportServiceDatabaseName",
                                                                "ReportFailOverDBName",
                                                                "AuditorDatabaseServer",
                                                                "AuditDbUser",
                                                                "AuditorDatabaseName",
                                                                "AuditorFailOverDBName",
                                                               });
            ArrayList argsTemp = new ArrayList(args);
            foreach (string a in collection)
            {
                if (argsTemp.Contains("#" + a))
                {
                    managerht.Add(a, argsTemp[argsTemp.IndexOf("#" + a) + 1]);
                }
            }
            return managerht;
        }

        /// <summary>
        /// Get an availble port between 1 and 65535
        /// </summary>
        /// <returns>The available port.</returns>
        public int GetPort()
        {
            // Generate a random number between 1 and 65535
            Random ran = new Random();
            // Random.Next's upper bound is exclusive, so the start is 1 to 65534. A new Random per
            // call is seeded from the clock, so calls made close together can start at the same
            // port.
            int port = ran.Next(1, 65535);

            // The count of checked ports.
            int i = 0;

            // Scans upward from the random start and wraps from 65535 to 1. Example: start 65534
            // is busy, 65535 is busy, then port is set to 0 and the increment makes it 1.
            while (!CheckPort(port))
            {
                // If the port is the max available one, start from port 1.
                if (port == 65535)
                {
                    port = 0;
                }
                port++;
                // i counts failed checks. The start port is checked again after a full wrap, so
                // the throw comes after 65536 failures, one more than the number of ports.
                i++;

                // All ports have been used.
                if (i > 65535)
                {
                    throw new Exception();
                }
            }

            // The port is free only at the moment of the check; another process can take it before
            // the listener starts, and CreateMessageListener's retries cover that case.
            return port;
        }

        /// <summary>
        /// Check wether given port is available.
        /// </summary>
        /// <param name="port">Port that check.</param>
        /// <returns></returns>
        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks")]
        private bool CheckPort(int port)
        {
            // Any failure while querying the tables counts as 'in use', so GetPort moves on to the
            // next port.
            try
            {               
                // Check whether the port is established.
                IPGlobalProperties activeConnectionsProperties = IPGlobalProperties.GetIPGlobalProperties();
                // Only connections in the Established state block a port; other states, such as
                // TimeWait, don't.
                TcpConnectionInformation[] activeConnections = activeConnectionsProperties.GetActiveTcpConnections();
                foreach (TcpConnectionInformation tcpConnections in activeConnections)
                {
                    // Indicate it's failed.
                    if (tcpConnections.State == TcpState.Established && tcpConnections.LocalEndPoint.Port == port)
                    {
                        return false;
                    }
                }

                // Check whether the port is occupied.
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                // Listeners on any local address block the port, not only those on the host that
                // SeizePort will bind.
                IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
                foreach (IPEndPoint endPoint in ipEndPoints)
                {
                    // Indicate it's failed.
                    if (endPoint.Port == port)
                    {
                        return false;
                    }
                }

                // Indicate it's successed.
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
