using System.Globalization;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Date and time patterns of the current culture as the recording files use them: the header
    /// holds DateTime.ToString(), rows hold HH:mm:ss with milliseconds after the culture's decimal
    /// separator, so spreadsheet programs read them as times.
    /// </summary>
    static class CultureTools
    {
        private const string MILISECONDS = "ss.fff";

        internal static string GetDecimalSeperator()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        internal static string ConvertMilisecondTimeStringToExcelCompatible(string format)
        {
            return format.Replace(MILISECONDS, "ss" + GetDecimalSeperator() + "fff");
        }

        /// <summary>
        /// The general ("G") pattern that DateTime.ToString() writes.
        /// </summary>
        internal static string GetDateTimePatternForHeader()
        {
            DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            return dtf.ShortDatePattern + " " + dtf.LongTimePattern;
        }

        internal static string[] GetTimePatternMs()
        {
            return new string[] { "HH:mm:" + MILISECONDS };
        }

        internal static string[] GetShortDateTimePatternMs()
        {
            return new string[] { CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:" + MILISECONDS };
        }

        internal static string GetFullTimePatternForCurrentCultureMs()
        {
            DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            return dtf.ShortDatePattern + " " + dtf.LongTimePattern.Replace("ss", MILISECONDS);
        }
    }
}
