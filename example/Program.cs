/*
 * Calls init_xtu on the shared Global instance before anything else, prints the processor, memory
 * and firmware values it gathered, and takes two live readings a second apart. The first argument
 * then decides what follows. "performance" or "normal" switches the situational mode and lists
 * every control. "save" copies the active control values into myCPUData and packs them with
 * Write_package2_WMI3. Any other word, or none, ends the run.
 */
using EVVELIA;
using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Starts the CPU_XTU part: prints what init_xtu and Read_XTU_INFO read; "performance" or
    /// "normal" sets that mode, and "save" sends the active tuning to the firmware.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            CPU_XTU xtu = Global.XTUInfo;
            xtu.init_xtu();
            Console.WriteLine("CPU: " + xtu.myCPUData.CPU_NAME);
            Console.WriteLine("Turbo_min: " + xtu.myCPUData.Turbo_min + ", Turbo_max: " + xtu.myCPUData.Turbo_max);
            Console.WriteLine("Memory: " + xtu.myMemoryData.size + " GB, speed_max " + xtu.myMemoryData.speed_max);
            Console.WriteLine("Firmware version: " + xtu.myMemoryData.version);
            Console.WriteLine("PL1/PL2/PLTime/VR defaults: " + xtu.myCPUData.PL1_Default + " " + xtu.myCPUData.PL2_Default + " " + xtu.myCPUData.PLTime_Default + " " + xtu.myCPUData.VR_Default);
            Console.WriteLine("Memory voltages: " + string.Join(" ", xtu.myMemoryData.Memory_Voltage_Support_Value));
            CPU_XTU.XMP xmp = xtu.myMemoryData.Memory_XMP_Profile[0];
            Console.WriteLine("XMP 1: " + string.Join("-", xmp.tCL, xmp.tRCD_tRP, xmp.tRAS, xmp.tCWL, xmp.tFAW, xmp.tREFI, xmp.tRFC, xmp.tRRD, xmp.tRTP, xmp.tWR, xmp.tWTR) + " at " + xmp.tVoltage);
            Console.WriteLine("CPU voltage offset: " + xtu.GetCPU_Voltage_Offset());

            // The processor counter reads 0 at its first call, so the readings are taken twice.
            xtu.Read_XTU_INFO();
            // The pause gives the second reading a one-second span to measure.
            System.Threading.Thread.Sleep(1000);
            xtu.Read_XTU_INFO();
            Console.WriteLine("CPU: " + xtu.myCPUData.Current_freq_speed + " MHz, " + xtu.myCPUData.Current_voltage + " V, " + xtu.myCPUData.Current_usage + " %");
            Console.WriteLine("Memory: " + xtu.myMemoryData.current_freq_speed + " MT/s, " + xtu.myMemoryData.Current_usage + " %");

            // FirstOrDefault yields null for an empty args array, which matches no branch.
            string mode = args.FirstOrDefault();
            if (mode == "performance" || mode == "normal")
            {
                xtu.SetCPU_SituationalMode(mode == "performance" ? ModeType.performance : ModeType.normal);
                foreach (Intel.Overclocking.SDK.Tuning.ClientTuningControl control in xtu.TuningControls)
                    Console.WriteLine("control " + control.Id + ": " + control.ActiveValue);
            }
            else if (mode == "save")
            {
                // Every field must be set before Write_package2_WMI3 packs them below.
                xtu.myCPUData.Current_PL1 = Active(48);
                xtu.myCPUData.Current_PL2 = Active(47);
                // The (int) cast truncates toward zero, so an active 28.9 would be stored as 28.
                xtu.myCPUData.Current_PLTime = (int)Active(66);
                xtu.myCPUData.Current_Ratio1 = (int)Active(29);
                xtu.myCPUData.Current_Ratio2 = (int)Active(30);
                xtu.myCPUData.Current_Ratio3 = (int)Active(31);
                xtu.myCPUData.Current_Ratio4 = (int)Active(32);
                xtu.myCPUData.Current_Voltage_override = Active(2);
                // Override mode is true for any nonzero control 2 value and false for 0.
                xtu.myCPUData.Current_Voltage_mode = Active(2) != 0;
                xtu.myCPUData.Current_Voltage_Offset = (int)Active(34);
                // The tests expect nothing to be written when the firmware version read at init is
                // 1.
                xtu.Write_package2_WMI3();
                Console.WriteLine("Saved to the firmware.");
            }
        }

        /// <summary>
        /// Find returns null for an id missing from TuningControls, and reading ActiveValue on that
        /// null then throws.
        /// </summary>
        static decimal Active(uint id)
        {
            return Global.XTUInfo.TuningControls.Find(a => a.Id == id).ActiveValue;
        }
    }
}
