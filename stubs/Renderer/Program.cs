// Stand-in for the Unity renderer that DS3Explore starts as a separate process; the renderer itself is
// not rebuilt. It runs the Unity side of UnityInterop.Interop and prints one line per message it gets.
using System;
using System.IO;
using System.Text;
using System.Threading;
using CyroRix.IPC;
using UnityInterop;

namespace Stubs.Renderer
{
    /// <summary>
    /// Connects as InteropSide.Unity, sends UnityInit once connected, and logs what arrives to the
    /// console and to the file given with -logFile, until stopped.
    /// </summary>
    public static class Program
    {
        private const string ProjectName = "DS3Explore";

        private static string _logFile;

        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int i = Array.IndexOf(args, "-logFile");
            if (i >= 0 && i + 1 < args.Length)
            {
                _logFile = args[i + 1];
                File.WriteAllText(_logFile, "");
            }
            Console.CancelKeyPress += (s, e) => Interop.Deinit();

            Interop.Init(InteropSide.Unity, ProjectName, ok =>
            {
                WriteLine(ok ? "Connected" : "Init failed");
                if (ok)
                    Interop.SendMsg(new IPCMessage(IPCMessageType.UnityInit, new byte[0]));
            }, error => WriteLine("Error: " + error), OnMessage);
            WriteLine("Waiting for the program");
            while (true)
            {
                Interop.Update();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Handles one received message: its type and byte count, the expected count of Entry_Start,
        /// and the name from the 4-byte-length + name header of the Bytes_DDS messages.
        /// </summary>
        private static void OnMessage(IPCMessage message)
        {
            var type = (IPCMessageType)message.DataType;
            byte[] data = message.Data;
            string line = type + " " + data.Length + " bytes";
            switch (type)
            {
                case IPCMessageType.Entry_Start:
                    line += ", expected " + BitConverter.ToInt32(data, 0);
                    break;
                case IPCMessageType.Bytes_DDS:
                case IPCMessageType.Bytes_DDS_NRM:
                case IPCMessageType.Bytes_DDS_SPEC:
                    int nameLength = BitConverter.ToInt32(data, 0);
                    line += ", name " + Encoding.GetEncoding(932).GetString(data, 4, nameLength);
                    break;
            }
            WriteLine(line);
        }

        private static void WriteLine(string line)
        {
            Console.WriteLine(line);
            if (_logFile != null)
                File.AppendAllText(_logFile, line + Environment.NewLine);
        }
    }
}
