/*
 * Runs Interop and a Side endpoint against each other inside one process, advancing both only
 * through the Update calls in Pump. Each test gets a channel name from a fresh Guid and a fresh
 * Interop: the constructor nulls the private static instance by reflection, and Dispose
 * deinitialises both sides. Callbacks store the up result as "True" or "False" and append errors
 * and messages to lists, which tests read once Pump's condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyroRix.IPC;
using UnityInterop;
using Xunit;

namespace DS3Explore.Tests
{
    /// <summary>
    /// Interop (the program's side) against a second side in the same process, each test on its own
    /// channel name. Interop is static: every test starts from no instance and Deinits at the end.
    /// </summary>
    [Collection("Interop")]
    public class IpcTests : IDisposable
    {
        /// <summary>
        /// Second endpoint whose constructor runs Init at once, so a refused start already shows in
        /// Up and Errors when construction returns.
        /// </summary>
        private class Side : IPCBufferedDualChannel
        {
            /// <summary>
            /// Null until Init reports; volatile so each read in a Pump condition sees the latest
            /// write.
            /// </summary>
            public volatile string Up;
            public readonly List<string> Errors = new List<string>();
            public readonly List<IPCMessage> Received = new List<IPCMessage>();

            public Side(bool isServer, string name)
            {
                Init(isServer, name, ok => Up = ok.ToString(), Errors.Add, Received.Add);
            }
        }

        private readonly string _name = "IpcTests." + Guid.NewGuid().ToString("N");
        private volatile string _up;
        private readonly List<string> _errors = new List<string>();
        private readonly List<IPCMessage> _received = new List<IPCMessage>();
        private Side _unity;

        public IpcTests()
        {
            // GetField returns null if the private field is renamed, and this line then throws a
            // NullReferenceException before the test body runs.
            typeof(Interop).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            Interop.Deinit();
            // _unity is null in tests that never created a Side.
            _unity?.Deinit();
        }

        private void InitWpf()
        {
            // The test that builds Side(true, _name) while this is up expects a duplicate error,
            // so WPF holds the same role as isServer true.
            Interop.Init(InteropSide.WPF, _name, ok => _up = ok.ToString(), _errors.Add, _received.Add);
        }

        private void ConnectUnity()
        {
            _unity = new Side(false, _name);
            Assert.True(Pump(() => _up != null && _unity.Up != null));
            Assert.Equal("True", _up);
            Assert.Equal("True", _unity.Up);
        }

        /// <summary>
        /// done is checked before each round, so a condition that is already true returns at once
        /// without pumping; after more than 10000 ms it returns false for the caller's Assert.True.
        /// </summary>
        private bool Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > 10000)
                    return false;
                Interop.Update();
                _unity?.Update();
                Thread.Sleep(10);
            }
            return true;
        }

        private static IPCMessage Msg(IPCMessageType type, int length = 0)
        {
            // The payload is length zero bytes; with the default length it is an empty array.
            return new IPCMessage(type, new byte[length]);
        }

        [Fact]
        public void Init_BothSidesComeUp_AndAMessageLargerThanOneNodeArrivesWhole()
        {
            InitWpf();
            ConnectUnity();
            var data = new byte[2500000];
            // A fixed seed gives the same payload on every run.
            new Random(4).NextBytes(data);

            Interop.SendMsg(new IPCMessage(IPCMessageType.Bytes_DDS, data));
            // Sent before pumping, so both directions are in flight during the same Pump.
            _unity.Send(Msg(IPCMessageType.UnityInit));

            Assert.True(Pump(() => _unity.Received.Count == 1 && _received.Count == 1));
            Assert.Equal((int)IPCMessageType.Bytes_DDS, _unity.Received[0].DataType);
            Assert.Equal(data, _unity.Received[0].Data);
            Assert.Equal((int)IPCMessageType.UnityInit, _received[0].DataType);
            Assert.Empty(_errors);
        }

        [Fact]
        public void SecondInit_OrSecondSideOfOneRole_ReportsErrorAndFalse_UntilDeinit()
        {
            InitWpf();
            string second = null, error = null;
            Interop.Init(InteropSide.WPF, _name + ".other", ok => second = ok.ToString(), e => error = e);
            Assert.Equal("False", second);
            Assert.Contains("multiple times", error);

            // Same name and same role as the running Interop.
            var duplicate = new Side(true, _name);
            Assert.Equal("False", duplicate.Up);
            Assert.Equal(new[] { "Duplicate instance" }, duplicate.Errors);

            Interop.Deinit();
            // After Deinit the role is free, so the same constructor now starts without errors.
            _unity = new Side(true, _name);
            Assert.Empty(_unity.Errors);
        }

        [Fact]
        public void SendMsg_BeforeInit_DoesNothing()
        {
            Interop.SendMsg(Msg(IPCMessageType.Entry_Start, 4));
            Interop.Update();
            // None of the three calls may throw before Init, and none may leave anything behind:
            // Entry_Done must be the first message to arrive.
            Interop.AbortAllMsgs();
            InitWpf();
            ConnectUnity();

            Interop.SendMsg(Msg(IPCMessageType.Entry_Done));

            Assert.True(Pump(() => _unity.Received.Count == 1));
            Assert.Equal((int)IPCMessageType.Entry_Done, _unity.Received[0].DataType);
        }

        [Theory]
        [InlineData(false, new[] { IPCMessageType.Entry_Start, IPCMessageType.Bytes_DDS, IPCMessageType.Entry_Done })]
        [InlineData(true, new[] { IPCMessageType.Entry_Start, IPCMessageType.Entry_Done })]
        public void SendMsg_WhileBusy_KeepsMessagesForUpdate_AndAbortAllMsgsDropsThem(bool abort, IPCMessageType[] expected)
        {
            InitWpf();
            // Before the other side is up the channel holds the first message, so the rest wait.
            Interop.SendMsg(Msg(IPCMessageType.Entry_Start, 4));
            Interop.SendMsg(Msg(IPCMessageType.Bytes_DDS, 10));
            if (abort)
                Interop.AbortAllMsgs();
            Interop.SendMsg(Msg(IPCMessageType.Entry_Done));
            ConnectUnity();

            // Waiting for at least the expected count lets an extra message fail the Equal below
            // instead of timing out.
            Assert.True(Pump(() => _unity.Received.Count >= expected.Length));
            Assert.Equal(expected.Select(t => (int)t), _unity.Received.Select(m => m.DataType));
        }
    }
}
