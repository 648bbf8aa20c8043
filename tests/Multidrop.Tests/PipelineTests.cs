/*
 * Feeds ASCII device replies through pipelines built by ResponsePipelineFactory and checks what
 * reaches the result and error receivers; a further class checks the CircularBuffer enumerator.
 * PipelineOutput attaches itself as both receivers and replays the replies through one reused
 * ResponsePipelineData, overwriting only Response each time. The factory's PipelineFlags and the
 * temperature unit setting are static, so each test sets them first. The "Pipeline state"
 * collection keeps xUnit from running these tests alongside others that change that state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Xunit;

namespace Multidrop.Tests
{
    /// <summary>
    /// Collects what comes out of a pipeline.
    /// </summary>
    class PipelineOutput : IResultReceiver<ResponsePipelineData>, IErrorReceiver<ResponsePipelineData>
    {
        /// <summary>
        /// One DResult per reply that passed, in reply order.
        /// </summary>
        public readonly List<double> Results = new List<double>();
        /// <summary>
        /// Pairs each error type with the DResult at the time of the error; under
        /// USE_EXTREMES_FOR_ERRORS that is the extreme the pipeline puts in its place.
        /// </summary>
        public readonly List<KeyValuePair<ResponseErrorType, double>> Errors = new List<KeyValuePair<ResponseErrorType, double>>();

        public void Receive(ResponsePipelineData result) { Results.Add(result.DResult); }

        public void MessageError(ResponsePipelineData error, ResponseErrorType errorType)
        {
            Errors.Add(new KeyValuePair<ResponseErrorType, double>(errorType, error.DResult));
        }

        /// <summary>
        /// deviceUnit is the unit the device replies in; the asserts read the output as soon as Run
        /// returns.
        /// </summary>
        public static PipelineOutput Run(ChainOfResponsibility<ResponsePipelineData> pipeline, Unit deviceUnit, params string[] replies)
        {
            var output = new PipelineOutput();
            ResponsePipelineFactory.AddResultReceiver(pipeline, output);
            ResponsePipelineFactory.AddErrorReceiver(pipeline, output);
            // RawCommand "T" is the command the "!T" replies answer.
            var data = new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = deviceUnit };
            foreach (string reply in replies)
            {
                data.Response = new ResponseData(reply, 0);
                pipeline.HandleRequest(data);
            }
            return output;
        }
    }

    [Collection("Pipeline state")]
    public class PipelineTests
    {
        /// <summary>
        /// The application's display unit, which the unit-corrected pipelines convert into.
        /// </summary>
        static void useFahrenheit(bool fahrenheit)
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = fahrenheit ? "F" : "C";
        }

        [Fact]
        public void ReplyIsParsedConvertedCorrectedAndFlaggedOutOfRange()
        {
            useFahrenheit(true);
            string table = Path.GetTempFileName();
            // The points are written with the higher temperature first, and the expected value
            // shows the provider still interpolates between 200 and 400.
            File.WriteAllText(table, "<CorrectionData><CorrectionDataPoint><Temperature>400</Temperature><Correction>6</Correction></CorrectionDataPoint>" +
                "<CorrectionDataPoint><Temperature>200</Temperature><Correction>2</Correction></CorrectionDataPoint></CorrectionData>");
            var provider = new TemperatureCorrectionDataProviderImp(new FileInfo(table));
            provider.LoadData();
            // The file is gone before any reply is handled, so the pipeline works from what
            // LoadData read.
            File.Delete(table);

            // Makes range errors carry 9999.9 and -999.9, as asserted below.
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.USE_EXTREMES_FOR_ERRORS;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipelineWithCorrectionTable(provider);
            ResponsePipelineFactory.SetDeviceRanges(pipeline, new CommunicationData());

            // One reading, then the over-range marker ">>" and the under-range marker "<<".
            var output = PipelineOutput.Run(pipeline, Units.Celcius, "!T100.0", "!T>>", "!T<<");

            // 100 °C is 212 °F; the table adds 2 + (212-200)/(400-200) * (6-2) = 2.24.
            Assert.Equal(new[] { 214.24 }, output.Results.ConvertAll(v => System.Math.Round(v, 6)));
            Assert.Equal(new[] {
                new KeyValuePair<ResponseErrorType, double>(ResponseErrorType.OVER_RANGE, 9999.9),
                new KeyValuePair<ResponseErrorType, double>(ResponseErrorType.UNDER_RANGE, -999.9) }, output.Errors);
        }

        /// <summary>
        /// Each faulty reply is followed by "!T21.5", so every case also shows that the pipeline
        /// still delivers a good reply after an error. "!E0.95" answers another command than the
        /// "T" that was sent.
        /// </summary>
        [Theory]
        [InlineData("*Syntax error", ResponseErrorType.SYNTAX_ERROR)]
        [InlineData("!T--", ResponseErrorType.HEAD_LOST)]
        [InlineData("!E0.95", ResponseErrorType.DEVICE_RESPONSES_OUT_OF_ORDER)]
        [InlineData("", ResponseErrorType.NULL)]
        public void FaultyReplyGoesToTheErrorReceiverOnly(string reply, ResponseErrorType expected)
        {
            useFahrenheit(false);
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var output = PipelineOutput.Run(ResponsePipelineFactory.CreateUnitCorrectedPipeline(), Units.Celcius, reply, "!T21.5");

            Assert.Equal(new[] { 21.5 }, output.Results);
            Assert.Equal(expected, Assert.Single(output.Errors).Key);
        }

        [Fact]
        public void ImportModePipelineReadsRecordedRepliesWithoutValidation()
        {
            useFahrenheit(false);
            // The flags are taken when the pipeline is built, so resetting them at once keeps
            // import mode on this pipeline only.
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.IMPORT_MODE;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;

            // The reply the device would send for 212.0; read as Fahrenheit while the display unit
            // is Celsius, it gives 100.0.
            var output = PipelineOutput.Run(pipeline, Units.Fahrenheit, new AsciiProtocol().GetDeviceAnswer("T", 212.0));

            Assert.Equal(new[] { 100.0 }, output.Results);
            Assert.Empty(output.Errors);
        }
    }

    /// <summary>
    /// Outside the collection, because it touches no static state.
    /// </summary>
    public class DataStreamTests
    {
        [Fact]
        public void EnumeratorGoesOnWithNewRepliesAndSkipsOverwrittenOnes()
        {
            // A buffer of three places, already holding 1 and 2.
            var stream = new CircularBuffer<int>(3, true) { 1, 2 };
            var reader = stream.GetEnumerator();
            // After returning false at the end, the same enumerator is still usable and picks up
            // the 3 added afterwards.
            Assert.True(reader.MoveNext() && reader.MoveNext() && !reader.MoveNext());
            stream.Add(3);
            Assert.True(reader.MoveNext());
            Assert.Equal(3, reader.Current);
            // Five more adds into three places: 4 and 5 are overwritten before the reader gets to
            // them.
            for (int i = 4; i <= 8; i++) stream.Add(i);

            var read = new List<int>();
            while (reader.MoveNext()) read.Add(reader.Current);
            // The reader resumes at the oldest value still held, so it reads exactly what the
            // buffer keeps.
            Assert.Equal(new List<int> { 6, 7, 8 }, read);
            Assert.Equal(new List<int> { 6, 7, 8 }, stream.ToList());
        }
    }
}
