/*
 * Adds a temperature-dependent correction to the pipeline result, then passes the data to the next
 * element of the chain. The correction is interpolated linearly from the provider's table of
 * temperature and correction points.
 */
using Raylib.Multidrop.engine.CalibrationCorrection;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    internal class TemperatureCorrectionElement : ChainOfResponsibility<ResponsePipelineData>
    {
        private IPyrometerCorrectionDataProvider correctionProvider;

        public TemperatureCorrectionElement(IPyrometerCorrectionDataProvider correctionProvider)
        {
            this.correctionProvider = correctionProvider;
        }

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            requestData.DResult += getCorrection(requestData.DResult);
            base.HandleRequest(requestData);
        }

        private double getCorrection(double measured)
        {
            // t1,c1,t2,c2,t3,c3 . . . . tn,cn
            double pre_t = 0;
            double pre_c = 0;

            // The table must be non-empty and sorted by rising temperature. Below the first point
            // it interpolates from an implied (0, 0). Example: points (500, 2) and (1000, 4) give
            // 750 a percent of 0.5 and a correction of 3; from 1000 up, the last correction, 4, is
            // used.
            for (int i = 0; i < correctionProvider.CorrectionData.Count; i++)
            {
                double temp = correctionProvider.CorrectionData[i].Temperature;
                double corr = correctionProvider.CorrectionData[i].Correction;
                if (measured < temp)
                {
                    double percent = (measured - pre_t) / (temp - pre_t);
                    return (LinearInterpolate(pre_c, corr, percent));
                }
                pre_t = temp;
                pre_c = corr;
            }

            return correctionProvider.CorrectionData[correctionProvider.CorrectionData.Count - 1].Correction;
        }

        private double LinearInterpolate(double y1, double y2, double mu)
        {
            return (y1 * (1 - mu) + y2 * mu);
        }
    }
}
