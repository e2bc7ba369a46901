// Stand-in for Intel's XTU SDK, not the SDK itself: the monitors of the processor simulated by
// xtu.txt, lines "monitor id value maximum".
using System.Collections.Generic;
using System.Linq;

namespace Intel.Overclocking.SDK.Monitoring
{
    public class ClientMonitor
    {
        public uint Id { get; internal set; }
        public decimal Maximum { get; internal set; }
    }

    public class MonitoringLibrary
    {
        public static readonly MonitoringLibrary Instance = new MonitoringLibrary();

        public List<ClientMonitor> GetMonitors()
        {
            return SystemInfo.Items("monitor").Select(a => new ClientMonitor { Id = uint.Parse(a[0]), Maximum = SystemInfo.Number(a[2]) }).ToList();
        }

        /// <summary>
        /// Read from the file at each call, as a sensor is; an absent monitor throws.
        /// </summary>
        public decimal GetValue(uint id)
        {
            return SystemInfo.Number(SystemInfo.Items("monitor").First(a => uint.Parse(a[0]) == id)[1]);
        }
    }
}
