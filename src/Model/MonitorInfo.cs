/*
 * Passes monitor queries straight to the MonitoringLibrary singleton: the list of monitors, or the
 * current value of one monitor by id.
 */
using Intel.Overclocking.SDK.Monitoring;
using System.Collections.Generic;

namespace HkeyTray.Model
{
    public class MonitorInfo
    {
        public List<ClientMonitor> GetAvailableMonitors()
        {
            return MonitoringLibrary.Instance.GetMonitors();
        }

        public decimal GetMonitorValue(uint id)
        {
            return MonitoringLibrary.Instance.GetValue(id);
        }
    }
}
