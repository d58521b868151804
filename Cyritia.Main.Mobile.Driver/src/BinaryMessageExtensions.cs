/*
 * Frames messages as a 64 marker byte, a type byte, a 4-byte payload length, the payload and a
 * closing 64 marker, and parses such frames back. ParseBinaryHeader never throws: malformed input
 * comes back as a Corrupt message and null input as NoData. The write overloads all funnel into
 * the byte-array version, which returns null if anything fails.
 */
using System;
using System.IO;
using System.Text;

namespace Cyritia.Main.Mobile.Driver
{
    public class BinaryMessageExtensions
    {
        public BinaryMessage ParseBinaryHeader(byte[] data)
        {
            try
            {
                BinaryMessage binaryMessage = new BinaryMessage();
                if (data == null)
                {
                    binaryMessage.MessageType = BinaryMessage.MessageTypes.NoData;
                    return binaryMessage;
                }
                // An empty payload still needs 7 bytes: 1 marker, 1 type, 4 length, 1 marker.
                if (data.Length < 7)
                {
                    binaryMessage.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return binaryMessage;
                }
                if (data[0] != (byte) 64)
                {
                    binaryMessage.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return binaryMessage;
                }
                // The byte is cast as-is, so an undefined type code is kept rather than rejected.
                binaryMessage.MessageType = (BinaryMessage.MessageTypes) data[1];
                // The length uses the machine's byte order, matching BitConverter.GetBytes in the
                // writer.
                int int32 = BitConverter.ToInt32(data, 2);
                // Example: a length of 3 needs at least 10 bytes, with the closing marker at index
                // 9. Bytes after that marker are ignored. A negative or huge length ends in an
                // index or allocation exception, which the catch turns into Corrupt.
                if (data.Length < 7 + int32 || data[6 + int32] != (byte) 64)
                {
                    binaryMessage.MessageType = BinaryMessage.MessageTypes.Corrupt;
                    return binaryMessage;
                }
                byte[] destinationArray = new byte[int32];
                Array.Copy((Array) data, 6, (Array) destinationArray, 0, int32);
                binaryMessage.Data = destinationArray;
                return binaryMessage;
            }
            catch
            {
                return new BinaryMessage()
                {
                    MessageType = BinaryMessage.MessageTypes.Corrupt
                };
            }
        }

        public byte[] WriteMessageWithBinaryHeader(BinaryMessage.MessageTypes messageType, byte[] data)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                int num = 0;
                // A null payload writes length 0, the same frame as an empty array.
                if (data != null)
                    num = data.Length;
                byte[] bytes = BitConverter.GetBytes(num);
                memoryStream.WriteByte((byte) 64);
                memoryStream.WriteByte((byte) messageType);
                memoryStream.Write(bytes, 0, bytes.Length);
                if (data != null)
                    memoryStream.Write(data, 0, data.Length);
                memoryStream.WriteByte((byte) 64);
                byte[] array = memoryStream.ToArray();
                memoryStream.Close();
                return array;
            }
            catch
            {
                return (byte[]) null;
            }
        }

        public byte[] WriteMessageWithBinaryHeader(BinaryMessage.MessageTypes messageType)
        {
            return this.WriteMessageWithBinaryHeader(messageType, new byte[0]);
        }

        public byte[] WriteMessageWithBinaryHeader(
          BinaryMessage.MessageTypes messageType,
          string data)
        {
            // A null string throws here, outside the called method's try block, so the caller gets
            // an exception rather than null.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return this.WriteMessageWithBinaryHeader(messageType, bytes);
        }
    }
}
