using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Raylib.Multidrop.engine.CalibrationCorrection
{
    /// <summary>
    /// A table of corrections to add to measured temperatures, sorted by ascending Temperature.
    /// </summary>
    public interface IPyrometerCorrectionDataProvider
    {
        List<CorrectionDataPoint> CorrectionData { get; }
    }

    [Serializable]
    public class CorrectionDataPoint
    {
        public double Temperature { get; set; }
        public double Correction { get; set; }
    }

    /// <summary>
    /// Reads a correction table from an XML file: a CorrectionData element holding
    /// CorrectionDataPoint elements with Temperature and Correction.
    /// </summary>
    public class TemperatureCorrectionDataProviderImp : IPyrometerCorrectionDataProvider
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<CorrectionDataPoint>), new XmlRootAttribute("CorrectionData"));
        private FileInfo file;

        public List<CorrectionDataPoint> CorrectionData { get; private set; }

        public TemperatureCorrectionDataProviderImp(FileInfo file)
        {
            this.file = file;
            CorrectionData = new List<CorrectionDataPoint>();
        }

        /// <summary>
        /// Replaces the table with the file's, sorted by temperature as the correction element
        /// needs it.
        /// </summary>
        public void LoadData()
        {
            using (FileStream fs = file.OpenRead())
            {
                var data = (List<CorrectionDataPoint>)serializer.Deserialize(fs);
                data.Sort((a, b) => a.Temperature.CompareTo(b.Temperature));
                CorrectionData = data;
            }
        }
    }
}
