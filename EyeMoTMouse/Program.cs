/*
 * Starts the WinForms app: enables visual styles, turns off GDI+-compatible text rendering, and
 * runs EyeMoTMouse_Form until it closes.
 */
using System;
using System.Windows.Forms;

namespace EyeMoTMouse_Net5_20210130
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new EyeMoTMouse_Form());
        }
    }
}
