/*
 * Checks the data classes two ways: constructors given result arrays of unequal lengths must throw
 * ExceptionBRARETEC, and each class must survive a binary round trip. A round trip serializes the
 * original into memory and compares the byte count with SerializedSize. It then deserializes those
 * bytes into a fresh instance under SCHEMA_1, requires the reader to stop exactly at the last
 * byte, and requires the copy to write the same bytes again.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LORDETRO;
using MathWorks.MATLAB.NET.Arrays;
using Xunit;

namespace SELTAVAN.Tests
{
    public class DataTests
    {
        /// <summary>
        /// A 1-by-n array, so the length each constructor compares is just the number of values
        /// given.
        /// </summary>
        private static MWNumericArray Values(params double[] values)
        {
            return new MWNumericArray(1, values.Length, values);
        }

        [Fact]
        public void MatlabResults_OfUnequalLengths_AreRejected()
        {
            // In each call one array has a length unlike the rest, such as 2 numerator values
            // against 1 denominator value for the transfer function.
            Assert.Throws<ExceptionBRARETEC>(() => new Data_ClosedLoopBodePlotData(Values(1, 2), Values(1, 2), Values(1), Values(3)));
            Assert.Throws<ExceptionBRARETEC>(() => new Data_OpenLoopBodePlotData(Values(1, 2), Values(1, 2), Values(1, 2), Values(1, 2), Values(1)));
            Assert.Throws<ExceptionBRARETEC>(() => new Data_StepResponseData(Values(0, 1, 2), Values(0, 1)));
            Assert.Throws<ExceptionBRARETEC>(() => new Data_TransferFunction(Values(0, 1), Values(1)));
        }

        private static byte[] Write(Action<BinaryWriter> serialize)
        {
            MemoryStream stream = new MemoryStream();
            serialize(new BinaryWriter(stream));
            return stream.ToArray();
        }

        /// <summary>Serialize writes SerializedSize bytes, and Deserialize reads them all back into a copy that writes the same bytes</summary>
        private static void AssertReadsBack(int serializedSize, Action<BinaryWriter> serialize, Action<SCHEMA_AUTOTUNE, BinaryReader> deserializeCopy, Action<BinaryWriter> serializeCopy)
        {
            byte[] written = Write(serialize);
            Assert.Equal(serializedSize, written.Length);
            MemoryStream stream = new MemoryStream(written);
            deserializeCopy(SCHEMA_AUTOTUNE.SCHEMA_1, new BinaryReader(stream));
            // Stopping short would leave bytes behind for the next reader, so the position must
            // equal the length.
            Assert.Equal(written.Length, stream.Position);
            // Equal bytes from the copy show every field was read back, since a lost or misread
            // field changes what the copy writes.
            Assert.Equal(written, Write(serializeCopy));
        }

        private static void AssertReadsBack<T>(T data) where T : ISerializableDataStructure, new()
        {
            T copy = new T();
            // The copy's Deserialize and Serialize are bound to one instance, so the second write
            // reflects exactly what was read.
            AssertReadsBack(data.SerializedSize, data.Serialize, copy.Deserialize, copy.Serialize);
        }

        [Fact]
        public void EachDataClass_ReadsBackWhatItWrites()
        {
            List<Data_BodePlotPoint> bode = new List<Data_BodePlotPoint> { new Data_BodePlotPoint(0.01, -0.5, -10), new Data_BodePlotPoint(0.1, -3.5, -60) };
            Data_ClosedLoopBodePlotData closedLoop = new Data_ClosedLoopBodePlotData(bode, 0.08);
            Data_OpenLoopBodePlotData openLoop = new Data_OpenLoopBodePlotData(bode, new List<Data_BodePlotPoint> { new Data_BodePlotPoint(0.01, 6, -1) });
            Data_StepResponseData step = new Data_StepResponseData(new List<Data_StepResponseDataPoint> { new Data_StepResponseDataPoint(0, 1, 0), new Data_StepResponseDataPoint(1, 1, 0.5) });
            Data_TransferFunction transferFunction = new Data_TransferFunction(new List<double> { 0, 0.5 }, new List<double> { 1, -0.75 });
            Data_CalculatedGains gains = new Data_CalculatedGains(0.5, 0.125, 0);
            // Two sets keyed by double, the second empty, so a zero-length list also round-trips
            // inside the dictionary.
            Dictionary<double, List<OpenLoopDataPoint>> sets = new Dictionary<double, List<OpenLoopDataPoint>>
            {
                { 1.0, new List<OpenLoopDataPoint> { new OpenLoopDataPoint(0, 1, 0), new OpenLoopDataPoint(0.001, -1, 0.5) } },
                { 2.5, new List<OpenLoopDataPoint>() }
            };

            AssertReadsBack(bode[0]);
            AssertReadsBack(step.ModelStepResponse[1]);
            AssertReadsBack(sets[1.0][1]);
            AssertReadsBack(gains);
            AssertReadsBack(transferFunction);
            AssertReadsBack(step);
            AssertReadsBack(openLoop);
            // This class goes through the delegate overload, with its copy made by its
            // parameterless constructor.
            Data_ClosedLoopBodePlotData closedLoopCopy = new Data_ClosedLoopBodePlotData();
            AssertReadsBack(closedLoop.SerializedSize, closedLoop.Serialize, closedLoopCopy.Deserialize, closedLoopCopy.Serialize);
            AssertReadsBack(new Data_ProcessOpenLoopData_Input(2, sets, Enum_LoopTargeted.PositionAroundVelocity));
            // The output nests one instance of each result class, so each nested class is read
            // back in place.
            AssertReadsBack(new Data_ProcessOpenLoopData_Output(openLoop, closedLoop, step, transferFunction, gains));
        }
    }
}
