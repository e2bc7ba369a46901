/*
 * Reads CPU and memory tuning state and writes it back, drawing on the Intel tuning library's
 * controls and monitors, two performance counters, and a firmware WMI method that returns a packed
 * byte buffer. init_xtu must run first. It creates the counters, loads the control and monitor
 * lists, fills in the memory and turbo figures, and then decodes the buffer into power-limit
 * defaults and XMP profiles, copying some of them to Global.features. After that, Read_XTU_INFO
 * refreshes the live readings, Write_package2_WMI3 packs the Current_* fields into a buffer for
 * another WMI method, and the Load_CPUOC methods push stored or default values through Write_XTU.
 */
using Intel.Overclocking.SDK.Tuning;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EVVELIA
{
    /// <summary>
    /// One instance holds all of this state. The Load_CPUOC methods reach their data through
    /// Global.XTUInfo rather than this, so they read whichever object is stored there.
    /// </summary>
    public class CPU_XTU
    {
 
        private List<ushort> VRAM_Voltage_List = new List<ushort>();
        public bool CPU_OC_Support = false;
        public bool XMP_Support = false;
 
        /// <summary>
        /// Mixes firmware defaults decoded from the GetXMP buffer with live readings from
        /// Read_XTU_INFO. The Current_PL1/PL2, ratio, voltage and PLTime members are inputs:
        /// callers set them before Write_package2_WMI3 packs them.
        /// </summary>
        public struct CPUData
        {
            /// <summary>
            /// Raw buffer units. Load_CPUOC_performance divides PL1, PL2 and PLTime defaults by
            /// 1000 before writing them to controls 48, 47 and 66.
            /// </summary>
            public uint PL1_Default;
            public uint PL2_Default;
            public uint voltage_offset;
            public uint PLTime_Default;
            public uint VR_Default;
            public string CPU_NAME;
            public string Current_voltage;
            public int Current_freq_speed;
            public int Current_Temp;
            public int Current_usage;
            public int Turbo_min;
            public int Turbo_max;
            public decimal Current_PL1;
            public decimal Current_PL2;
            public int Current_PLTime;
            public int Current_Ratio1;
            public int Current_Ratio2;
            public int Current_Ratio3;
            public int Current_Ratio4;
            public int Current_Ratio5;
            public int Current_Ratio6;
            public int Current_Ratio7;
            public int Current_Ratio8;
            public int Current_CacheRatio;
            public bool Current_Voltage_mode;
            public decimal Current_Voltage_override;
            public int Current_Voltage_Offset;
            public bool Cuttent_VRAuto;
            public decimal Cuttent_VR;
            public bool Init_SituationalMode;
        }
        public struct GarneliaMemory
        {
            public ulong Capacity;
            public string Manufacturer;
            public int Speed;
        }
        public struct MemoryData
        {
            /// <summary>
            /// A value of 1 makes Write_package2_WMI3 return without sending anything. It stays 0
            /// if the buffer read failed.
            /// </summary>
            public ushort version;  //API 版本
            public ushort Voltage_Uint;  //電壓單位
            public ushort Memory_Current_Voltage;
            public ushort Memory_Default_Voltage;
            /// <summary>
            /// Holds only the non-zero entries of the buffer's twelve voltage slots, so its count
            /// can be anywhere from 0 to 12.
            /// </summary>
            public List<ushort> Memory_Voltage_Support_Value;
            /// <summary>
            /// Has four entries after a successful buffer read and is null before one.
            /// </summary>
            public XMP[] Memory_XMP_Profile;//XMP 1~4時序
            /// <summary>
            /// Gigabytes as text with at most two decimals, derived from the megabyte total in
            /// GetMemoryInfo.
            /// </summary>
            public string size;
            public int speed_max;
            public int current_freq_speed;
            public int Current_usage;  // 記憶體使用率
        }
        /// <summary>
        /// Every member is decoded from a 16-bit little-endian field, so none exceeds 65535 even
        /// though each is uint.
        /// </summary>
        public struct XMP
        {
            public uint tCL;
            public uint tRCD_tRP;
            public uint tRAS;
            public uint tCWL;
            public uint tFAW;
            public uint tREFI;
            public uint tRFC;
            public uint tRRD;
            public uint tRTP;
            public uint tWR;
            public uint tWTR;
            public uint tVoltage;
        }

        HkeyTray.Model.ServiceInfo serviceInfo;
        public HkeyTray.Model.TuningInfo tuningInfo;
        public ITuningLibrary SetTuning;

        public List<Intel.Overclocking.SDK.Tuning.ClientTuningControl> TuningControls { get; set; }

        HkeyTray.Model.MonitorInfo monitor;
        public List<HkeyTray.Model.ServiceInfoData> ServiceInfo { get; set; }
        public List<Intel.Overclocking.SDK.Monitoring.ClientMonitor> MonitorControls { get; set; }
 
        /// <summary>
        /// Capacity is in megabytes and Speed is the highest module speed. Read_XTU_INFO uses
        /// Capacity as the denominator for memory usage.
        /// </summary>
        private GarneliaMemory MyGarneliaMemory;

        private System.Diagnostics.PerformanceCounter cpuCounter;
        private System.Diagnostics.PerformanceCounter ramCounter;

        /// <summary>
        /// Struct fields, so members can be assigned in place through them, as Load_CPUOC does via
        /// Global.XTUInfo.myCPUData. Changing a local copy would leave these fields untouched.
        /// </summary>
        public MemoryData myMemoryData;
        public CPUData myCPUData;
        
        /// <summary>
        /// Must run before Read_XTU_INFO, Write_XTU or the Load methods, since they use the
        /// counters, monitor, SetTuning and TuningControls set here.
        /// </summary>
        public void init_xtu() {

            InitialiseCPUCounter();
            InitializeRAMCounter();
 
            SetTuning = TuningLibrary.Instance;

            // Loads the control, monitor and memory data before the buffer read, so the turbo and
            // memory-speed figures exist even if the WMI call fails.
            Loaded_xtu();
            // Runs last. It sets the PL defaults and myMemoryData.version that Write_package2_WMI3
            // and Load_CPUOC_performance later rely on.
            Read_package_WMI18();
        }

        private void InitialiseCPUCounter()
        {
            // The final true opens the counter read-only. Because it is a rate, the first
            // NextValue after creation returns 0, and later calls measure the interval since the
            // previous call.
            cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total", true);
        }

        private void InitializeRAMCounter()
        {
            // Reports free physical memory in megabytes, the same unit as
            // MyGarneliaMemory.Capacity, so Read_XTU_INFO can subtract the two directly.
            ramCounter = new System.Diagnostics.PerformanceCounter("Memory", "Available MBytes", true);
        }

        private void Loaded_xtu()
        {
            serviceInfo = new HkeyTray.Model.ServiceInfo();
            // ServiceInfo[0] below throws if the list is empty, and nothing in this method or
            // init_xtu catches it.
            ServiceInfo = serviceInfo.GetServiceInfoList();

            //CPU Name
            myCPUData.CPU_NAME = ServiceInfo[0].Data;

            tuningInfo = new HkeyTray.Model.TuningInfo();
            // Get_First_INFO, Write_XTU and GetCPU_Voltage_Offset all look controls up in this
            // list by Id.
            TuningControls = tuningInfo.GetAvailableControls();

             
            //Memory 
            GetMemoryInfo();

            monitor = new HkeyTray.Model.MonitorInfo();
            MonitorControls = monitor.GetAvailableMonitors();


            // Must follow GetMemoryInfo and the monitor load, because Get_First_INFO reads
            // MonitorControls and falls back to MyGarneliaMemory.Speed.
            Get_First_INFO();
        }

        /// <summary>
        /// WMI(GetXMP)0x18
        /// </summary>
        /// <returns></returns>
        private void Read_package_WMI18()
        {
            uint xmp_voltage = 0;
            try
            {
                System.Management.ManagementObject WMI_Object = new System.Management.ManagementObject("root\\WMI", "GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'", null);
                // GetXMP takes no input. Its output holds a Data object whose bytes property is
                // the packed buffer decoded below.
                System.Management.ManagementBaseObject GetXMP = WMI_Object.InvokeMethod("GetXMP", null, null);

                System.Management.ManagementBaseObject data = (System.Management.ManagementBaseObject)GetXMP["Data"];
                // Multi-byte fields are little-endian: the byte at the lowest offset is least
                // significant. For example, bytes 8 to 11 of C8 AF 00 00 give 0xAFC8 = 45000 for
                // PL1. The reads go up to offset 224, so a shorter buffer throws and the catch
                // leaves the remaining fields unchanged.
                byte[] XMP_Buffer = (byte[])data.GetPropertyValue("bytes");

                // 00  01 00 Version
                myMemoryData.version = (ushort)((XMP_Buffer[1] << 8) + XMP_Buffer[0]);

                // 08 09 0A 0B PL1 Default
                myCPUData.PL1_Default = (uint)(XMP_Buffer[11] << 24) + (UInt32)(XMP_Buffer[10] << 16) + (UInt32)(XMP_Buffer[9] << 8) + XMP_Buffer[8];
                // Convert.ToInt32 throws OverflowException for values above int.MaxValue. The
                // catch absorbs it, and every field after this one is left undecoded.
                Global.features.PL1_Default = Convert.ToInt32(myCPUData.PL1_Default);

                // 0C 0D 0E 0F PL2 Default
                myCPUData.PL2_Default = (uint)((XMP_Buffer[15] << 24) + (XMP_Buffer[14] << 16) + (XMP_Buffer[13] << 8) + XMP_Buffer[12]);
                Global.features.PL2_Default = Convert.ToInt32(myCPUData.PL2_Default);

                // 10 11 Voltage Unit 
                myMemoryData.Voltage_Uint = (ushort)((XMP_Buffer[17] << 8) + XMP_Buffer[16]);

                // 12  13 voltage mode  1:auto 0:manual
                myMemoryData.Memory_Current_Voltage = (ushort)((XMP_Buffer[19] << 8) + XMP_Buffer[18]);

                // 14  15 VRAM Default value  
                myMemoryData.Memory_Default_Voltage = (ushort)((XMP_Buffer[21] << 8) + XMP_Buffer[20]);

                // A new list on each call, so repeated reads replace the values instead of
                // appending to them.
                myMemoryData.Memory_Voltage_Support_Value = new List<ushort>();
                // Offsets 22, 24 … 44 give twelve two-byte slots ending at byte 45. Zero slots are
                // dropped, so list positions do not map back to slot numbers.
                for (int i = 22; i < 46; i += 2)
                {
                    ushort voltage = (ushort)((XMP_Buffer[i + 1] << 8) + XMP_Buffer[i]);
                    if(voltage!=0)
                        myMemoryData.Memory_Voltage_Support_Value.Add(voltage);
                }

                // A struct array, so the element assignments below update the elements in place.
                myMemoryData.Memory_XMP_Profile = new XMP[4];
                // Profile starts are 32 bytes apart. Each profile reads twelve two-byte fields (24
                // bytes) from j to j+23, and bytes j+24 to j+31 are not read.
                int[] timing_row = { 48, 80, 112, 144 };

                for (int i = 0; i < 4; i++)
                {
                    int j = timing_row[i];
                    myMemoryData.Memory_XMP_Profile[i].tCL = (ushort)((XMP_Buffer[j + 1] << 8) + XMP_Buffer[j]);
                    myMemoryData.Memory_XMP_Profile[i].tRCD_tRP = (ushort)((XMP_Buffer[j + 3] << 8) + XMP_Buffer[j + 2]);
                    myMemoryData.Memory_XMP_Profile[i].tRAS = (ushort)((XMP_Buffer[j + 5] << 8) + XMP_Buffer[j + 4]);
                    myMemoryData.Memory_XMP_Profile[i].tCWL = (ushort)((XMP_Buffer[j + 7] << 8) + XMP_Buffer[j + 6]);
                    myMemoryData.Memory_XMP_Profile[i].tFAW = (ushort)((XMP_Buffer[j + 9] << 8) + XMP_Buffer[j + 8]);
                    myMemoryData.Memory_XMP_Profile[i].tREFI = (ushort)((XMP_Buffer[j + 11] << 8) + XMP_Buffer[j + 10]);
                    myMemoryData.Memory_XMP_Profile[i].tRFC = (ushort)((XMP_Buffer[j + 13] << 8) + XMP_Buffer[j + 12]);
                    myMemoryData.Memory_XMP_Profile[i].tRRD = (ushort)((XMP_Buffer[j + 15] << 8) + XMP_Buffer[j + 14]);
                    myMemoryData.Memory_XMP_Profile[i].tRTP = (ushort)((XMP_Buffer[j + 17] << 8) + XMP_Buffer[j + 16]);
                    myMemoryData.Memory_XMP_Profile[i].tWR = (ushort)((XMP_Buffer[j + 19] << 8) + XMP_Buffer[j + 18]);
                    myMemoryData.Memory_XMP_Profile[i].tWTR = (ushort)((XMP_Buffer[j + 21] << 8) + XMP_Buffer[j + 20]);
                    // xmp_voltage is reused across iterations but reassigned first each time, so
                    // no value leaks from one profile to the next.
                    xmp_voltage = (ushort)((XMP_Buffer[j + 23] << 8) + XMP_Buffer[j + 22]);
                    // A zero voltage field becomes 1200 in tVoltage, so every profile carries a
                    // non-zero voltage.
                    if (xmp_voltage == 0) xmp_voltage = 1200;
                    myMemoryData.Memory_XMP_Profile[i].tVoltage = xmp_voltage;
                }

                //176:CPU offset
                myCPUData.voltage_offset = ((UInt32)XMP_Buffer[177]) << 8 | ((UInt32)XMP_Buffer[176]);

                //219 220:PLTime Support
                myCPUData.PLTime_Default = (uint)(XMP_Buffer[220] << 8) + (UInt32)(XMP_Buffer[219]);
                // Reached only if every earlier field decoded without throwing. Otherwise this
                // copy and the VR copy are skipped, and Global.features keeps its earlier values.
                Global.features.PLTime_Default = Convert.ToInt32(myCPUData.PLTime_Default);

                // 221 222 223 224:VR Default
                myCPUData.VR_Default = (uint)((XMP_Buffer[224] << 24) + (XMP_Buffer[223] << 16) + (XMP_Buffer[222] << 8) + XMP_Buffer[221]);
                // An (int) cast is unchecked by default, so a value above int.MaxValue wraps to a
                // negative number instead of throwing like the Convert.ToInt32 calls above.
                Global.features.VR_Default = (int)myCPUData.VR_Default;
            }
            catch
            {
            }
        }

        /// <summary>
        /// WMI(XMP)0x52
        /// </summary>
        /// <returns></returns>
        public void Write_package2_WMI3()
        {
            // Skips the write entirely when the buffer reported version 1. A version of 0, from a
            // failed read, still proceeds.
            if (myMemoryData.version == 1) return;

            try
            {
                int x = 0;
                System.Management.ManagementObject WMI_Object = new System.Management.ManagementObject("root\\WMI", "GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'", null);
                // The parameter object must come from GetMethodParameters so its Bytes property
                // can be set before InvokeMethod.
                System.Management.ManagementBaseObject Package2_Params = WMI_Object.GetMethodParameters("Package2");
                // Starts zeroed. Only offsets 192 to 218 are filled below, so every other byte,
                // including 204 to 207, is sent as 0.
                byte[] XMP_Buffer = new byte[255];

                // Scaled by 1000 and truncated. For example, 45.5 gives 45500 = 0xB1BC, stored as
                // 192 = 0xBC, 193 = 0xB1, 194 = 0, 195 = 0. A value of 45.5004 gives the same
                // bytes.
                x = (int)(myCPUData.Current_PL1 * 1000);
                XMP_Buffer[192] = Convert.ToByte(x & 0xff);
                XMP_Buffer[193] = Convert.ToByte((x >> 8) & 0xff);
                XMP_Buffer[194] = Convert.ToByte((x >> 16) & 0xff);
                XMP_Buffer[195] = Convert.ToByte((x >> 24) & 0xff);
                // The byte after each four-byte limit is set to 1 whatever the value, and the same
                // happens at 201 for PL2.
                XMP_Buffer[196] = 1;

                x = (int)(myCPUData.Current_PL2 * 1000);
                XMP_Buffer[197] = Convert.ToByte(x & 0xff);
                XMP_Buffer[198] = Convert.ToByte((x >> 8) & 0xff);
                XMP_Buffer[199] = Convert.ToByte((x >> 16) & 0xff);
                XMP_Buffer[200] = Convert.ToByte((x >> 24) & 0xff);
                XMP_Buffer[201] = 1;

                // Only the low 16 bits are stored. For example, 70000 is written as 70000 & 0xFFFF
                // = 4464.
                x = myCPUData.Current_PLTime;
                XMP_Buffer[202] = Convert.ToByte(x & 0xff);
                XMP_Buffer[203] = Convert.ToByte((x >> 8) & 0xff);

                // Convert.ToByte throws OverflowException for any ratio outside 0 to 255. The
                // catch then absorbs it and nothing is sent. Ratios 5 to 8 are not part of this
                // buffer.
                XMP_Buffer[208] = Convert.ToByte(myCPUData.Current_Ratio1);
                XMP_Buffer[209] = Convert.ToByte(myCPUData.Current_Ratio2);
                XMP_Buffer[210] = Convert.ToByte(myCPUData.Current_Ratio3);
                XMP_Buffer[211] = Convert.ToByte(myCPUData.Current_Ratio4);
                XMP_Buffer[212] = Convert.ToByte(myCPUData.Current_CacheRatio);
                // Byte 213 records the mode. The override value at 214 and 215 is filled only when
                // the mode is true, and is zeroed otherwise.
                if (myCPUData.Current_Voltage_mode)
                {
                    XMP_Buffer[213] = 1;
                    // For example, 1.25 × 1000 = 1250 = 0x04E2, so 214 = 0xE2 and 215 = 0x04.
                    x = (int)(myCPUData.Current_Voltage_override * 1000);
                    XMP_Buffer[214] = Convert.ToByte(x & 0xff);
                    XMP_Buffer[215] = Convert.ToByte((x >> 8) & 0xff);

                    // The offset is stored as sign and magnitude: byte 218 is the sign flag and
                    // 216 and 217 hold the absolute value. For example, -50 gives 218 = 1, 216 =
                    // 0x32, 217 = 0.
                    x = myCPUData.Current_Voltage_Offset;
                    if (x >= 0)
                    {
                        XMP_Buffer[218] = 0;
                        XMP_Buffer[216] = Convert.ToByte(x & 0xff);
                        XMP_Buffer[217] = Convert.ToByte((x >> 8) & 0xff);
                    }
                    else
                    {
                        XMP_Buffer[218] = 1;
                        x *= -1;
                        XMP_Buffer[216] = Convert.ToByte(x & 0xff);
                        XMP_Buffer[217] = Convert.ToByte((x >> 8) & 0xff);
                    }
                }
                else
                {
                    // In this branch the offset is still written with the same sign and magnitude
                    // scheme, so it is sent whichever mode is chosen.
                    XMP_Buffer[213] = 0;
                    XMP_Buffer[214] = 0;
                    XMP_Buffer[215] = 0;

                    x = myCPUData.Current_Voltage_Offset;
                    if (x >= 0)
                    {
                        XMP_Buffer[218] = 0;
                        XMP_Buffer[216] = Convert.ToByte(x & 0xff);
                        XMP_Buffer[217] = Convert.ToByte((x >> 8) & 0xff);
                    }
                    else
                    {
                        XMP_Buffer[218] = 1;
                        x *= -1;
                        XMP_Buffer[216] = Convert.ToByte(x & 0xff);
                        XMP_Buffer[217] = Convert.ToByte((x >> 8) & 0xff);
                    }
                }

                //儲存 特殊部分
                Package2_Params["Bytes"] = XMP_Buffer;
                // Any WMI failure here is absorbed by the catch, and the caller receives no signal
                // that the write did not happen.
                WMI_Object.InvokeMethod("Package2", Package2_Params, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sums the counted modules into MyGarneliaMemory and myMemoryData.size. It runs during
        /// Loaded_xtu, before Get_First_INFO needs the speed fallback.
        /// </summary>
        private void GetMemoryInfo()
        {
            ulong total_size = 0;
            // Reset so the maximum below is found afresh, and so the speed is 0 if nothing
            // matches.
            MyGarneliaMemory.Speed = 0;
            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory");

                foreach (System.Management.ManagementObject mo in searcher.Get())
                {
                    // Only modules whose FormFactor is 12 are counted. The cast throws if the
                    // property is null or not a ushort, and the catch then keeps the total
                    // gathered so far.
                    if ((ushort)mo["FormFactor"] == 12)  //Physical Memory Form Factor
                    {
                        ulong module_size = (ulong)mo["Capacity"];
                        // Bytes to megabytes. For example, 8589934592 becomes 8192.
                        module_size = module_size / 1048576;
                        total_size = total_size + module_size;

                        // Overwritten for each counted module, so it ends up holding the last
                        // module's manufacturer.
                        MyGarneliaMemory.Manufacturer = (string)mo["Manufacturer"]; //厂房                         
                        int Speed = Convert.ToInt32(mo["Speed"]);
                        // Keeps the highest speed among the counted modules.
                        if (Speed >= MyGarneliaMemory.Speed)
                            MyGarneliaMemory.Speed = Speed;    //频率
                    }
                }
            }
            catch
            {
            }
            // Stays 0 when no module counts, and Read_XTU_INFO then shows a usage of 0.
            MyGarneliaMemory.Capacity = total_size;
            // Assigned after the catch, so a partial sum still counts. For example, 12192 MB gives
            // 11.90625, which rounds to "11.91", while 16384 gives "16" and 0 gives "0".
            myMemoryData.size = Math.Round((double)total_size / 1024, 2).ToString("#0.##");
    
        }

        private void Get_First_INFO()
        {
            // Everything starts at 0. When a control is missing, the products below become 0
            // instead of throwing.
            decimal turboratio = 0, BClock=0, maxratio = 0, defaultratio = 0, activeratio = 0; //倍頻/Turbo Boost Max

            //先抓cpu info  倍頻
            if (TuningControls.Find(x => x.Id == 0) != null)
            {
                BClock = TuningControls.Find(x => x.Id == 0).ActiveValue;
            }

            if (TuningControls.Find(x => x.Id == 1) != null)
            {
                turboratio = TuningControls.Find(x => x.Id == 1).ActiveValue;
            }
            // Control 29 supplies the default ratio used for Turbo_max. Convert.ToInt16 rounds a
            // decimal to the nearest integer, with ties going to the even value.
            if (TuningControls.Find(x => x.Id == 29) != null)
            {
                maxratio = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).GetMaxPossibleValue());
                defaultratio = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).DefaultValue);
                activeratio = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).ActiveValue);
            }

            // For example, a ratio of 8 with a BClock of 100 gives 800. Math.Round on a decimal
            // sends midpoints to the even value.
            myCPUData.Turbo_min = (int)Math.Round(turboratio * BClock, 0);
            // Uses the default, not the active, ratio of control 29. For example, 45 × 100 gives
            // 4500.
            myCPUData.Turbo_max = (int)Math.Round(defaultratio * BClock);

            //抓取 memory speed max 
            if (MonitorControls.Find(x => x.Id == 17) != null)
            {
                // Prefers the Maximum of monitor 17. When that monitor is absent, it falls back to
                // the highest module speed found by GetMemoryInfo.
                myMemoryData.speed_max = (int)MonitorControls.Find(x => x.Id == 17).Maximum;
            }
            else
            {
                myMemoryData.speed_max = MyGarneliaMemory.Speed;
            }

         }

        /// <summary>
        /// Read CPU - CPU SPEED, RAM UTILIZATION
        /// </summary>
        public void Read_XTU_INFO()
        {
            //cpu speed

            decimal monitor_value = Convert.ToDecimal(monitor.GetMonitorValue(5));
            // Rounded to two places, then scaled by 1000. For example, 3.4567 becomes "3.46" and
            // then 3460. Going through a string makes the parse depend on the current culture's
            // decimal separator.
            string cpu_speed = Math.Round(monitor_value, 2).ToString("#0.###");
            myCPUData.Current_freq_speed = (int)(Convert.ToDouble(cpu_speed) * 1000);

            ////cpu Voltage
            monitor_value = Convert.ToDecimal(monitor.GetMonitorValue(2768240644));
            // Rounded to four decimals. The format allows five digits, but at most four are
            // present after rounding.
            myCPUData.Current_voltage = Math.Round(monitor_value, 4).ToString("#0.#####");

            //cpu utilization
            string cpuPercentage = Convert.ToInt32(cpuCounter.NextValue()).ToString();
            // The first call after InitialiseCPUCounter reads 0. Convert.ToInt32 rounds the float
            // value to the nearest integer, with ties going to the even value.
            myCPUData.Current_usage =  Convert.ToInt16(cpuPercentage);

            //memory speed  speed才是真正的頻率  clock只能看出頻率
            monitor_value = Convert.ToDecimal(monitor.GetMonitorValue(17));
            string mem_speed = Math.Round(monitor_value, 0).ToString("#0.###");
            // Rounded to a whole number before the cast. For example, 2666.6 becomes 2667.
            myMemoryData.current_freq_speed = (int)Convert.ToDouble(mem_speed);

            //memory utilization
            ulong available = (ulong)ramCounter.NextValue();
            // Clamped at 0 because the values are unsigned. When available memory is greater than
            // or equal to Capacity, subtracting would wrap to a huge number.
            ulong used_memory = MyGarneliaMemory.Capacity > available ? MyGarneliaMemory.Capacity - available : 0;
            // Both operands are megabytes, and integer division truncates. For example, 16384
            // total and 6144 available give 10240 used, which is 62%. With no module counted,
            // the usage is 0.
            myMemoryData.Current_usage = used_memory == 0 ? 0 : (int) (100 * used_memory / MyGarneliaMemory.Capacity);
        }

        /// <summary>
        /// XTU SetTune()
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Write_XTU(uint ID, decimal value)
        {
            bool rebootRequired=false;
            // ID must be in TuningControls. Otherwise Find returns null and this line throws
            // NullReferenceException, which the caller must absorb, as the Load methods do.
            rebootRequired = TuningControls.Find(x => x.Id == ID).RequiresReboot;
            // Returns the library's success result. The out argument is refilled by Tune.
            return SetTuning.Tune(ID, value, out rebootRequired);
        }

        /// <summary>
        /// Get CPU Voltage Offset
        /// </summary>
        /// <returns></returns>
        public int GetCPU_Voltage_Offset()
        {
            // Throws if control 34 is absent. The cast truncates toward zero, so -49.6 becomes
            // -49.
            return (int)TuningControls.Find(y => y.Id == 34).ActiveValue;
        }

        /// <summary>
        /// performance/default
        /// </summary>
        /// <param name="mode"></param>
        public void SetCPU_SituationalMode(ModeType mode)
        {
            // Any mode other than performance falls through to the defaults.
            if (mode == ModeType.performance)
            {
                Load_CPUOC_performance();
            }
            else
            {
                Load_CPUOC_Default();
            }
        }

        /// <summary>
        /// For each control that exists, compares its active value with the value to apply and
        /// writes only when they differ, logging each write in x. Ratios and VR are skipped when no
        /// registry value exists. The power limits fall back to firmware defaults, and the voltage
        /// settings come from Global.features.
        /// </summary>
        public void Load_CPUOC_performance()
        {
            try
            {
                
                // Collects one "name=value" line per write and is logged only if the whole block
                // completes.
                string x = "";

                decimal current, registresetting;
                current = 0;
                registresetting = 0;
                // "null" is a sentinel string, not a null reference. A stored value that is
                // literally "null" is also treated as missing.
                String value2 = "null";

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 29) != null)//Ratio1  618
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 29).ActiveValue;
                    // Registry.GetValue returns null when the key itself is absent, which counts
                    // as missing too.
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio1", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        // Convert.ToDecimal parses using the current culture. A non-numeric value
                        // throws, and the catch then skips all remaining controls, the
                        // Init_SituationalMode flag and the log.
                        registresetting = Convert.ToDecimal(value2);
                        // Writing only on a difference avoids re-tuning controls that already hold
                        // the stored value. The same check repeats for each control below.
                        if (current != registresetting) { Write_XTU(29, registresetting); x = x + "Ratio1=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 30) != null)//Ratio2  619
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 30).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio2", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(30, registresetting); x = x + "Ratio2=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 31) != null)//Ratio3  620
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 31).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio3", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(31, registresetting); x = x + "Ratio3=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 32) != null)//Ratio4  621
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 32).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio4", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(32, registresetting); x = x + "Ratio4=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 42) != null)//Ratio5  631
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 42).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio5", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(42, registresetting); x = x + "Ratio5=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 43) != null)//Ratio6  632
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 43).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio6", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(43, registresetting); x = x + "Ratio6=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 96) != null)//Ratio7  645
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 96).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio7", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(96, registresetting); x = x + "Ratio7=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 97) != null)//Ratio8  646
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 97).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "Ratio8", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(97, registresetting); x = x + "Ratio8=" + registresetting + "\n"; }
                    }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 102) != null)//VR  285
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 102).ActiveValue;
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "VR", "null") ?? "null").ToString();
                    if (value2 != "null")
                    {
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(102, registresetting); x = x + "VR limit=" + registresetting + "\n"; }
                    }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 34) != null)//616 CPU Voltage Offset
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 34).ActiveValue;
                    // Taken from Global.features rather than the registry, so it is applied
                    // whenever it differs from the active value.
                    registresetting = Global.features.Voltage_Offset;

                    if (current != registresetting) { Write_XTU(34, registresetting); x = x + "voltage offset=" + registresetting + "\n"; }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 2) != null)//606 CPU Voltage Override
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 2).ActiveValue;
                    // Cast to decimal so the comparison with the control's decimal ActiveValue is
                    // exact.
                    registresetting = (decimal)Global.features.Voltage_Override;

                    if (current != registresetting) { Write_XTU(2, registresetting); x = x + "voltage override=" + registresetting + "\n"; }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 48) != null)//535 PL1
                {
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "PL1", "null") ?? "null").ToString();
                    if (value2 == "null")
                    {
                        // With no stored PL1, the firmware default is written without comparing it
                        // to the active value. For example, 45000 becomes 45. If the buffer read
                        // failed, the default is 0, so 0 is written.
                        current = (decimal)Global.XTUInfo.myCPUData.PL1_Default / 1000;
                        Write_XTU(48, current);
                        x = x + "PL1=" + current + "\n";
                    }
                    else
                    {
                        current = Global.XTUInfo.TuningControls.Find(a => a.Id == 48).ActiveValue;
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(48, registresetting); x = x + "PL1=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 66) != null)//537 PL time
                {
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "PLTime", "null") ?? "null").ToString();

                    if (value2 == "null")
                    {
                        // Same fallback as PL1, dividing the two-byte PLTime default by 1000.
                        current = (decimal)Global.XTUInfo.myCPUData.PLTime_Default / 1000;
                        Write_XTU(66, current);
                        x = x + "PLTime=" + current + "\n";
                    }
                    else
                    {
                        current = Global.XTUInfo.TuningControls.Find(a => a.Id == 66).ActiveValue;
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(66, registresetting); x = x + "PLTime=" + registresetting + "\n"; }
                    }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 47) != null)//534 PL2
                {
                    value2 = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\ControlCenter2.0\XTUInfo", "PL2", "null") ?? "null").ToString();

                    if (value2 == "null")
                    {
                        // Same fallback as PL1. PL2 is applied after PL1 and PLTime in this
                        // method.
                        current = (decimal)Global.XTUInfo.myCPUData.PL2_Default / 1000;
                        Write_XTU(47, current);
                        x = x + "PL2=" + current + "\n";
                    }
                    else
                    {
                        current = Global.XTUInfo.TuningControls.Find(a => a.Id == 47).ActiveValue;
                        registresetting = Convert.ToDecimal(value2);
                        if (current != registresetting) { Write_XTU(47, registresetting); x = x + "PL2=" + registresetting + "\n"; }
                    }
                }

                // Set only when every step above ran without throwing.
                Global.XTUInfo.myCPUData.Init_SituationalMode = true;

                DebugLog.WriteDbgLog2Outlog("Load_CPUOC_performance \n" + x);
            }
            catch
            {
            }
            // Outside the try, so this message is sent even when applying the settings failed
            // partway. Load_CPUOC_Default sends no such message.
            Global.features.SendMessageToCC(2,1, new byte[] { 0x0f, 0, 0, 0 } );   // 啟動performance mode
        }

        /// <summary>
        /// Returns eleven controls (ratios 1 to 8, VR, voltage offset and override) to their
        /// library DefaultValue, writing only those that differ. Power-limit controls 48, 66 and 47
        /// are left as they are.
        /// </summary>
        public void Load_CPUOC_Default()
        {
            try
            {
                string x = "";

                decimal current, registresetting;
                current = 0;
                registresetting = 0;

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 29) != null)//Ratio1  618
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 29).ActiveValue;
                    // Both values come from the same control object, so no registry or firmware
                    // data takes part in this reset.
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 29).DefaultValue;

                    if (current != registresetting) { Write_XTU(29, registresetting); x = x + "Ratio1=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 30) != null)//Ratio2  619
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 30).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 30).DefaultValue;

                    if (current != registresetting) { Write_XTU(30, registresetting); x = x + "Ratio2=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 31) != null)//Ratio3  620
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 31).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 31).DefaultValue;

                    if (current != registresetting) { Write_XTU(31, registresetting); x = x + "Ratio3=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 32) != null)//Ratio4  621
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 32).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 32).DefaultValue;

                    if (current != registresetting) { Write_XTU(32, registresetting); x = x + "Ratio4=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 42) != null)//Ratio5  631
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 42).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 42).DefaultValue;

                    if (current != registresetting) { Write_XTU(42, registresetting); x = x + "Ratio5=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 43) != null)//Ratio6  632
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 43).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 43).DefaultValue;

                    if (current != registresetting) { Write_XTU(43, registresetting); x = x + "Ratio6=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 96) != null)//Ratio7  645
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 96).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 96).DefaultValue;

                    if (current != registresetting) { Write_XTU(96, registresetting); x = x + "Ratio7=" + registresetting + "\n"; }
                }
                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 97) != null)//Ratio8  646
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 97).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 97).DefaultValue;

                    if (current != registresetting) { Write_XTU(97, registresetting); x = x + "Ratio8=" + registresetting + "\n"; }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 102) != null)//VR  285
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 102).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 102).DefaultValue;

                    if (current != registresetting) { Write_XTU(102, registresetting); x = x + "VR limit=" + registresetting + "\n"; }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 34) != null)//616 CPU Voltage Offset
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 34).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 34).DefaultValue;

                    if (current != registresetting) { Write_XTU(34, registresetting); x = x + "voltage offsett=" + registresetting + "\n"; }
                }

                if (Global.XTUInfo.TuningControls.Find(a => a.Id == 2) != null)//606 CPU Voltage Override
                {
                    current = Global.XTUInfo.TuningControls.Find(a => a.Id == 2).ActiveValue;
                    registresetting = Global.XTUInfo.TuningControls.Find(a => a.Id == 2).DefaultValue;

                    if (current != registresetting) { Write_XTU(2, registresetting); x = x + "voltage override=" + registresetting + "\n"; }
                }
                // Set only if every reset above completed. An exception from Write_XTU or a lookup
                // leaves it unchanged.
                Global.XTUInfo.myCPUData.Init_SituationalMode = true;

                DebugLog.WriteDbgLog2Outlog("Load_CPUOC_Default \n" + x);
            }
            catch
            {
            }
        }
  
    }
}
