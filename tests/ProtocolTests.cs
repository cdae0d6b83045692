/*
 * Tests the message layer below the jobs: Factory's checks on the 8-byte header and the announced
 * payload length, and where it leaves the reader. It also covers the buffer limit in Serialize, a
 * negative list count, and the text ExceptionManager builds from nested errors. Bytes are
 * little-endian: UInt16 type, UInt16 message ID, Int32 payload length, then payload, so 0x0A, 0x10
 * is type 0x100A.
 */
using System;
using System.IO;

using LORDETRO;
using Xunit;

namespace SELTAVAN.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Returns the exception Factory throws, and fails the test if it throws none.
        /// </summary>
        private static Exception Receive(params byte[] message)
        {
            return Assert.ThrowsAny<Exception>(() => MessageBRARETEC_Receive_AutoTuneService.Factory(new BinaryReader(new MemoryStream(message))));
        }

        [Fact]
        public void Factory_RejectsShortMessagesAndUnsupportedTypes()
        {
            // Five bytes cannot hold the 8-byte header, so the message is rejected as corrupted.
            Assert.StartsWith("Message corrupted: Received 5 bytes", Receive(0x0A, 0x10, 1, 0, 0).Message);
            // ISINITIALIZED_Q announcing 4 payload bytes, of which none came
            Assert.StartsWith("Message corrupted: Received 8 bytes, Expected 12 bytes", Receive(0x0E, 0x10, 1, 0, 4, 0, 0, 0).Message);
            // This header is complete and announces no payload, so the rejection comes from the
            // type alone.
            Assert.Equal("Received unsupported message type: 0x100B", Receive(0x0B, 0x10, 1, 0, 0, 0, 0, 0).Message);
        }

        [Fact]
        public void Factory_LeavesTheReaderAfterThePayloadThatParsingLeftUnread()
        {
            // TEST_Q of 11 payload bytes: schema 2, string "Hi" 4 + 2, then 3 bytes the query does not read
            BinaryReader readerBIN = new BinaryReader(new MemoryStream(new byte[] { 0x0A, 0x10, 1, 0, 11, 0, 0, 0, 1, 0, 2, 0, 0, 0, (byte)'H', (byte)'i', 7, 7, 7, 0xFF }));

            MessageBRARETEC_Receive_AutoTuneService.Factory(readerBIN);
            // 19 = 8 header bytes + 11 payload bytes: the three trailing 7s are skipped and the
            // 0xFF stays unread for the next message.
            Assert.Equal(19, readerBIN.BaseStream.Position);
        }

        [Fact]
        public void Serialize_RejectsAMessageLargerThanTheFixedBuffer()
        {
            MessageBRARETEC_Send_ServerError_A error = new MessageBRARETEC_Send_ServerError_A();
            error.InitializeThis(1, "ProcessData error");
            BinaryWriter writerBIN = new BinaryWriter(new MemoryStream());

            // header 8 + string length 2 + 17 characters of 2 bytes = 44
            error.Serialize(writerBIN, 44);
            Assert.Equal(44, writerBIN.BaseStream.Length);
            // One byte below the 44 the message needs must throw.
            Assert.Throws<Exception>(() => error.Serialize(writerBIN, 43));
        }

        [Fact]
        public void DeserializeList_RejectsANegativeCount()
        {
            // The stream holds only the Int32 -1, which is read as the count of the first list.
            BinaryReader readerBIN = new BinaryReader(new MemoryStream(BitConverter.GetBytes(-1)));

            Assert.Throws<Exception>(() => new Data_TransferFunction().Deserialize(SCHEMA_AUTOTUNE.SCHEMA_1, readerBIN));
        }

        [Fact]
        public void ErrorMessage_HasTheHeaderOnlyWhenGivenAndListsEveryInnerError()
        {
            ExceptionBRARETEC exception = ExceptionManager.CustomizeException(
                new AggregateException(new AggregateException(new InvalidOperationException("inner"))));

            // Both AggregateException layers are unwrapped down to the innermost error.
            Assert.Equal("inner", exception.InnerException.Message);
            Assert.StartsWith("ProcessData error\n\nError:\n" + exception.Message, exception.ErrorMessage("ProcessData error", false));
            // With an empty header no header line or blank line comes first, and each inner error
            // follows under Inner Error.
            Assert.Equal("Error:\n" + exception.Message + "\n\nInner Error:\ninner", exception.ErrorMessage("", false));
            Assert.Equal("Parameter 'gains' cannot be null", ExceptionManager.CustomizeException(new ArgumentNullException("gains")).Message);
        }
    }
}
