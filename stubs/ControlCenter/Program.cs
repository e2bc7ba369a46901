// Stand-in for the Control Center program, not the program itself: it serves the named pipe
// "ControlCenter2.0" and prints each message's two numbers and its bytes in hex, until stopped.
using System;
using System.IO;
using System.IO.Pipes;

namespace ControlCenter
{
    class Program
    {
        static void Main()
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream("ControlCenter2.0", PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    BinaryReader reader = new BinaryReader(pipe);
                    int type = reader.ReadInt32();
                    int command = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    Console.WriteLine(type + " " + command + " " + BitConverter.ToString(data));
                }
            }
        }
    }
}
