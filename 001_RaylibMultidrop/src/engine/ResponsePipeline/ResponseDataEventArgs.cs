/*
 * Wraps the ResponsePipelineData that a pipeline stage hands to its DataUpdated subscribers.
 */
using Raylib.Multidrop.components;
namespace Raylib.Multidrop.engine.ResponsePipeline
{
    public class ResponseDataEventArgs
    {
        public ResponsePipelineData Data { get; set; }

        public ResponseDataEventArgs(ResponsePipelineData data)
        {
            Data = data;
        }
    }
}
