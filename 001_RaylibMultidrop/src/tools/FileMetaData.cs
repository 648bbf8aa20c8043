using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// This helper class is intended to document some additional video data we provide for our customers,
    /// which allows us to evaluate videos recorded with multidrop.
    /// </summary>
    public static class FileMetaData
    {
        /// <summary>
        /// A private clone of the invariant culture, so the decimal separator is always '.' and the
        /// comment text parses back the same way on every machine.
        /// </summary>
        private static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;

        /// <summary>
        /// RC means spotDiameter, RX and RY crosshair
        //  please note: this would be a make or break for on-line comparisons.
        /// but might only be a minor problem: only including crosshair config but not
        /// sensor and lens configurations.
        /// </summary>
        /// <param name="spotDiameter"></param>
        /// <param name="crosshairOffsetX"></param>
        /// <param name="crosshairOffsetY"></param>
        /// <returns></returns>
        public static string GetVideoComment(double spotDiameter, double crosshairOffsetX, double crosshairOffsetY)
        {
            // Layout is fixed as RC<value>RX<value>RY<value> with three decimals each, e.g. 1.5,
            // 0, -2 gives "RC1.500RX0.000RY-2.000".
            StringBuilder sb = new StringBuilder();
            sb.Append("RC");
            sb.Append(spotDiameter.ToString("F3", ci));
            sb.Append("RX");
            sb.Append(crosshairOffsetX.ToString("F3", ci));
            sb.Append("RY");
            sb.Append(crosshairOffsetY.ToString("F3", ci));

            return sb.ToString();
        }

        /// <summary>
        /// Returns spot diameter, X and Y offset in that order, or null when any piece fails to
        /// parse.
        /// </summary>
        internal static double[] parseVideoComment(string comment)
        {
            double[] result = new double[3];

            try
            {
                // The markers act as separators, so order is taken from position: a comment
                // missing RC shifts RX into slot zero.
                string[] split = comment.Split(new string[] { "RC", "RX", "RY" }, StringSplitOptions.RemoveEmptyEntries);
                for (int sp = 0; sp < split.Length; sp++)
                {
                    // More than three pieces overflow the array, which the catch turns into null.
                    result[sp] = Double.Parse(split[sp], ci);
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
