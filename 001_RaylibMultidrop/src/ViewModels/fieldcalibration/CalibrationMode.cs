namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    /// <summary>
    /// Field calibration against one reference point (offset) or two (gain and offset).
    /// </summary>
    public enum CalibrationMode
    {
        ONE_POINT,
        TWO_POINT
    }
}
