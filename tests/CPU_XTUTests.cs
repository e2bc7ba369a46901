/*
 * Checks CPU_XTU against the files of the machine folder beside the test binary. Each test calls
 * Init to rerun init_xtu on the one Global instance. It then checks what was read, or makes one
 * call and inspects the tuning controls, outlog.txt, the pipe message or the Package2 buffer file.
 * STUB_MACHINE, the saved-settings registry key and Global.features are put back in finally
 * blocks.
 */
using EVVELIA;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// Global is one state for the whole program, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CPU_XTUTests
    {
        /// <summary>
        /// Default machine folder, used whenever STUB_MACHINE is unset. The memory test copies it
        /// before editing any file, and the firmware test deletes the buffer it writes here.
        /// </summary>
        static readonly string Machine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine");
        /// <summary>
        /// Same path DebugLog appends to. Tests delete it before acting, so its text then holds
        /// only that call's lines.
        /// </summary>
        static readonly string Outlog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlog.txt");
        const string SavedSettings = @"Software\ControlCenter2.0\XTUInfo";

        /// <summary>
        /// Rerunning init_xtu in every test makes it read whichever machine folder is current at
        /// that moment, such as the copy that STUB_MACHINE names.
        /// </summary>
        static CPU_XTU Init()
        {
            Global.XTUInfo.init_xtu();
            return Global.XTUInfo;
        }

        static decimal Active(uint id)
        {
            return Global.XTUInfo.TuningControls.Find(a => a.Id == id).ActiveValue;
        }

        [Fact]
        public void Init_ReadsNameTurboAndSpeedMax()
        {
            CPU_XTU xtu = Init();

            Assert.Equal("Intel(R) Core(TM) i7-10875H CPU @ 2.30GHz", xtu.myCPUData.CPU_NAME);
            Assert.Equal(4600, xtu.myCPUData.Turbo_min);   // ratio 46 x bclock 100
            Assert.Equal(5100, xtu.myCPUData.Turbo_max);   // control 29's default 51 x bclock 100
            // The next test gets 2933 once monitor 17 is gone, so speed_max follows monitor 17
            // when xtu.txt has one.
            Assert.Equal(3200, xtu.myMemoryData.speed_max);
        }

        [Fact]
        public void Init_Memory_CountsFormFactor12_AndFallsBackWithoutMonitor17_OrShowsNoUsageWithoutModules()
        {
            string folder = Path.Combine(Path.GetTempPath(), "machine-no17");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Machine))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            // The trailing space keeps a line such as "monitor 170 ..." from matching, so only
            // monitor 17 is dropped.
            File.WriteAllLines(Path.Combine(folder, "xtu.txt"), File.ReadAllLines(Path.Combine(Machine, "xtu.txt")).Where(a => !a.StartsWith("monitor 17 ")));
            // SystemInfo and the WMI readers read this variable on each call, so everything after
            // this line reads the temp copy.
            Environment.SetEnvironmentVariable("STUB_MACHINE", folder);
            try
            {
                CPU_XTU xtu = Init();

                Assert.Equal("16", xtu.myMemoryData.size);
                Assert.Equal(2933, xtu.myMemoryData.speed_max);

                // Restoring the full xtu.txt leaves the module rows as the only change for the
                // second half of the test.
                File.Copy(Path.Combine(Machine, "xtu.txt"), Path.Combine(folder, "xtu.txt"), true);
                // Dropping every row whose first field is 12 leaves no counted module, and memory
                // usage is then expected to read 0.
                File.WriteAllLines(Path.Combine(folder, "Win32_PhysicalMemory.txt"), File.ReadAllLines(Path.Combine(Machine, "Win32_PhysicalMemory.txt")).Where(a => !a.StartsWith("12 ")));
                xtu = Init();
                xtu.Read_XTU_INFO();
                Assert.Equal(0, xtu.myMemoryData.Current_usage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_MACHINE", null);
            }
        }

        [Fact]
        public void Init_ReadsFirmwareBuffer()
        {
            CPU_XTU xtu = Init();

            Assert.Equal(2, xtu.myMemoryData.version);
            // myCPUData holds these defaults as uint and Global.features holds them as int, so
            // each expected array is typed to match.
            Assert.Equal(new uint[] { 41500, 115000, 28000, 140000 }, new[] { xtu.myCPUData.PL1_Default, xtu.myCPUData.PL2_Default, xtu.myCPUData.PLTime_Default, xtu.myCPUData.VR_Default });
            Assert.Equal(new[] { 41500, 115000, 28000, 140000 }, new[] { Global.features.PL1_Default, Global.features.PL2_Default, Global.features.PLTime_Default, Global.features.VR_Default });
            Assert.Equal(new[] { 10, 1200, 1200 }, new int[] { xtu.myMemoryData.Voltage_Uint, xtu.myMemoryData.Memory_Current_Voltage, xtu.myMemoryData.Memory_Default_Voltage });
            Assert.Equal(new ushort[] { 1100, 1150, 1200, 1250, 1300, 1350 }, xtu.myMemoryData.Memory_Voltage_Support_Value);
            CPU_XTU.XMP xmp = xtu.myMemoryData.Memory_XMP_Profile[1];
            Assert.Equal(new uint[] { 18, 19, 39, 16, 28, 11700, 630, 5, 11, 22, 11, 1350 }, new[] { xmp.tCL, xmp.tRCD_tRP, xmp.tRAS, xmp.tCWL, xmp.tFAW, xmp.tREFI, xmp.tRFC, xmp.tRRD, xmp.tRTP, xmp.tWR, xmp.tWTR, xmp.tVoltage });
            Assert.Equal(1200u, xtu.myMemoryData.Memory_XMP_Profile[2].tVoltage);
            Assert.Equal(50u, xtu.myCPUData.voltage_offset);
        }

        [Fact]
        public void ReadXTUInfo_ReadsMonitorsAndMemoryUsage()
        {
            // Mono has no "Memory" category, so the test registers the available megabytes.
            if (!PerformanceCounterCategory.Exists("Memory"))
            {
                CounterCreationDataCollection counters = new CounterCreationDataCollection();
                counters.Add(new CounterCreationData("Available MBytes", "", PerformanceCounterType.NumberOfItems64));
                PerformanceCounterCategory.Create("Memory", "", PerformanceCounterCategoryType.SingleInstance, counters);
            }
            // The counter is opened writable so that RawValue can set the free memory, 6144 MB,
            // that the memory usage reading then sees.
            new PerformanceCounter("Memory", "Available MBytes", false).RawValue = 6144;
            CPU_XTU xtu = Init();

            // One Read_XTU_INFO suffices here, since no processor usage is checked.
            xtu.Read_XTU_INFO();

            Assert.Equal(3460, xtu.myCPUData.Current_freq_speed);
            Assert.Equal("1.1235", xtu.myCPUData.Current_voltage);
            Assert.Equal(2933, xtu.myMemoryData.current_freq_speed);
            Assert.Equal(62, xtu.myMemoryData.Current_usage);
        }

        [Fact]
        public void WriteXTU_SetsActiveValue()
        {
            CPU_XTU xtu = Init();

            Assert.True(xtu.Write_XTU(31, 52));
            Assert.Equal(52, Active(31));
        }

        [Fact]
        public void GetCPUVoltageOffset_TruncatesControl34()
        {
            CPU_XTU xtu = Init();
            // -12.7 must come back as -12: truncated toward zero, not rounded to -13.
            xtu.Write_XTU(34, -12.7m);

            Assert.Equal(-12, xtu.GetCPU_Voltage_Offset());
        }

        [Fact]
        public async Task PerformanceMode_AppliesSavedAndFirmwareValues_AndTellsControlCenter()
        {
            CPU_XTU xtu = Init();
            // Settings are stored as strings. PL1 and PLTime are left out, so those two must come
            // from the firmware.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SavedSettings))
            {
                key.SetValue("Ratio1", "53");
                key.SetValue("Ratio2", "48");
                key.SetValue("PL2", "150");
            }
            Global.features.Voltage_Offset = -30;
            Global.features.Voltage_Override = 1.25;
            File.Delete(Outlog);
            try
            {
                // The server must exist before SetCPU_SituationalMode, because SendMessageToCC
                // gives up after one second without a listener and drops the message.
                using (NamedPipeServerStream pipe = new NamedPipeServerStream("ControlCenter2.0", PipeDirection.In))
                {
                    Task connected = pipe.WaitForConnectionAsync();
                    xtu.SetCPU_SituationalMode(ModeType.performance);
                    // The five-second delay bounds the wait, so a connection that never comes
                    // cannot hang the test here.
                    await Task.WhenAny(connected, Task.Delay(5000));
                    BinaryReader reader = new BinaryReader(pipe);

                    // Type, command and byte count, in the order SendMessageToCC writes them.
                    Assert.Equal(new[] { 2, 1, 4 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                    Assert.Equal(new byte[] { 0x0f, 0, 0, 0 }, reader.ReadBytes(4));
                }
                // Ratio1 53 and PL2 150 come from the key. PL1 41.5 and PLTime 28 are the firmware
                // defaults 41500 and 28000 divided by 1000. The -30 and 1.25 come from
                // Global.features.
                Assert.Equal(new[] { 53m, 150m, 41.5m, 28m, -30m, 1.25m }, new[] { Active(29), Active(47), Active(48), Active(66), Active(34), Active(2) });
                Assert.True(xtu.myCPUData.Init_SituationalMode);
                string log = File.ReadAllText(Outlog);
                Assert.Contains("Ratio1=53", log);
                Assert.Contains("PL1=41.5", log);
                // Ratio2 is in the key, yet no Ratio2 entry is expected in the log.
                Assert.DoesNotContain("Ratio2=", log);
            }
            finally
            {
                // Deleting the subtree keeps later runs from reading these saved settings.
                Registry.CurrentUser.DeleteSubKeyTree(SavedSettings);
                Global.features.Voltage_Offset = 0;
                Global.features.Voltage_Override = 0;
            }
        }

        [Fact]
        public void DefaultMode_RestoresEveryNamedControl()
        {
            CPU_XTU xtu = Init();
            xtu.Write_XTU(2, 1.3m);
            File.Delete(Outlog);

            xtu.SetCPU_SituationalMode(ModeType.normal);

            foreach (uint id in new uint[] { 29, 30, 31, 32, 42, 43, 96, 97, 102, 34, 2 })
                Assert.Equal(xtu.TuningControls.Find(a => a.Id == id).DefaultValue, Active(id));
            Assert.True(xtu.myCPUData.Init_SituationalMode);
            string log = File.ReadAllText(Outlog);
            // 51 is control 29's default, the same value behind Turbo_max.
            Assert.Contains("Ratio1=51", log);
            Assert.Contains("voltage override=0", log);
        }

        [Fact]
        public void FirmwareSave_PacksPackage2_UnlessVersion1()
        {
            string package2 = Path.Combine(Machine, "GARNELIA_GET.Package2.bin");
            // Deleting first means the file read below can only come from this call.
            File.Delete(package2);
            CPU_XTU xtu = Init();
            xtu.myCPUData.Current_PL1 = 45;
            xtu.myCPUData.Current_PL2 = 115.5m;
            xtu.myCPUData.Current_PLTime = 300;
            xtu.myCPUData.Current_Ratio1 = 51;
            xtu.myCPUData.Current_Ratio2 = 50;
            xtu.myCPUData.Current_Ratio3 = 49;
            xtu.myCPUData.Current_Ratio4 = 48;
            xtu.myCPUData.Current_CacheRatio = 40;
            xtu.myCPUData.Current_Voltage_mode = true;
            xtu.myCPUData.Current_Voltage_override = 1.25m;
            xtu.myCPUData.Current_Voltage_Offset = -50;

            xtu.Write_package2_WMI3();

            byte[] bytes = File.ReadAllBytes(package2);
            // Only 12 bytes from offset 192 and 11 from offset 208 are checked.
            Assert.Equal(new byte[] { 0xC8, 0xAF, 0, 0, 1, 0x2C, 0xC3, 1, 0, 1, 0x2C, 1 }, bytes.Skip(192).Take(12));
            Assert.Equal(new byte[] { 51, 50, 49, 48, 40, 1, 0xE2, 0x04, 0x32, 0, 1 }, bytes.Skip(208).Take(11));

            File.Delete(package2);
            // With version 1 the save must write nothing. The file was just deleted, so its
            // absence shows that no buffer was written.
            xtu.myMemoryData.version = 1;
            xtu.Write_package2_WMI3();
            Assert.False(File.Exists(package2));
        }
    }
}
