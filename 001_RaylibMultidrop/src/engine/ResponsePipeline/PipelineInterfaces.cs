using System;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    public interface IResultReceiver<T>
    {
        void Receive(T result);
    }

    public interface IErrorReceiver<T>
    {
        void MessageError(T error, ResponseErrorType errorType);
    }

    public delegate void ResponseDataEventHandler(object sender, ResponseDataEventArgs e);

    /// <summary>
    /// A source of parsed results that tells its listeners of each new one.
    /// </summary>
    public interface IResponseParser
    {
        event ResponseDataEventHandler DataUpdated;

        double LastestDataPoint { get; }
    }

    public interface IDeviceStatusDeRegister
    {
        void DeRegister(IResponseParser parser);
    }

    /// <summary>
    /// How a pipeline start treats replies; IMPORT_MODE builds pipelines for recorded files.
    /// </summary>
    [Flags]
    public enum PipelineFlags
    {
        NONE = 0,
        USE_DEVICERANGES_FOR_ERRORS = 1,
        USE_EXTREMES_FOR_ERRORS = 2,
        IMPORT_MODE = 4
    }

    public interface IPipelineProvider
    {
        ChainOfResponsibility<ResponsePipelineData> GetPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags = PipelineFlags.NONE);

        /// <summary>
        /// The same without correction tables.
        /// </summary>
        ChainOfResponsibility<ResponsePipelineData> GetNoTempCompensatedPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags = PipelineFlags.NONE);
    }
}
