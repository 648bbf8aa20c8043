/*
 * Extends ErrorMessageRelay by adding a device-status stage to the inherited response pipeline.
 * The stage is built once, in the constructor, from the command declaration.
 * RegisterDeviceStatusUpdates later attaches a change handler and a de-register callback to it.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;
using System.Collections.Generic;
using Raylib.Multidrop.engine.ResponsePipeline;

namespace Raylib.Multidrop.engine
{
    class DeviceStatusMessageRelay : ErrorMessageRelay
    {
        ResponsePipeline.DeviceStatus devicestatus;

        internal IConnectionConfiguration Connection { get; set; }

        public DeviceStatusMessageRelay(IEnumerator<ResponseData> responseData, CommandDeclaration cmd, AsciiProtocol proto, IConnectionConfiguration connection) : 
            base(responseData, cmd, proto, connection)
        {
            this.Connection = connection;
            // Relies on the base constructor having already built the inherited pipeline. The
            // returned stage is kept so that later registrations reach it.
            this.devicestatus = ResponsePipeline.ResponsePipelineFactory.AddDeviceStatusHandler(pipeline, cmd);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        internal void RegisterDeviceStatusUpdates(ResponsePipeline.ResponseDataEventHandler parser_DataUpdated, ResponsePipeline.IDeviceStatusDeRegister deRegisterInterface)
        {
            devicestatus.DataUpdated += parser_DataUpdated;
            // Setting the callback also marks the stage to report its next response even if the
            // status is unchanged.
            devicestatus.SetDeRegisterCallback(deRegisterInterface);
        }
    }
}
