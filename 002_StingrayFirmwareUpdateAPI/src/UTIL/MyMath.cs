/*
 * Converts between Fahrenheit, Celsius, Kelvin and an S scale, interpolates piecewise-linearly,
 * computes basic statistics and two smoothing filters, pulls numbers out of text and derives
 * calibration gains. All linterp overloads widen int arrays to double and finish in the
 * double/double version, which get_Tamb_oC and calculate_temp use to turn raw counts into
 * temperatures. get_Tamb_oC refills the shared static lm57_oC array on every call before
 * interpolating.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace UTIL
{
    public class MyMath
    {
        public MyMath()
        {
        }

        /// <summary>
        /// Lookup table for get_Tamb_oC: entry i pairs with i - 10 degrees Celsius in lm57_oC,
        /// whose length of 71 must match, and the values fall as the index rises, which is why
        /// get_Tamb_oC negates them.
        /// </summary>
        static int[] lm57_mv_table = { 1152, 1147, 1142, 1137, 1132, 1127, 1122, 1117, 1112,
                                          1106, 1101, 1096, 1091, 1086, 1081, 1076, 1071, 1066,
                                          1061, 1055, 1050, 1045, 1040, 1035, 1030, 1025, 1020,
                                          1015, 1009, 1004, 999, 994, 989, 984, 979, 973,
                                          968, 963, 958, 953, 948, 942, 937, 932, 927,
                                          922, 917, 911, 906, 901, 896, 891, 885, 880,
                                          875, 870, 865, 859, 854, 849, 844, 839, 833,
                                          828, 823, 818, 812, 807, 802, 797, 791};

        static double[] lm57_oC = new double[71];

        #region Temperature Conversion
        public static double FtoS(double f)
        {
            // S is degrees Fahrenheit above -40 times 20, so -40 F maps to 0 and 32 F maps to
            // 1440, the same value CtoS gives for 0 C.
            return (f + 40.0) * 20.0;
        }

        public static double FtoS(double f, double init_pointC)
        {
            // Measures from init_pointC, converted to Fahrenheit, instead of from -40; with
            // init_pointC 0, 50 F gives (50 - 32) * 20 = 360.
            return (f - (init_pointC*1.8+32.0)) * 20.0;
        }

        public static double StoF(double s)
        {
            return s / 20.0 - 40.0;
        }

        public static double StoF(double s, double init_pointC)
        {
            return s / 20.0 + (init_pointC * 1.8 + 32.0);
        }

        public static double FtoK(double f)
        {
            return (f - 32) / 1.8 + 273.15;
        }

        public static double KtoF(double k)
        {
            return (k - 273.15) * 1.8 + 32;
        }

        public static double FtoC(double f)
        {
            return (f - 32) / 1.8;
        }

        public static double CtoF(double c)
        {
            return c * 1.8 + 32;
        }

        public static double CtoS(double c)
        {
            // Uses 36 per degree Celsius, which is 20 per Fahrenheit degree times 1.8, keeping the
            // C and F mappings on one S scale.
            return (c + 40.0) * 36.0;
        }

        public static double CtoS(double c, double init_pointC)
        {
            return (c - init_pointC) * 36.0;
        }

        public static double StoC(double s)
        {
            return s / 36.0 - 40.0;
        }

        public static double StoC(double s, double init_pointC)
        {
            return s / 36.0 + init_pointC;
        }

        public static double CtoK(double c)
        {
            return c + 273.15;
        }

        public static double KtoC(double k)
        {
            return k - 273.15;
        }

        public static double KtoS(double k)
        {
            return (k - 233.15) * 36.0;
        }

        public static double KtoS(double k, double init_pointC)
        {
            return (k - 273.15 - init_pointC) * 36.0;
        }

        public static double StoK(double s)
        {
            return s / 36.0 + 233.15;
        }

        public static double StoK(double s, double init_pointC)
        {
            return s / 36.0 + 273.15+init_pointC;
        }


        #endregion	

        #region Mathematical Interpolation
        public static double linterp(int[] xarray, double[] yarray, double xvalue)
        {
            double[] xint = new double[xarray.Length];
            int idx;
            for (idx = 0; idx < xarray.Length; idx++)
            {
                xint[idx] = xarray[idx]; //FWxx对应的温度
            }

            return linterp(xint, yarray, xvalue);
        }

        public static double linterp(double[] xarray, int[] yarray, double xvalue)
        {
            double[] yint = new double[xarray.Length];
            int idx;
            for (idx = 0; idx < xarray.Length; idx++)
            {
                yint[idx] = yarray[idx];
            }

            return linterp(xarray, yint, xvalue);
        }

        public static double linterp(int[] xarray, int[] yarray, double xvalue)
        {
            double[] xint = new double[xarray.Length];
            double[] yint = new double[xarray.Length];
            int idx;
            for (idx = 0; idx < xarray.Length; idx++)
            {
                xint[idx] = xarray[idx]; //FWxx对应的数字量
                yint[idx] = yarray[idx];
            }

            return linterp(xint, yint, xvalue);
        }

        public static double linterp(double[] xarray, double[] yarray, double xvalue)
        {
            // A single point gives a constant; an empty yarray throws IndexOutOfRangeException.
            if (xarray.Length < 2)
            {
                return yarray[0];
            }
            // xarray must be ascending. The search walks down from the last segment and stops at
            // the first point strictly below xvalue, so values above the last point extrapolate
            // along the last segment, and values at or below xarray[1] use the first segment.
            int idx = (xarray.Length - 2); // inteval - 2 = (xarray.Length-1) - 1
            for (; idx > 0; idx--)
            {
                if (xvalue > xarray[idx])
                    break;
            }

            double yvalue;
            double k;
            // The first segment is computed from its right end, which lies on the same line: with
            // x {0,10,20}, y {0,100,400}, xvalue 5 gives 100 - 10 * 5 = 50, while xvalue 15 takes
            // the else branch for 100 + 30 * 5 = 250.
            if (idx == 0)
            {
                k = (yarray[1] - yarray[0]) / (xarray[1] - xarray[0]);
                yvalue = yarray[1] - k * (xarray[1] - xvalue);
            }
            else
            {
                k = (yarray[idx + 1] - yarray[idx]) / (xarray[idx + 1] - xarray[idx]);
                yvalue = yarray[idx] + k * (xvalue - xarray[idx]);
            }

            return yvalue;
        }

        #endregion

        #region Statistical functions
        public static double GetSum(double[] data)
        {
            double sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }

            return sum;
        }


        public static double GetAvg(double[] data)
        {
            double sum = 0;
            int i;
            for (i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }

            // An empty array gives 0 / 0, which is NaN for doubles rather than an exception.
            return sum / data.Length;
        }

        public static double GetStdev(double[] data)
        {
            double sum = 0;
            int i;
            for (i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }

            double avg = sum / data.Length;

            sum = 0;
            for (i = 0; i < data.Length; i++)
            {
                sum += Math.Pow(data[i] - avg, 2);
            }

            // Divides by n - 1 for the sample standard deviation, so a single element gives 0 / 0
            // and returns NaN.
            return Math.Sqrt(sum / (data.Length - 1));
        }

        public static double GetMax(double[] data)
        {
            double[] newData = new double[data.Length];
            Array.Copy(data, newData, data.Length);
            Array.Sort<double>(newData);
            return newData[newData.Length - 1];
        }

        public static double GetMin(double[] data)
        {
            double[] newData = new double[data.Length];
            Array.Copy(data, newData, data.Length);
            Array.Sort<double>(newData);
            return newData[0];
        }


        public static double FirstOrderFilter(double new_data, double old_data, double K, double threshold)
        {
            // A jump larger than threshold in either direction is taken at once instead of
            // smoothed; otherwise the result moves fraction K of the way toward new_data, so old
            // 10, new 12 and K 0.25 give 10.5.
            if (((new_data - old_data) > threshold) || ((old_data - new_data) > threshold))
            {
                old_data = new_data;
            }
            else if (new_data < old_data)
            {
                old_data = old_data - (old_data - new_data) * K;
            }
            else if (new_data > old_data)
            {
                old_data = old_data + (new_data - old_data) * K;
            }
            else
            {
                return old_data;
            }

            return old_data;
        }

        public static double FirstOrderFilter2(double new_data, double old_data)
        {
            double[] YTT = { 0, 0, 0 };            //滤波器查分方程所用数据，分别存放当前值和上两次值

            // The three steps reduce to old_data * 15/16 + new_data / 16, a fixed weight of 1/16
            // on the new sample: old 16 and new 32 give 17.
            YTT[0] = old_data * 16;                     //同样的，平稳性与K值相关，而K与采样率相关
            YTT[1] = YTT[0] * 15.0 / 16.0 + new_data;
            YTT[2] = YTT[1] / 16.0;

            return YTT[2];
        }


        #endregion
        #region string / double/ int/ utf8
        //取字符串中的整数
        //注意：尽量数值比较小
        public static double GetNumberDouble(string str)
        {
            double d = 0.0d;
            if (str != null && !str.Equals(string.Empty))
            {
                // The bracket is a character class, so it keeps minus signs, question marks,
                // digits and dots anywhere in the string: "T=-12.5C" becomes "-12.5" and parses to
                // -12.5, while leftovers such as "1.2.3" or "5-3" fail the match and return 0.
                str = Regex.Replace(str, @"[^-?\d.\d]", "");
                if (Regex.IsMatch(str, @"^[+-]?(?=[.]?\d)\d*[.]?\d*$") && str != null && !str.Equals(string.Empty))
                {
                    d = Double.Parse(str);
                }
            }
            return d;
        }
        /// <summary>
        /// 将str中的数值转换为Int32
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Int32 GetNumberInt32(string str)
        {
            Int32 d = 0;
            if (str != null && !str.Equals(string.Empty))
            {
                // Keeps minus signs, question marks, digits and asterisks: "abc-42" gives -42,
                // leftovers with a stray symbol fail the match and return 0, and a value outside
                // the Int32 range makes Int32.Parse throw OverflowException.
                str = Regex.Replace(str, @"[^-?\d*]", "");
                if (Regex.IsMatch(str, @"^[+-]?\d+$") && str != null && !str.Equals(string.Empty))
                {
                    d = Int32.Parse(str);
                }
            }
            return d;
        }
        /// <summary>
        /// 将str中的数值转换为UInt32
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static UInt32 GetNumberUInt32(string str)
        {
            UInt32 d = 0;
            if (str != null && !str.Equals(string.Empty))
            {
                // Only digits and asterisks survive, so a minus sign is dropped and "-5" yields 5;
                // an asterisk fails the match and yields 0, and a value above UInt32.MaxValue
                // throws OverflowException.
                str = Regex.Replace(str, @"[^\d*]", "");
                if (Regex.IsMatch(str, @"^[+-]?\d*$") && str != null && !str.Equals(string.Empty))
                {
                    d = UInt32.Parse(str);
                }
            }
            return d;
        }

       
        #endregion

        #region convert from AD value to degree
        public static double get_Tamb_oC(double N_Tamb) //Nxx是从 Master inforamtion 结构体中读出的环境温度的原始数字量
        {
            int[] lm57_count_table = new int[lm57_mv_table.Length];

            // The raw count is scaled by -1200/16777215, and the table is negated too, so both
            // sides change sign together and the descending table becomes the ascending x axis
            // that linterp requires.
            double V_Tamb = (-N_Tamb) * 1200.0 / 16777215.0; //原始数字量转为电压------
            for (int i = 0; i < lm57_mv_table.Length; i++)
            {
                lm57_oC[i] = -10 + i;
                lm57_count_table[i] = -lm57_mv_table[i];
            }

            return linterp(lm57_count_table, lm57_oC, V_Tamb);
        }
        #endregion

        #region Gain K & offset b
        public static void calculate_gain_K_b(double N1T1, double N1T2, double N2T1, double N2T2, out double K, out double b)
        {
            // K and b fit the line through (N2T1, N1T1) and (N2T2, N1T2), so N1 = K * N2 + b: N1
            // values of 100 and 300 at N2 values of 50 and 150 give K = 2 and b = 0.
            K = (N1T2 - N1T1) / (N2T2 - N2T1);

            // Equal N2 readings make the division infinite or NaN, and the gain then falls back to
            // 1.
            if (double.IsNaN(K) || double.IsNegativeInfinity(K) || double.IsPositiveInfinity(K))
            {
                K = 1.0f;
            }

            b = N1T1 - K * N2T1;
            if (double.IsNaN(b))
            {
                b = 0;
            }
        }

        public static void calculate_temp(double[] T, double[] En, double Ofs, double counts_En, out double ToC, out double ToF)
        {
            double Cal_En = counts_En - Ofs;
            double TmpC = linterp(En, T, Cal_En);
            // Both outputs come from the same interpolated value, with divisors 90 and 50 in the
            // ratio 1.8: a TmpC of 3600 gives 0 C and 32 F.
            ToC = TmpC / 10.0 / 9.0 - 40.0;
            ToF = TmpC / 10.0 / 5.0 - 40.0;
        }

       
        #endregion
    }
}
