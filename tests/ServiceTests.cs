/*
 * Sends each kind of query through the service's pipe and checks the answer's type, message ID and
 * decoded payload. ServiceJobsTests share one running service for the whole class and open a new
 * connection for each query. ServiceStopTests starts a service of its own, because the test shuts
 * that service down. Both classes sit in the xUnit collection "Service", so their tests do not run
 * in parallel and two services do not compete for one pipe name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using LORDETRO;
using Xunit;

namespace SELTAVAN.Tests
{
    /// <summary>Each job through the pipe of the running service</summary>
    [Collection("Service")]
    public class ServiceJobsTests : IClassFixture<RunningService>
    {
        // y[k] = 0.75*y[k-1] + 0.5*u[k-1]: DC gain 2, time constant of about 3.5 samples
        private static readonly Data_TransferFunction Plant = new Data_TransferFunction(new List<double> { 0, 0.5 }, new List<double> { 1, -0.75 });

        private readonly RunningService service;

        public ServiceJobsTests(RunningService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Each query uses a new connection, which closes once the answer is read.
        /// </summary>
        private async Task<Answer> AskAsync(BRARETEC_MessageType type, UInt16 messageID, Action<BinaryWriter> payload, Int32? payloadLength = null)
        {
            using (NamedPipeClientStream client = service.Connect())
            {
                return await RunningService.AskAsync(client, type, messageID, payload, payloadLength);
            }
        }

        /// <summary>
        /// Writes the schema word, then each item's bytes back to back.
        /// </summary>
        private static Action<BinaryWriter> Schema1(params ISerializableDataStructure[] data)
        {
            return writerBIN =>
            {
                writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_1);
                foreach (ISerializableDataStructure item in data) { item.Serialize(writerBIN); }
            };
        }

        [Fact]
        public async Task Test_AnswersWorldWithTheSameMessageID()
        {
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_Q, 77, writerBIN =>
            {
                writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_1);
                BinaryBuffer.PutStringAMCASCII("Hello", writerBIN);
            });

            Assert.Equal(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_A, answer.Type);
            Assert.Equal(77, answer.MessageID);
            answer.Payload.ReadUInt16();
            Assert.Equal("World", BinaryBuffer.GetStringAMCASCII(answer.Payload));
        }

        [Fact]
        public async Task IsInitialized_AnswersOne()
        {
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_Q, 2, writerBIN => { });

            Assert.Equal(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_A, answer.Type);
            answer.Payload.ReadUInt16();
            Assert.Equal(1, answer.Payload.ReadUInt16());
        }

        [Fact]
        public async Task CalculateGains_AnswersPIGainsForTheFirstOrderPlant()
        {
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_Q, 3, Schema1(Plant));

            Data_CalculatedGains gains = answer.Read<Data_CalculatedGains>(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_A);
            Assert.True(gains.Kp > 0);
            Assert.True(gains.Ki > 0);
            Assert.Equal(0, gains.Kd);
        }

        [Fact]
        public async Task CalculateOpenLoopStepResponse_ApproachesTheDCGain()
        {
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_Q, 4, Schema1(Plant));

            List<Data_StepResponseDataPoint> points = answer.Read<Data_StepResponseData>(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_A).ModelStepResponse;
            Assert.NotEmpty(points);
            // The plant's DC gain is 0.5 / (1 - 0.75) = 2, so the last feedback value must reach 2
            // to six decimals, and every target is the unit step's 1.
            Assert.All(points, point => Assert.Equal(1, point.Target));
            Assert.Equal(2, points.Last().Feedback, 6);
        }

        [Fact]
        public async Task CalculateClosedLoopResponse_AnswersABodeListAndABandwidth()
        {
            // The plant and the gains share one schema word and are written in that order.
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_Q, 5, Schema1(Plant, new Data_CalculatedGains(0.5, 0.125, 0)));

            Assert.Equal(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_A, answer.Type);
            // Read by hand: the schema comes first, then the data.
            Data_ClosedLoopBodePlotData bode = new Data_ClosedLoopBodePlotData();
            bode.Deserialize((SCHEMA_AUTOTUNE)answer.Payload.ReadUInt16(), answer.Payload);
            Assert.NotEmpty(bode.ModelClosedLoopData);
            Assert.True(bode.BandWidth > 0);
        }

        [Fact]
        public async Task ProcessOpenLoopData_FitsAModelWithThePlantsDCGain()
        {
            Dictionary<double, List<OpenLoopDataPoint>> sets = new Dictionary<double, List<OpenLoopDataPoint>>
            {
                { 1.0, Simulate(1) },
                { 2.0, Simulate(2) }
            };
            Data_ProcessOpenLoopData_Input input = new Data_ProcessOpenLoopData_Input(1, sets, Enum_LoopTargeted.CurrentAroundVoltage);

            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_PROCESSOPENLOOPDATA_Q, 6, Schema1(input));

            Data_TransferFunction model = answer.Read<Data_ProcessOpenLoopData_Output>(BRARETEC_MessageType.MSG_AUTOTUNE_PROCESSOPENLOOPDATA_A).TransferFunction;
            // The samples come noise-free from the plant's own difference equation, so a model
            // that fits them carries its DC gain of 2, checked here as the sum of numerators over
            // the sum of denominators.
            Assert.Equal(2, model.Numerators.Sum() / model.Denominators.Sum(), 6);
        }

        /// <summary>The plant driven by a pseudo-random input of +1 and -1, sampled every millisecond</summary>
        private static List<OpenLoopDataPoint> Simulate(int seed)
        {
            Random random = new Random(seed);
            List<OpenLoopDataPoint> points = new List<OpenLoopDataPoint>();
            double input = 0, output = 0;
            for (int k = 0; k < 64; k++)
            {
                // Output is updated before input changes, so each output depends on the previous
                // input, as in y[k] = 0.75*y[k-1] + 0.5*u[k-1]; for example k = 0 gives output 0
                // and k = 1 gives 0.5 times the first input.
                output = 0.75 * output + 0.5 * input;
                input = (random.Next(2) == 0) ? -1 : 1;
                // Times run from 0 to 0.063 s in 1 ms steps.
                points.Add(new OpenLoopDataPoint(k * 0.001, input, output));
            }
            return points;
        }

        [Fact]
        public async Task UnsupportedTypeOrShortPayload_AnswersServerError()
        {
            // An answer type sent as a query is not supported.
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_A, 8, writerBIN => { });

            Assert.Equal(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A, answer.Type);
            Assert.Equal("Server error while processing request", BinaryBuffer.GetStringBRARETEC(answer.Payload));

            // a TEST query announcing 4 bytes more than it sends
            answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_Q, 10, writerBIN =>
            {
                writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_1);
                BinaryBuffer.PutStringAMCASCII("Hello", writerBIN);
            }, 15);
            Assert.Equal(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A, answer.Type);
        }

        [Fact]
        public async Task CalculateGains_OfAnEmptyTransferFunction_AnswersProcessDataError()
        {
            Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_Q, 9, Schema1(new Data_TransferFunction()));

            Assert.Equal(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A, answer.Type);
            // The error keeps the query's message ID 9, so a client can match it to its query.
            Assert.Equal(9, answer.MessageID);
            Assert.Equal("ProcessData error", BinaryBuffer.GetStringBRARETEC(answer.Payload));
        }

        [Fact]
        public async Task SecondConnection_IsServedAfterTheFirstCloses()
        {
            // The second query is answered only if the service accepts a new client after the
            // first one disposes.
            for (UInt16 connection = 1; connection <= 2; connection++)
            {
                Answer answer = await AskAsync(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_Q, connection, writerBIN => { });
                Assert.Equal(connection, answer.MessageID);
            }
        }
    }

    [Collection("Service")]
    public class ServiceStopTests
    {
        [Fact]
        public async Task KillTerm_WaitsForTheConnectedClientAndLogsServiceStoppedLast()
        {
            // A service of its own, since this test stops it.
            using (RunningService service = new RunningService())
            {
                NamedPipeClientStream client = service.Connect();
                await RunningService.AskAsync(client, BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_Q, 1, writerBIN => { });

                // Stop blocks for up to 30 s, so it runs on another task while the client is still
                // connected.
                Task<bool> stop = Task.Run(() => service.Stop());
                // Polls every 100 ms for up to 20 s until the service logs that it is stopping, so
                // the client disconnects only after the stop has begun.
                for (int n = 0; n < 200 && !service.EventLog().Any(entry => entry.Contains("Service stopping...")); n++) { await Task.Delay(100); }
                client.Dispose();

                Assert.True(await stop);
                List<string> entries = service.EventLog();
                Assert.Contains(entries, entry => entry.Contains("Service started"));
                // Nothing may be logged after Service stopped.
                Assert.Contains("Service stopped", entries.Last());
                // the pipe server is reported stopped only once its loop has ended with the client
                int disconnected = entries.FindIndex(entry => entry.Contains("#1: Client disconnected."));
                // The disconnect must be logged at index 0 or above and must come before the pipe
                // server's Stopped entry.
                Assert.InRange(disconnected, 0, entries.FindIndex(entry => entry.Contains("#1: Stopped.")) - 1);
            }
        }
    }
}
