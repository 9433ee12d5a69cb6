/*
 * Keeps one process-wide IPC dual channel behind static methods so a WPF side and a Unity side can
 * exchange typed messages. Init builds the single instance and tells the base channel whether this
 * side is WPF. Update, SendMsg, AbortAllMsgs and Deinit then forward to that instance, and do
 * nothing before Init has run.
 */
using CyroRix.IPC;
using System;

namespace UnityInterop
{
    public enum InteropSide
    {
        WPF,
        Unity,
    }

    public enum IPCMessageType
    {
        Init,
        UnityInit,

        Options,

        Command,

        IPCActionFailed,
        
        Entry_Start,
        Entry_Done,

        Bytes_DDS,
        Bytes_DDS_NRM,
        Bytes_DDS_SPEC,

        Bytes_FLVER,
    }

    public enum IPCCommandType
    {
        ResetCamera,
    }

    public class Interop : IPCBufferedDualChannel
    {
        static Interop _instance = null;

        public static void Init(InteropSide side, string projectName, Action<bool> initCompleteCallback, Action<string> errorCallback, Action<IPCMessage> receivedCallback = null)
        {
            // A repeat call sends an error and a false completion, and keeps the first instance.
            if (_instance != null)
            {
                errorCallback?.Invoke("Interop: Attempted to call Init() multiple times!");
                initCompleteCallback?.Invoke(false);
                return;
            }
            _instance = new Interop();
            _instance.Init(side == InteropSide.WPF, projectName, initCompleteCallback, errorCallback, receivedCallback);
        }

        /// <summary>
        /// _instance stays set after this, so a later Init still takes the repeat-call path.
        /// </summary>
        public static void Deinit()
        {
            ((IPCDualChannel)_instance)?.Deinit();
        }

        public static void Update()
        {
            ((IPCDualChannel)_instance)?.Update();
        }

        public static void SendMsg(IPCMessage data)
        {
            _instance?.Send(data);
        }

        public static void SendMsg(IPCMessage[] datas)
        {
            _instance?.Send(datas);
        }

        public static void AbortAllMsgs()
        {
            _instance?.AbortAll();
        }
    }
}
