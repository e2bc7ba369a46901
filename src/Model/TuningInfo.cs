/*
 * Forwards to TuningLibrary.Instance.GetControls to list the tuning controls the library offers.
 */
using Intel.Overclocking.SDK.Tuning;
using System.Collections.Generic;

namespace HkeyTray.Model
{
    public class TuningInfo
    {
        public List<ClientTuningControl> GetAvailableControls()
        {
            return TuningLibrary.Instance.GetControls();
        }
    }
}
