using Raylib.Multidrop.components.protocol;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    /// <summary>
    /// Head of a live pipeline: a reply carrying an error code, or none for this command, is put
    /// into SResult whole, goes to the error receiver and stops the chain; otherwise its value is
    /// put into SResult.
    /// </summary>
    class ResultPipelineResponseValidation : ChainOfResponsibility<ResponsePipelineData>
    {
        protected IErrorReceiver<ResponsePipelineData> errorReceiver;

        public ResultPipelineResponseValidation() : base() { }

        public void SetErrorReceiver(IErrorReceiver<ResponsePipelineData> errorReceiver)
        {
            this.errorReceiver = errorReceiver;
        }

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            string answer = requestData.Response.Response;
            ResponseErrorType errorType;
            // The data object is reused for every reply, so the flag of the last one is cleared.
            requestData.Error = false;
            if (!requestData.Protocol.GetErrorCode(answer, out errorType))
            {
                handleError(requestData, errorType);
            }
            else if (!requestData.Protocol.ExtractResult(ref answer, requestData.RawCommand))
            {
                // A reply to another command means the replies came out of order.
                handleError(requestData, requestData.Protocol.IsNotification(answer) ? ResponseErrorType.DEVICE_RESPONSES_OUT_OF_ORDER : ResponseErrorType.NULL);
            }
            else
            {
                requestData.SResult = answer;
                base.HandleRequest(requestData);
            }
        }

        protected virtual void handleError(ResponsePipelineData requestData, ResponseErrorType errorType)
        {
            requestData.Error = true;
            requestData.SResult = requestData.Response.Response;
            if (errorReceiver != null)
            {
                errorReceiver.MessageError(requestData, errorType);
            }
        }
    }

    /// <summary>
    /// Also gives over and under range replies a value, in the application unit, so a recording
    /// has a number for them.
    /// </summary>
    class DefaultErrorHandlingValidation : ResultPipelineResponseValidation
    {
        public double OverRangeErrorValue { get; set; }
        public double UnderRangeErrorValue { get; set; }

        protected override void handleError(ResponsePipelineData requestData, ResponseErrorType errorType)
        {
            if (errorType == ResponseErrorType.OVER_RANGE)
            {
                requestData.DResult = OverRangeErrorValue;
            }
            else if (errorType == ResponseErrorType.UNDER_RANGE)
            {
                requestData.DResult = UnderRangeErrorValue;
            }
            base.handleError(requestData, errorType);
        }
    }

    /// <summary>
    /// Head of an import pipeline: imported replies are rebuilt from recorded values and carry no
    /// error codes, so only the value is taken out.
    /// </summary>
    class ImporterPipelineStart : ChainOfResponsibility<ResponsePipelineData>
    {
        public ImporterPipelineStart() : base() { }

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            string answer = requestData.Response.Response;
            requestData.Error = false;
            if (requestData.Protocol.ExtractResult(ref answer, requestData.RawCommand))
            {
                requestData.SResult = answer;
                base.HandleRequest(requestData);
            }
            else
            {
                requestData.Error = true;
            }
        }
    }

    /// <summary>
    /// Import twin of DoubleParseElement; imported values are always written with a '.' decimal.
    /// </summary>
    class DoubleParseElementImport : DoubleParseElement
    {
        public DoubleParseElementImport() : base() { }
    }
}
