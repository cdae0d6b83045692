/*
 * Runs the service in a process of its own, with its lock file and event log in a per-instance
 * temporary folder, so tests read log entries as files and stop the service by signal. AskAsync
 * frames one query as type, message ID, payload length and payload, and sends it as one message.
 * It then gathers the answer's chunks until the message is complete and parses its header. Answer
 * keeps the header fields and a reader left at the payload. Dispose stops the service, kills it if
 * needed, and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LORDETRO;
using Xunit;

namespace SELTAVAN.Tests
{
    /// <summary>The built SELTAVAN.exe under mono-service, started as the README starts it, with its event log in a temporary folder</summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each service's lock file and log apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SELTAVAN.Tests." + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public RunningService()
        {
            Directory.CreateDirectory(folder);
            // --no-daemon keeps mono-service in the foreground, so process is the service itself;
            // -l names the lock file whose pid Stop signals.
            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                string.Format("--no-daemon -l:{0} \"{1}\"", LockFile, typeof(Enum_LoopTargeted).Assembly.Location)) { UseShellExecute = false };
            // Makes Mono's EventLog write each entry as a numbered file under folder, which
            // EventLog reads.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + folder;
            process = Process.Start(start);
        }

        private string LockFile
        {
            get { return Path.Combine(folder, "service.lock"); }
        }

        /// <summary>Event log entries, oldest first</summary>
        public List<string> EventLog()
        {
            // Numeric ordering puts 10.log after 9.log, which a string sort would not.
            return Directory.GetFiles(Path.Combine(folder, "BRARETEC AutoTune Service"), "*.log")
                .OrderBy(file => int.Parse(Path.GetFileNameWithoutExtension(file)))
                .Select(File.ReadAllText).ToList();
        }

        public NamedPipeClientStream Connect()
        {
            NamedPipeClientStream client = new NamedPipeClientStream(".", "BRARETEC_SERVICE_AUTOTUNE");
            // Waits up to 20 s, which also covers a service that is still starting.
            client.Connect(20000);
            return client;
        }

        /// <summary>kill -TERM of the pid in the lock file</summary>
        public bool Stop()
        {
            // TERM, unlike Kill, lets the service run its stop path and log it; the result says
            // whether it exited within 30 s.
            Process.Start("kill", "-TERM " + File.ReadAllText(LockFile).Trim()).WaitForExit();
            return process.WaitForExit(30000);
        }

        public void Dispose()
        {
            // Kills only a service that is still running after ignoring TERM for 30 s.
            if (!process.HasExited && !Stop()) { process.Kill(); }
            Directory.Delete(folder, true);
        }

        /// <summary>Sends one query, announcing payloadLength bytes if given, and reads its answer, whose header's payload length must equal the bytes after the header</summary>
        public static async Task<Answer> AskAsync(NamedPipeClientStream client, BRARETEC_MessageType type, UInt16 messageID, Action<BinaryWriter> payload, Int32? payloadLength = null)
        {
            MemoryStream payloadStream = new MemoryStream();
            payload(new BinaryWriter(payloadStream));
            MemoryStream query = new MemoryStream();
            BinaryWriter writerBIN = new BinaryWriter(query);
            writerBIN.Write((UInt16)type);
            writerBIN.Write(messageID);
            // An explicit payloadLength lets a test announce more bytes than it sends.
            writerBIN.Write(payloadLength ?? (Int32)payloadStream.Length);
            writerBIN.Write(payloadStream.ToArray());
            // The whole query goes in one WriteAsync, so it travels as one message.
            await client.WriteAsync(query.ToArray(), 0, (int)query.Length, CancellationToken.None);

            MemoryStream answer = new MemoryStream();
            byte[] buffer = new byte[1024];
            // Cancels the reads if no answer arrives within 20 s.
            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                // An answer larger than the 1024-byte buffer arrives over several reads, so
                // reading repeats until the message is complete.
                do
                {
                    int bytesRead = await client.ReadAsync(buffer, 0, buffer.Length, timeout.Token);
                    Assert.True(bytesRead > 0, "The service closed the pipe");
                    answer.Write(buffer, 0, bytesRead);
                } while (!client.IsMessageComplete);
            }
            answer.Position = 0;
            BinaryReader readerBIN = new BinaryReader(answer);
            // Arguments are evaluated left to right, type then message ID, so the Int32 read next
            // is the payload length and Payload is left at the payload's start.
            Answer result = new Answer((BRARETEC_MessageType)readerBIN.ReadUInt16(), readerBIN.ReadUInt16(), readerBIN);
            Assert.Equal(answer.Length - MessageBRARETEC.HEADER_LEN, readerBIN.ReadInt32());
            return result;
        }
    }

    public class Answer
    {
        public Answer(BRARETEC_MessageType type, UInt16 messageID, BinaryReader payload)
        {
            Type = type;
            MessageID = messageID;
            Payload = payload;
        }

        public BRARETEC_MessageType Type { get; private set; }
        public UInt16 MessageID { get; private set; }
        public BinaryReader Payload { get; private set; }

        /// <summary>The payload of an answer that starts with its schema, which must be read to its end</summary>
        public T Read<T>(BRARETEC_MessageType expectedType) where T : ISerializableDataStructure, new()
        {
            Assert.Equal(expectedType, Type);
            T data = new T();
            // The first UInt16 of the payload is taken as the schema.
            data.Deserialize((SCHEMA_AUTOTUNE)Payload.ReadUInt16(), Payload);
            // Deserialize must consume the payload to its last byte.
            Assert.Equal(Payload.BaseStream.Length, Payload.BaseStream.Position);
            return data;
        }
    }
}
