// Stand-in for Intel's XTU SDK, not the SDK itself: the processor it reports is simulated by
// xtu.txt in the machine folder, "machine" beside the program or the folder named by STUB_MACHINE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Intel.Overclocking.SDK
{
    public static class SystemInfo
    {
        /// <summary>
        /// The processor name, from the line "brand name".
        /// </summary>
        public static string ProcessorName
        {
            get { return string.Join(" ", Items("brand")[0]); }
        }

        /// <summary>
        /// The fields after the kind word of each line of xtu.txt that starts with it, read from
        /// the file on every call, as the service reads the processor.
        /// </summary>
        internal static List<string[]> Items(string kind)
        {
            string folder = Environment.GetEnvironmentVariable("STUB_MACHINE");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine");

            List<string[]> items = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "xtu.txt")))
            {
                string[] fields = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 0 && fields[0] == kind)
                    items.Add(fields.Skip(1).ToArray());
            }
            return items;
        }

        internal static decimal Number(string text)
        {
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
