/*
 * Relays errors found while parsing one command's responses to the workspace. Each relay runs a
 * ResponseParser over the responses through a pipeline that calls MessageError on problems. Each
 * DataUpdated event clears the recorded error so it can be reported again.
 * AlarmAndErrorMessageRelay also attaches an alarm feed to that same pipeline.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;

using System;
using System.Collections.Generic;

using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.engine
{
    internal class ErrorMessageRelay : IDisposable, ResponsePipeline.IErrorReceiver<ResponsePipelineData>
    {
        protected ChainOfResponsibility<ResponsePipelineData> pipeline;
        protected ResponseParser rp;

        /// <summary>
        /// Last error type reported; NULL means none since the latest data update, and a repeated
        /// type is not reported again until data clears it.
        /// </summary>
        protected ResponseErrorType errorReceived;

        protected ErrorMessageRelay()
        {

        }

        protected IConnectionConfiguration connection;
        protected CommandDeclaration cmd;
        public ErrorMessageRelay(IEnumerator<ResponseData> responseData, CommandDeclaration cmd, AsciiProtocol proto, IConnectionConfiguration connection)
        {
            this.cmd = cmd;
            this.connection = connection;
            pipeline = Raylib.Multidrop.engine.ResponsePipeline.ResponsePipelineFactory.getErrorMessagePipeline(this);

            rp = new ResponseParser(responseData, cmd.ascii_cmd.Value, pipeline, proto);
            rp.DataUpdated += rp_DataUpdated;
        }

        public virtual void MessageError(ResponsePipelineData error, ResponseErrorType errorType)
        {
            // Out-of-order responses restart the polling once until good data clears them; other
            // error types are reported.
            if (errorType == ResponseErrorType.DEVICE_RESPONSES_OUT_OF_ORDER)
            {
                if (errorReceived != errorType)
                    Workspace.S.HandleMessagesOutOfOrder();
                errorReceived = errorType;
            }
            else if (errorReceived == ResponseErrorType.NULL || (errorReceived != ResponseErrorType.NULL && errorReceived != errorType))
            {
                errorReceived = errorType;
                Workspace.S.HandleErrorMessage(errorType, connection.Name, cmd);
            }
        }

        /// <summary>
        /// The parser is disposed before the pipeline it writes into, and the nulled fields make a
        /// second call skip both.
        /// </summary>
        public virtual void Dispose()
        {
            if (rp != null)
            {
                rp.Dispose();
                rp.DataUpdated -= rp_DataUpdated;
                rp = null;
            }
            if (pipeline != null)
            {
                pipeline.Dispose();
            }

            pipeline = null;
        }

        protected void rp_DataUpdated(object sender, ResponseDataEventArgs e)
        {
            errorReceived = ResponseErrorType.NULL;
        }


    }

    /// <summary>
    /// Fills the base fields itself, taking the pipeline from the workspace and adding this relay
    /// as its error receiver instead of building a separate error pipeline.
    /// </summary>
    internal class AlarmAndErrorMessageRelay : ErrorMessageRelay
    {
        public AlarmAndErrorMessageRelay(CommunicationData data, IConnectionConfiguration connection)
        {
            cmd = data.CommandDeclaration;
            this.connection = connection;

            pipeline = Workspace.S.GetPipelineFor(connection, data.CommandDeclaration, PipelineFlags.NONE);
            ResponsePipelineFactory.AddErrorReceiver(pipeline, this);
            rp = new ResponseParser(data.DataStream.GetEnumerator(), cmd.ascii_cmd.Value, pipeline, data.Protocol);
            rp.DataUpdated += rp_DataUpdated;

            // The alarm feed shares the pipeline, so it sees the values this parser produces; it
            // is registered under the connection name, command id, head id and multidrop id.
            AlarmFeed alarmFeed = ResponsePipelineFactory.AddAlarmFeed(pipeline);
            Workspace.S.AlarmsSubsystem.AddAlarmFeed(alarmFeed, connection.Name, data.CommandDeclaration.cmd_id, data.HeadID, data.MultidropID);
        }
    }
}
