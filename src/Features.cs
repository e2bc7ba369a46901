using System.IO;
using System.IO.Pipes;

namespace EVVELIA
{
    public class Features
    {
        // Firmware defaults, filled by CPU_XTU.Read_package_WMI18.
        public int PL1_Default;
        public int PL2_Default;
        public int PLTime_Default;
        public int VR_Default;

        // Applied by the performance mode: millivolts as control 34, volts as control 2.
        public int Voltage_Offset;
        public double Voltage_Override;

        /// <summary>
        /// Sends the two numbers and the bytes to the Control Center over its named pipe. When
        /// nobody listens within a second, the message is dropped.
        /// </summary>
        public void SendMessageToCC(int type, int command, byte[] data)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "ControlCenter2.0", PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    BinaryWriter writer = new BinaryWriter(pipe);
                    writer.Write(type);
                    writer.Write(command);
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Flush();
                }
            }
            catch
            {
            }
        }
    }
}
