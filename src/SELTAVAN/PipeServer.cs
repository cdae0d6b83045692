/*
 * Serves request/reply messages on one instance of a local named pipe in message mode. StartAsync
 * runs ActionThis on the thread pool, which creates a pipe instance and waits for a client. It
 * then repeatedly receives a request, lets its HandleAsync build the reply and sends that reply
 * back. Failures while handling become a server-error reply, and a broken pipe is closed and
 * recreated by the outer loop until StopAsync cancels ctsPipeServer. ReceiveAsync, SendAsync,
 * Disconnect and the timeout callbacks all share the streamPipeServer field, which
 * CreatePipeServer replaces on each pass.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using LORDETRO;

namespace SELTAVAN
{
    class PipeServer
    {
        private const string EVENT_SOURCE = nameof(PipeServer);
        /// <summary>
        /// All PipeServer objects open instances under this one name; the MaxClients setting given
        /// to the pipe constructor caps how many exist at once.
        /// </summary>
        private const string SELTAVAN_PIPE_NAME = "BRARETEC_SERVICE_AUTOTUNE";
        public int ID { get; private set; }
        private NamedPipeServerStream streamPipeServer;
        private Task taskPipeServer;
        /// <summary>
        /// One token for the server's lifetime, cancelled only by StopAsync; each loop in
        /// ActionThis and the connection wait observe it.
        /// </summary>
        private CancellationTokenSource ctsPipeServer = new CancellationTokenSource();

        public PipeServer(int id)
        {
            this.ID = id;            
        }

        /// <summary>
        /// Returns a completed task immediately; the work runs in taskPipeServer, so the result
        /// says nothing about whether a pipe was created.
        /// </summary>
        public Task StartAsync()
        {
            taskPipeServer = Task.Run(ActionThis, ctsPipeServer.Token);
            LogManager.LogInformationAsync(EVENT_SOURCE, "Pipe Server started.", false);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Blocks the calling thread up to 30 seconds on taskPipeServer and only logs the outcome;
        /// the returned task is already complete.
        /// </summary>
        public Task StopAsync()
        {
            ctsPipeServer.Cancel();
            if (taskPipeServer.Wait(TimeSpan.FromSeconds(30)))
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Stopped.", this.ID), false);
            }
            else
            {
                LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0} failed to stop within 30 sec.", this.ID));
            }            
            return Task.FromResult(0);
        }

        private async Task ActionThis()
        {
            MessageBRARETEC_Receive msgQ = null;
            MessageBRARETEC_Send msgA = null;

            // loop until cancelled. This loop recovers 'brokenPipe'
            while (!ctsPipeServer.IsCancellationRequested)
            {
                try
                {
                    CreatePipeServer();
                    while (!ctsPipeServer.IsCancellationRequested)
                    {
                        Console.WriteLine();
                        LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Waiting for client connection...", this.ID), false);
                        await streamPipeServer.WaitForConnectionAsync(ctsPipeServer.Token);
                        LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Client connected.", this.ID), false);

                        while (streamPipeServer.IsConnected && !ctsPipeServer.IsCancellationRequested)
                        {
                            try
                            {
                                msgQ = await ReceiveAsync();
                                // ReceiveAsync returns null after a disconnect; breaking out
                                // returns to WaitForConnectionAsync on the same pipe instance.
                                if (msgQ == null) { break; }  // client was disconnected
                                msgA = await msgQ.HandleAsync();
                            }
                            catch (OperationCanceledException) { throw; }
                            catch (Exception exc)
                            {
                                LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0}: {1}", this.ID, exc.Message));
                                // A failure other than cancellation is answered instead of
                                // dropped; the error reply carries msgQ's MessageID when msgQ is
                                // non-null, else 0.
                                msgA = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A);
                                (msgA as MessageBRARETEC_Send_ServerError_A).InitializeThis((msgQ != null)? msgQ.MessageID: (UInt16)0, "Server error while processing request");
                            }
                            await SendAsync(msgA);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation of ctsPipeServer ends the outer loop at its next check. An
                    // OperationCanceledException from a read or write timeout also lands here, and
                    // because ctsPipeServer is then still live, the loop builds a new pipe.
                    LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Action thread cancelled.", this.ID), false);
                    continue;
                }
                catch (Exception exc)
                {
                    LogManager.LogErrorAsync(EVENT_SOURCE,
                        string.Format("#{0}: PipeServer exception.\n{1}",
                                        this.ID,
                                        ExceptionManager.CustomizeException(exc).ErrorMessage("")));
                    continue;
                }
                finally
                {
                    // Closing on every exit from the try means each pass of the outer loop starts
                    // with a fresh instance from CreatePipeServer.
                    if (streamPipeServer != null) { streamPipeServer.Close(); }
                    if (msgQ != null) { msgQ.Reset(); }
                    if (msgA != null) { msgA.Reset(); }
                }
            }
        }

        private void CreatePipeServer()
        {
            // Everyone gets read/write while the network SID is denied full control, so local
            // processes of any account can connect and remote clients cannot.
            PipeAccessRule pipeAccessRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
            PipeAccessRule pipeNetworkDenyRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny);
            PipeSecurity pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(pipeNetworkDenyRule);
            pipeSecurity.AddAccessRule(pipeAccessRule);

            // Message mode lets ReceiveAsync find request boundaries with IsMessageComplete;
            // Asynchronous enables overlapped I/O for the async calls; buffer sizes of 0 keep
            // system defaults, logged as Default.
            streamPipeServer = new NamedPipeServerStream(SELTAVAN_PIPE_NAME,
                                                        PipeDirection.InOut,
                                                        Properties.Settings.Default.MaxClients,
                                                        PipeTransmissionMode.Message,
                                                        PipeOptions.Asynchronous,
                                                        0, 0,
                                                        pipeSecurity);
            Console.WriteLine();
            LogManager.LogInformationAsync(EVENT_SOURCE,
                string.Format("Created named pipe \"{0}\"\n\t\t\tTransmissionMode:\t{1}\n\t\t\tInBufferSize:\t\t{2}\n\t\t\tOutBufferSize:\t\t{3}",
                            SELTAVAN_PIPE_NAME,streamPipeServer.TransmissionMode,
                            (streamPipeServer.InBufferSize > 0)? streamPipeServer.InBufferSize.ToString(): "Default",
                            (streamPipeServer.OutBufferSize > 0) ? streamPipeServer.OutBufferSize.ToString() : "Default"), false);
        }

        /// <summary>
        /// Reads one whole request and builds it with the receive-side Factory, or returns null
        /// when the client disconnects or an IO error drops it.
        /// </summary>
        private async Task<MessageBRARETEC_Receive> ReceiveAsync()
        {
            MessageBRARETEC_Receive msgQ = null;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writerBIN = new BinaryWriter(stream, Encoding.Unicode, true))
            {
                // read greedily. Surprisingly, buffer size doesn't affect the operation
                byte[] bufferRead = new byte[8 * 1024];

                // The timer starts on entry and spans the wait for the entire next request, not
                // each read, so a client idle for 30 seconds is disconnected by the callback.
                using (CancellationTokenSource ctsRead = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    ctsRead.Token.Register(() =>
                    {
                        LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0}: Client inactivity timeout 30 sec expired.", this.ID));
                        if (streamPipeServer.IsConnected) { Disconnect(); }
                    });
                    // A request longer than the 8 KB buffer takes several reads, each appended to
                    // stream until IsMessageComplete is true.
                    do
                    {
                        int bytesRead = 0;
                        try
                        {
                            bytesRead = await streamPipeServer.ReadAsync(bufferRead, 0, bufferRead.Length, ctsRead.Token);
                        }
                        catch (IOException exc)
                        {
                            // If the pipe is already disconnected the exception is swallowed and
                            // bytesRead stays 0, so the branch below treats it as a normal
                            // disconnect.
                            if (streamPipeServer.IsConnected)
                            {
                                LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0}: IO error: {1}", this.ID, exc.Message));
                                Disconnect();
                                return null;
                            }
                        }
                        
                        if (bytesRead < 1)
                        {
                            LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Client disconnected.", this.ID), false);
                            streamPipeServer.Disconnect();
                            return null; 
                        }
                        writerBIN.Write(bufferRead, 0, bytesRead);
                    } while (!streamPipeServer.IsMessageComplete);
                }

                using (BinaryReader reader = new BinaryReader(stream))
                {
                    msgQ = MessageBRARETEC_Receive_AutoTuneService.Factory(reader);
                    LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: RCVD {1}", this.ID, msgQ.ToString()), false);
                }
            }
            return msgQ;
        }

        /// <summary>
        /// Serializes msgA into memory, then writes and flushes it under a 10-second timeout whose
        /// callback disconnects the client.
        /// </summary>
        private async Task SendAsync(MessageBRARETEC_Send msgA)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writerBIN = new BinaryWriter(stream))
            {
                msgA.Serialize(writerBIN, 0);

                using (CancellationTokenSource ctsWrite = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    ctsWrite.Token.Register(() =>
                    {
                        LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0}: Write timeout 10 sec expired. Failed to send {1}.", this.ID, msgA.MessageTypeID));
                        if (streamPipeServer.IsConnected) { Disconnect(); }
                    });
                    // GetBuffer returns the whole internal buffer, which can be longer than the
                    // data, so HEADER_LEN + SerializedPayloadLength decides how much is sent, for
                    // example HEADER_LEN + 4 for the IsInitialized reply. A
                    // SerializedPayloadLength that differs from what SerializePayload wrote cuts
                    // the message short or sends bytes beyond it.
                    try
                    {
                        // braretec_header + payloadLength
                        await streamPipeServer.WriteAsync(stream.GetBuffer(), 0, MessageBRARETEC.HEADER_LEN + msgA.SerializedPayloadLength, ctsWrite.Token);                        
                        await streamPipeServer.FlushAsync(ctsWrite.Token);
                        LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: SENT {1}", this.ID, msgA.ToString()), false);
                    }
                    catch (IOException exc)
                    {
                        if (streamPipeServer.IsConnected)
                        {
                            LogManager.LogErrorAsync(EVENT_SOURCE, string.Format("#{0}: IO error: {1}", this.ID, exc.Message));
                            Disconnect();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks IsConnected first, so the timeout callbacks and catch blocks can call it again
        /// after the client is gone.
        /// </summary>
        private void Disconnect()
        {
            if (streamPipeServer.IsConnected)
            {
                streamPipeServer.Disconnect();
                LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("#{0}: Disconnected.", this.ID), false);
            }
        }
    }
}
