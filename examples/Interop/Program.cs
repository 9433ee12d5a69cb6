using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using CyroRix.IPC;
using UnityInterop;

namespace Examples.Interop
{
    /// <summary>
    /// The program's side of the channel: connects to the renderer, sends one entry carrying the DDS
    /// file given on the command line, and prints what the renderer sends back.
    /// </summary>
    public static class Program
    {
        private const string ProjectName = "DS3Explore";

        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            bool? connected = null;
            bool unityInit = false;
            UnityInterop.Interop.Init(InteropSide.WPF, ProjectName, ok => connected = ok,
                error => Console.WriteLine("Error: " + error),
                message =>
                {
                    Console.WriteLine("Received " + (IPCMessageType)message.DataType);
                    unityInit |= message.DataType == (int)IPCMessageType.UnityInit;
                });
            Console.WriteLine("Waiting for the renderer");
            Pump(() => connected != null, 60000);
            if (connected != true)
            {
                Console.WriteLine("Not connected");
                return;
            }

            byte[] name = Encoding.GetEncoding(932).GetBytes(Path.GetFileName(args[0]));
            byte[] dds = File.ReadAllBytes(args[0]);
            byte[] buf = new byte[4 + name.Length + dds.Length];
            BitConverter.GetBytes(name.Length).CopyTo(buf, 0);
            name.CopyTo(buf, 4);
            dds.CopyTo(buf, 4 + name.Length);

            UnityInterop.Interop.SendMsg(new IPCMessage(IPCMessageType.Entry_Start, BitConverter.GetBytes(1)));
            UnityInterop.Interop.SendMsg(new IPCMessage(IPCMessageType.Bytes_DDS, buf));
            UnityInterop.Interop.SendMsg(new IPCMessage(IPCMessageType.Command, BitConverter.GetBytes((int)IPCCommandType.ResetCamera)));
            UnityInterop.Interop.SendMsg(new IPCMessage(IPCMessageType.Entry_Done, new byte[0]));
            Console.WriteLine("Sent Entry_Start, Bytes_DDS (" + buf.Length + " bytes), Command ResetCamera, Entry_Done");

            // There is no call that tells when the last message is through, so pump a while longer.
            Pump(() => unityInit, 10000);
            Pump(() => false, 2000);
            UnityInterop.Interop.Deinit();
        }

        /// <summary>
        /// Pumps Interop.Update until done() or timeout milliseconds pass.
        /// </summary>
        private static void Pump(Func<bool> done, int timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeout)
            {
                UnityInterop.Interop.Update();
                Thread.Sleep(10);
            }
        }
    }
}
