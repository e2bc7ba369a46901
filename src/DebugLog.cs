using System;
using System.IO;

namespace EVVELIA
{
    public static class DebugLog
    {
        /// <summary>
        /// Appends the text with the date and time to outlog.txt beside the program. A failed
        /// write is swallowed.
        /// </summary>
        public static void WriteDbgLog2Outlog(string text)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
