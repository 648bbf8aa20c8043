/*
 * A pipeline stage that raises DataUpdated only when a response's status should be reported; every
 * response still records DResult and continues down the chain. lastStatus holds the last reported
 * integer status, -1 after an error response, and -2 after a polling start, stop or restart. A
 * reset value differs from any normal status, so the next response is reported. Setting a
 * de-register callback forces one report of the next non-error response.
 */
using static Raylib.Multidrop.ViewModels.Workspace;
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;
using Raylib.Multidrop.events;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    class DeviceStatus : ChainOfResponsibility<ResponsePipelineData>, IResponseParser
    {
        protected IDeviceStatusDeRegister callback;
        private CommandDeclaration cmd;
        private ResponsePipelineData rPData;
        private bool forceUpdate;
        /// <summary>
        /// Starts at 0, so a first response whose status is 0 is reported only when forceUpdate or
        /// an error applies.
        /// </summary>
        public int lastStatus;

        public CommandDeclaration CmdDec 
        { 
            get { return cmd; }
            set { cmd = value; }
        }

        public double LastestDataPoint { get; set; }

        public DeviceStatus(CommandDeclaration cmd)
            : base()
        {
            this.cmd = cmd;
            // Dispose removes this subscription using a new delegate for the same method and
            // target; such delegates compare equal, so the removal matches.
            S.PollingEvent += new PollEventHandler(S_PollingEvent);
        }

        private void S_PollingEvent(object o, PollEventArgs e)
        {
            if (e.Stop ||e.Start ||e.Restart)
            {
                rPData = null;
                lastStatus = -2;
            }
        }

        public event ResponseDataEventHandler DataUpdated;

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            LastestDataPoint = requestData.DResult;

            // When status is updated add to the pipeline list
            if (lastStatus != requestData.IResult || ((requestData.Error) ? lastStatus != -1 : forceUpdate))
            {
                // The force flag is cleared only when a report actually happens.
                forceUpdate = false;
                rPData = requestData;

                // Update status to indicate error when the request is flagged as an error.
                if(requestData.Error)
                {
                    lastStatus = -1;
                }
                else
                {
                    lastStatus = requestData.IResult;
                }
                if (DataUpdated != null)
                {
                    this.DataUpdated(this, new ResponseDataEventArgs(requestData));
                }
            }
            base.HandleRequest(requestData);
        }

        public override void Dispose()
        {
            S.PollingEvent -= new PollEventHandler(S_PollingEvent);
            if (callback != null)
            {
                callback.DeRegister(this);
                this.callback = null;
            }
        }

        public bool HasListeners()
        {
            return DataUpdated != null;
        }

        internal void SetDeRegisterCallback(IDeviceStatusDeRegister callback)
        {
            this.callback = callback;
            // The next non-error response is reported even when it equals lastStatus.
            forceUpdate = true;
        }
    }
}
