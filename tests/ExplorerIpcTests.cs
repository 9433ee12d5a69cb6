using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CyroRix.IPC;
using DS3Explore.Config;
using UnityInterop;
using Xunit;

namespace DS3Explore.Tests
{
    /// <summary>
    /// Interop is static, and its channels' send threads keep a core busy: the tests that use it run
    /// alone, after the others.
    /// </summary>
    [CollectionDefinition("Interop", DisableParallelization = true)]
    public class InteropCollection
    {
        /// <summary>
        /// Each channel holds two pool threads for its life: with enough threads from the start,
        /// channels don't wait on the pool's slow growth.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AddPoolThreads() => ThreadPool.SetMinThreads(32, 32);
    }

    /// <summary>
    /// WPF2Unity's messages through Interop to a renderer side in the same process.
    /// </summary>
    [Collection("Interop")]
    public class ExplorerIpcTests
    {
        class Renderer : IPCDualChannel
        {
            public volatile string Up;
            public readonly List<IPCMessage> Received = new List<IPCMessage>();
            public Renderer(string name) => Init(false, name, ok => Up = ok.ToString(), _ => { }, Received.Add);
        }

        static void Pump(Renderer renderer, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                Interop.Update();
                renderer.Update();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        [Fact]
        public void WPF2Unity_MessagesReachRendererWithTheirLayouts()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            typeof(Interop).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string name = "ExplorerIpcTests." + Guid.NewGuid().ToString("N");
            string up = null;
            Interop.Init(InteropSide.WPF, name, ok => up = ok.ToString(), _ => { });
            var renderer = new Renderer(name);
            try
            {
                Pump(renderer, () => up == "True" && renderer.Up == "True");
                WPF2Unity.SendInitData(new IntPtr(0x1234));
                WPF2Unity.SendOptionsData(new DarkSoulsConfigFormat { CameraSpin = true, GroundPlate = true, TextureFit = true });
                WPF2Unity.SendCommand(IPCCommandType.ResetCamera);
                // SendStart drops what is still queued, so the first three go through before it.
                Pump(renderer, () => renderer.Received.Count == 3);
                WPF2Unity.SendStart(2);
                WPF2Unity.SendDdsBytes(IPCMessageType.Bytes_DDS_NRM, [9, 8, 7], "テクスチャ");
                WPF2Unity.SendFlverBytes([5, 6], 3);
                WPF2Unity.SendDone();
                Pump(renderer, () => renderer.Received.Count == 7);
            }
            finally
            {
                Interop.Deinit();
                renderer.Deinit();
            }

            var got = renderer.Received;
            Assert.Equal([IPCMessageType.Init, IPCMessageType.Options, IPCMessageType.Command, IPCMessageType.Entry_Start,
                IPCMessageType.Bytes_DDS_NRM, IPCMessageType.Bytes_FLVER, IPCMessageType.Entry_Done], got.Select(m => (IPCMessageType)m.DataType));
            Assert.Equal(BitConverter.GetBytes(0x1234L), got[0].Data);
            Assert.Equal([1, 0, 1, 0, 0, 1], got[1].Data);
            Assert.Equal(BitConverter.GetBytes((int)IPCCommandType.ResetCamera), got[2].Data);
            Assert.Equal(BitConverter.GetBytes(2), got[3].Data);
            Assert.Equal([10, 0, 0, 0, 0x83, 0x65, 0x83, 0x4E, 0x83, 0x58, 0x83, 0x60, 0x83, 0x83, 9, 8, 7], got[4].Data);
            Assert.Equal([3, 0, 0, 0, 5, 6], got[5].Data);
            Assert.Empty(got[6].Data);
        }
    }
}
