/*
 * Entry point: enables visual styles, sets the text-rendering default, then runs the T40FWUpdate
 * form as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace ThermalertFWUpdate
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new T40FWUpdate());
        }
    }
}
