/*
 * Wraps a TCP connection to a sync server and exchanges framed binary messages over it. Connect
 * opens the socket, and ConnectSocketAndSetItToBinary adds a three-byte echo handshake. After
 * that, Send builds a frame with WriteMessageWithBinaryHeader and pushes it through Write in
 * chunks, while Receive reads through Read until a full frame arrives and decodes it with
 * ParseBinaryHeader. Write and Read record progress and timing in shared fields that
 * HasWriteTimedout and HasReadTimedout inspect while a transfer is blocked. Any I/O exception
 * closes the connection through Disconnect(true), which raises the Disconnected event.
 */
using System.Net.Sockets;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
    internal class ExtendedSocket
    {
        private TcpClient? _client;
        private NetworkStream? _stream;

        /// <summary>
        /// The in-progress flag, timeout and tick count of the last completed chunk are set by Read
        /// and cleared in its finally block; HasReadTimedout reads them. The write fields below
        /// mirror this for Write.
        /// </summary>
        private bool _readInProgress;
        private int? _readTimeoutSeconds;
        private int _lastReadTickCount;

        private bool _writeInProgress;
        private int? _writeTimeoutSeconds;
        private int _lastWriteTickCount;

        private SyncDataLog? _syncDataLog;

        public string Server { get; set; }
        public int Port { get; set; }
        public bool SendReadWriteProgress { get; set; }
        /// <summary>
        /// Counts bytes in both directions; this class only ever adds to it.
        /// </summary>
        public int DataTransmitted { get; set; }

        public event EventHandler Disconnected;

        /// <summary>
        /// Resolved from DependencyService on first use and then cached. It is only touched when
        /// SendReadWriteProgress is true.
        /// </summary>
        private SyncDataLog? SyncDataLog
        {
            get
            {
                _syncDataLog ??= DependencyService.Get<SyncDataLog>();
                return _syncDataLog;
            }
        }

        public ExtendedSocket(string server, int port)
        {
            Server = server;
            Port = port;
        }

        /// <summary>
        /// Exceptions thrown by handlers are logged rather than propagated, so Disconnect can be
        /// called from the catch blocks of Read and Write without throwing again.
        /// </summary>
        protected void OnDisconnected()
        {
            try
            {
                Disconnected?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }

        /// <summary>
        /// Closes any earlier connection without raising Disconnected before opening a new one. The
        /// TcpClient constructor connects synchronously, so a refused or unreachable host surfaces
        /// here as a logged false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                Disconnect(false);
                _client = new TcpClient(Server, Port);
                _stream = _client.GetStream();
                return true;
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// The stream is closed before the client, and both are nulled. Afterwards Read returns
        /// null and Write returns false instead of touching a closed stream.
        /// </summary>
        public void Disconnect(bool triggerEvent)
        {
            if (_stream != null)
            {
                _stream.Close();
                _stream = null;
            }

            if (_client != null)
            {
                _client.Close();
                _client = null;
            }

            if (triggerEvent)
                OnDisconnected();
        }

        private bool Write(byte[] data)
        {
            return Write(data, 60);
        }

        /// <summary>
        /// Sends the buffer in chunks of at most 1000 bytes and refreshes the write tick after each
        /// one, so the timeout counts from the last progress, not from the start. For 2500 bytes
        /// the chunks are 1000, 1000 and 500. An empty buffer makes a single zero-length write and
        /// returns true. The parameterless overload uses a 60-second timeout.
        /// </summary>
        private bool Write(byte[] data, int? writeTimeoutSeconds)
        {
            try
            {
                _writeInProgress = true;
                _writeTimeoutSeconds = writeTimeoutSeconds;
                _lastWriteTickCount = Environment.TickCount;

                if (_stream == null || _stream.CanWrite == false)
                    return false;

                int written = 0;
                int offset = 0;
                const int maxWrite = 1000;

                do
                {
                    written = Math.Min(maxWrite, data.Length - offset);
                    _stream.Write(data, offset, written);
                    _lastWriteTickCount = Environment.TickCount;
                    offset += written;
                    DataTransmitted += written;

                    if (SendReadWriteProgress)
                        SyncDataLog.Update(SyncProgressEventArgs.ActionType.None, SyncProgressEventArgs.StatusType.Uploading, written, data.Length, Util.EnglishResources.ContactingServer);

                }
                while (offset < data.Length);

                return true;
            }
            catch (Exception ex)
            {
                Disconnect(true);
                Util.LogError(ex);
                return false;
            }
            finally
            {
                _writeInProgress = false;
                _writeTimeoutSeconds = null;
            }
        }

        /// <summary>
        /// Returns true only while a Write is running with a timeout set and no chunk has finished
        /// within that many seconds. For example, 60 seconds allows 60000 ms. The 50 ms pause and
        /// second flag check keep a write that finishes just then from counting. Any exception is
        /// reported as a timeout.
        /// </summary>
        public bool HasWriteTimedout()
        {
            try
            {
                if (!_writeTimeoutSeconds.HasValue)
                    return false;

                if (!_writeInProgress)
                    return false;

                Thread.Sleep(50);

                if (!_writeInProgress)
                    return false;

                return Math.Abs(Environment.TickCount - _lastWriteTickCount) > _writeTimeoutSeconds * 1000;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Same rule as HasWriteTimedout, applied to the read fields. A Read started with a null
        /// timeout never reports as timed out.
        /// </summary>
        public bool HasReadTimedout()
        {
            try
            {
                if (!_readTimeoutSeconds.HasValue)
                    return false;

                if (!_readInProgress)
                    return false;

                Thread.Sleep(50);

                if (!_readInProgress)
                    return false;

                return Math.Abs(Environment.TickCount - _lastReadTickCount) > _readTimeoutSeconds * 1000;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Buffers 1000-byte reads until PreviewSize says the whole frame has arrived, then returns
        /// everything buffered. A payload of 10 bytes means a frame of 17, so reading continues
        /// until at least 17 bytes are held. Returns null when there is no usable stream, when a
        /// failure occurs, or when bad framing makes it disconnect.
        /// </summary>
        private byte[] Read(int? readTimeoutSeconds)
        {
            try
            {
                _readInProgress = true;
                _readTimeoutSeconds = readTimeoutSeconds;
                _lastReadTickCount = Environment.TickCount;

                if (_stream == null || _stream.CanRead == false)
                    return null;

                MemoryStream memoryStream = new MemoryStream();
                byte[] data = new byte[1000];
                int bytesRead = 0;

                do
                {
                    bytesRead = _stream.Read(data, 0, 1000);
                    _lastReadTickCount = Environment.TickCount;
                    DataTransmitted += bytesRead;

                    if (bytesRead > 0)
                        memoryStream.Write(data, 0, bytesRead);

                    int? size = PreviewSize(memoryStream.GetBuffer());

                    if (!size.HasValue) //preview size failed most likely because header is missing
                    {
                        // Fewer than 7 bytes with no valid header is how unframed replies such as
                        // the handshake echo come back. These are returned raw once a short read
                        // leaves nothing more available.
                        if (memoryStream.Length < 7) //not enough data for a header yet
                        {
                            if (bytesRead < 1000 && _stream.DataAvailable == false) //still no size header, just return data
                                return memoryStream.ToArray();

                            //if we couldn't parse message when we didn't have enough data, lets continue to read some more
                            continue;
                        }
                        else //definitely bad data
                        {
                            Disconnect(true);
                            return null;
                        }
                    }

                    if (SendReadWriteProgress)
                        SyncDataLog.Update(SyncProgressEventArgs.ActionType.None, SyncProgressEventArgs.StatusType.Downloading, Convert.ToInt32(memoryStream.Length), size.Value, Util.EnglishResources.ReceivingDataFromServer);

                    // The progress update above reports buffered bytes against the full frame
                    // length, header and trailer included.
                    if (memoryStream.Length >= size)
                        return memoryStream.ToArray();
                }
                while (bytesRead > 0); //should never get here, but just in case

                return memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                Disconnect(true);
                Util.LogError(ex);
                return null;
            }
            finally
            {
                _readInProgress = false;
                _readTimeoutSeconds = null;
            }
        }

        /// <summary>
        /// Returns the full frame length, that is the declared payload size plus the 7 framing
        /// bytes, or null if the header is absent. BitConverter uses the platform byte order, the
        /// same one WriteMessageWithBinaryHeader writes with. The upper bound stops size + 7 from
        /// overflowing.
        /// </summary>
        private int? PreviewSize(byte[] data)
        {
            try
            {
                if (data == null)
                    return null;

                if (data.Length < 7) //7 bytes min header: 64, size 4 bytes, 64
                    return null;

                if (data[0] != 64) //missing header
                    return null;

                int size = BitConverter.ToInt32(data, 2); //data[1] is message type, we just skip due to not needed

                if (size < 0 || size > int.MaxValue - 7)
                    return null;

                return size + 7;
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Connects, sends the three bytes without a frame, and succeeds only if exactly those
        /// three bytes come back. If the write fails it disconnects, so the following Read finds no
        /// stream, returns null, and this method returns false.
        /// </summary>
        public bool ConnectSocketAndSetItToBinary(int? readTimeoutSeconds)
        {
            if (!Connect())
                return false;

            byte[] data = new byte[3] { 1, 2, 3 }; //this is jibberish, when server see this, then it will switch to binary format
            Write(data);

            byte[]? result = Read(readTimeoutSeconds);

            if (result == null)
                return false;

            if (result.Length == 3 && result[0] == 1 && result[1] == 2 && result[2] == 3)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Decodes one frame. A null buffer becomes NoData. A frame shorter than 7 bytes, a missing
        /// leading 64, a declared size larger than the buffer, or a trailing byte that is not 64
        /// all become Corrupt. For size 10 the trailer is checked at index 16, and the payload is
        /// copied from index 6, right after the marker, type byte and four size bytes.
        /// </summary>
        private BinaryMessage ParseBinaryHeader(byte[] data)
        {
            try
            {
                BinaryMessage result = new BinaryMessage();

                if (data == null)
                {
                    result.MessageType = BinaryMessage.MessageTypes.NoData;
                    return result;
                }

                if (data.Length < 7)
                {
                    result.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return result;
                }

                if (data[0] != 64)
                {
                    result.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return result;
                }

                // The byte is cast straight to the enum, so the wire value is the enum member's
                // position.
                result.MessageType = (BinaryMessage.MessageTypes)data[1];

                int size = BitConverter.ToInt32(data, 2);

                if (size < 0 || size > data.Length - 7 || data[size + 7 - 1] != 64)
                {
                    result.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return result;
                }

                byte[] plainData = new byte[size];
                Array.Copy(data, 6, plainData, 0, size);
                result.Data = plainData;

                return result;
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return new BinaryMessage() { MessageType = BinaryMessage.MessageTypes.Corrupt };
            }
        }

        /// <summary>
        /// Produces 64, the type byte, the four size bytes, the payload and a closing 64, so the
        /// frame is always 7 bytes longer than the payload. A null payload gives size 0 and a
        /// 7-byte frame.
        /// </summary>
        public byte[] WriteMessageWithBinaryHeader(BinaryMessage.MessageTypes messageType, byte[] data)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                int dataSize = 0;

                if (data != null)
                    dataSize = data.Length;

                byte[] dataSizeBytes = BitConverter.GetBytes(dataSize);

                memoryStream.WriteByte(64);
                memoryStream.WriteByte((byte)messageType);
                memoryStream.Write(dataSizeBytes, 0, dataSizeBytes.Length);

                if (data != null)
                    memoryStream.Write(data, 0, data.Length);

                memoryStream.WriteByte(64);

                byte[] result = memoryStream.ToArray();
                memoryStream.Close();
                return result;
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return null;
            }
        }

        public byte[] WriteMessageWithBinaryHeader(BinaryMessage.MessageTypes messageType)
        {
            return WriteMessageWithBinaryHeader(messageType, []);
        }

        /// <summary>
        /// The size written is the UTF-8 byte count, which can exceed the string's character count.
        /// </summary>
        public byte[] WriteMessageWithBinaryHeader(BinaryMessage.MessageTypes messageType, string data)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            return WriteMessageWithBinaryHeader(messageType, bytes);
        }

        /// <summary>
        /// Each Send overload frames the payload and writes it with Write's 60-second default
        /// timeout, returning false if the write fails.
        /// </summary>
        public bool Send(BinaryMessage.MessageTypes messageType)
        {
            return Write(WriteMessageWithBinaryHeader(messageType, []));
        }

        public bool Send(BinaryMessage.MessageTypes messageType, byte[] data)
        {
            return Write(WriteMessageWithBinaryHeader(messageType, data));
        }

        public bool Send(BinaryMessage.MessageTypes messageType, string data)
        {
            return Write(WriteMessageWithBinaryHeader(messageType, System.Text.Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>
        /// A failed Read returns null, which arrives here as a NoData message rather than an
        /// exception.
        /// </summary>
        public BinaryMessage Receive(int? readTimeoutSeconds)
        {
            byte[] data = Read(readTimeoutSeconds);
            return ParseBinaryHeader(data);
        }

        public class BinaryMessage
        {
            public MessageTypes MessageType { get; set; }
            public byte[]? Data { get; set; }

            /// <summary>
            /// Decodes the payload as UTF-8, or returns null when there is no payload.
            /// </summary>
            public string? DataString
            {
                get
                {
                    if (Data == null)
                    {
                        return null;
                    }
                    else
                    {
                        return System.Text.Encoding.UTF8.GetString(Data, 0, Data.Length);
                    }
                }
            }

            /// <summary>
            /// Values follow declaration order starting at NoData = 0 and travel as a single byte.
            /// Reordering or inserting members changes what is sent and how received frames are
            /// read.
            /// </summary>
            public enum MessageTypes
            {
                NoData, //internal use only
                Corrupt, //internal use only
                NotLoggedOn,
                Logon,
                VerifyLogon,
                Synchronize, //not supported with new system
                AssignShipment,
                AssignShipmentToAnotherResource,
                AssignShipmentSearchAndAssignIfOneResult,
                UnassignShipment,
                GetDesign,
                GetUpdateTargetVersion,
                OnlineScanFindAndUpdate,
                OnlineScanUpdateSpecificDelivery,
                OnlineScanUpdateSpecificPackage,
                Error,
                ServerNotificationPush, //internal use only
                GetOptionalUpdateTargetVersion, //like getupdatetargetversion, but update is optional
                SynchronizeMissingResponse, //indicate web request is missing a response - means someone forgot to add "return opStack.PopResponse().ToString();" in the request
                Disconnect, //ask server to disconnect
                ShipmentDeliveryAtTerminal,
                RegisterDeliveryAttachment,
                UpdateShipmentAddress,
            }
        }
    }
}
