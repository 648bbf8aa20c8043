/*
 * A pipeline stage that stores each response's DResult as the latest point, raises DataUpdated for
 * every response, and then passes the data on down the chain. On Dispose it asks the registered
 * de-register object to drop the evaluations bound to this feed; Alarms registers itself here
 * through AddAlarmFeed. It then forgets the callback, so a repeated Dispose does nothing.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.alarms;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    internal class AlarmFeed : ChainOfResponsibility<ResponsePipelineData>, IResponseParser
    {
        private IAlarmDeRegister callback;

        public double LastestDataPoint { get; set; }

        public AlarmFeed() : base()
        {

        }

        public event ResponseDataEventHandler DataUpdated;

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            this.LastestDataPoint = requestData.DResult;
            if(DataUpdated != null)
            {
                this.DataUpdated(this, new ResponseDataEventArgs(requestData));
            }
            // The chain continues whether or not anyone listened.
            base.HandleRequest(requestData);
        }

        public override void Dispose()
        {
            if (callback != null)
            {
                callback.DeRegister(this);
                this.callback = null;
            }
        }

        public bool HasListeners()
        {
            return this.DataUpdated != null;
        }

        internal void SetDeRegisterCallback(IAlarmDeRegister callback)
        {
            this.callback = callback;
        }
    }
}
