/*
 * Converts the pipeline result to the application's temperature unit, read once at construction,
 * then passes the data on along the chain.
 */
using Raylib.Multidrop.model;
using System;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    internal class TemperatureUnitConversion : ChainOfResponsibility<ResponsePipelineData>
    {
        private Unit appUnit = Unit.Null;

        public TemperatureUnitConversion()
        {
            appUnit = DataModel.S.ApplicationSettings.ApplicationTemperatureUnit;
        }

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            // Only a differing unit of the same physical type is converted. If Unit.Convert
            // throws, the value stays as it was and the chain still continues.
            if (requestData.TemperatureUnit.Type == appUnit.Type && !requestData.TemperatureUnit.Equals(appUnit))
            {
                try
                {
                    requestData.DResult = Unit.Convert(requestData.TemperatureUnit, appUnit, requestData.DResult);
                }
                catch (Exception)
                {
                }
            }
            base.HandleRequest(requestData);
        }
    }
}
