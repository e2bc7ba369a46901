// Stand-in for Intel's XTU SDK, not the SDK itself: the tuning controls of the processor
// simulated by xtu.txt, lines "control id default active max [reboot]".
using System.Collections.Generic;
using System.Linq;

namespace Intel.Overclocking.SDK.Tuning
{
    public interface ITuningLibrary
    {
        bool Tune(uint id, decimal value, out bool rebootRequired);
    }

    public class ClientTuningControl
    {
        public uint Id { get; internal set; }
        public decimal DefaultValue { get; internal set; }
        public decimal ActiveValue { get; internal set; }
        public bool RequiresReboot { get; internal set; }
        internal decimal MaxValue;

        public decimal GetMaxPossibleValue()
        {
            return MaxValue;
        }
    }

    public class TuningLibrary : ITuningLibrary
    {
        public static readonly TuningLibrary Instance = new TuningLibrary();

        private List<ClientTuningControl> controls = new List<ClientTuningControl>();

        /// <summary>
        /// Reads the controls from the file anew; Tune acts on the list handed out last.
        /// </summary>
        public List<ClientTuningControl> GetControls()
        {
            controls = SystemInfo.Items("control").Select(a => new ClientTuningControl
            {
                Id = uint.Parse(a[0]),
                DefaultValue = SystemInfo.Number(a[1]),
                ActiveValue = SystemInfo.Number(a[2]),
                MaxValue = SystemInfo.Number(a[3]),
                RequiresReboot = a.Length > 4 && a[4] == "reboot"
            }).ToList();
            return controls;
        }

        public bool Tune(uint id, decimal value, out bool rebootRequired)
        {
            ClientTuningControl control = controls.Find(a => a.Id == id);
            rebootRequired = control != null && control.RequiresReboot;
            if (control == null) return false;

            control.ActiveValue = value;
            return true;
        }
    }
}
