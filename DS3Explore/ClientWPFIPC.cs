/*
 * Builds byte payloads for IPCMessages and passes them to Interop.SendMsg for the renderer.
 * Numbers are written with BitConverter in host byte order. SendStart first drops any queued
 * messages, then sends Entry_Start with the expected packet count. Texture and model messages
 * carry small headers the receiver reads by offset. SendDone sends an empty Entry_Done.
 */
using CyroRix.IPC;
using System;
using UnityInterop;
using DS3Explore.Config;

namespace DS3Explore
{
    public class ReceivedMessageEventArgs : EventArgs
    {
        public IPCMessage Data { get; private set;  }
        public ReceivedMessageEventArgs(IPCMessage data)
        {
            this.Data = data;
        }
    }

    internal static class WPF2Unity
    {
        internal static void SendInitData(IntPtr unityHWND)
        {
            // The handle is widened to 64 bits, so the payload is 8 bytes in both 32-bit and
            // 64-bit processes.
            Byte[] buf = new byte[8];
            Array.Copy(BitConverter.GetBytes(unityHWND.ToInt64()), buf, 8);
            Interop.SendMsg(new IPCMessage(IPCMessageType.Init, buf));
        }

        internal static void SendOptionsData(DarkSoulsConfigFormat config)
        {
            // Keeps only the first byte of each converted option, one slot each in the fixed order
            // 0 to 5.
            Byte[] buf = new byte[6];
            int i = 0;

            Array.Copy(BitConverter.GetBytes(config.CameraSpin), 0, buf, i++, 1);
            Array.Copy(BitConverter.GetBytes(config.Backlight), 0, buf, i++, 1);
            Array.Copy(BitConverter.GetBytes(config.GroundPlate), 0, buf, i++, 1);
            Array.Copy(BitConverter.GetBytes(config.GroundPlateOrigin), 0, buf, i++, 1);
            Array.Copy(BitConverter.GetBytes(config.Skybox), 0, buf, i++, 1);
            Array.Copy(BitConverter.GetBytes(config.TextureFit), 0, buf, i++, 1);
            Interop.SendMsg(new IPCMessage(IPCMessageType.Options, buf));
        }

        internal static void SendCommand(IPCCommandType cmd, Object args = null)
        {
            // The command travels as its 32-bit enum value.
            Interop.SendMsg(new IPCMessage(IPCMessageType.Command, BitConverter.GetBytes((Int32)cmd)));
        }

        internal static void SendStart(Int32 expectedPacketCount)
        {
            // Dropping queued messages first keeps leftovers from an earlier load out of the new
            // count.
            Interop.AbortAllMsgs();
            Byte[] buf = BitConverter.GetBytes(expectedPacketCount);
            Interop.SendMsg(new IPCMessage(IPCMessageType.Entry_Start, buf));
        }

        internal static void SendDone()
        {
            Interop.SendMsg(new IPCMessage(IPCMessageType.Entry_Done, new Byte[0]));
        }

        internal static void SendDdsBytes(IPCMessageType type, Byte[] ddsBytes, String name = "")
        {
            // The layout is a 4-byte name length, the name in code page 932, then the DDS bytes.
            // For name "a" and 100 DDS bytes the buffer is 105 bytes, with DDS at offset 5. An
            // empty name puts DDS at offset 4.
            Byte[] nameBytes = System.Text.Encoding.GetEncoding(932).GetBytes(name);
            Byte[] buf = new Byte[4 + nameBytes.Length + ddsBytes.Length];
            Array.Copy(BitConverter.GetBytes(nameBytes.Length), buf, 4);
            Array.Copy(nameBytes, 0, buf, 4, nameBytes.Length);
            Array.Copy(ddsBytes, 0, buf, 4 + nameBytes.Length, ddsBytes.Length);
            Interop.SendMsg(new IPCMessage(type, buf));
        }

        internal static void SendFlverBytes(Byte[] flverBytes, Int32 index = -1)
        {
            // A 4-byte index, -1 by default, comes first. A 1000-byte FLVER gives a 1004-byte
            // buffer.
            Byte[] indexBytes = BitConverter.GetBytes(index);
            Byte[] buf = new Byte[flverBytes.Length + 4];
            Array.Copy(indexBytes, 0, buf, 0, 4);
            Array.Copy(flverBytes, 0, buf, 4, flverBytes.Length);
            Interop.SendMsg(new IPCMessage(IPCMessageType.Bytes_FLVER, buf));
        }
    }
}
