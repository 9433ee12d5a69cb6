/*
 * Pairs two one-way shared-memory channels into a two-way link between a server and a client. Init
 * opens the sending side at once. A thread-pool worker then polls every 100 ms until the peer's
 * sending side exists, opens it as the receiver, starts both channels and reports through
 * initCompleteCallback on that worker thread. Update must then be called regularly: it pumps both
 * channels, which is where received messages and queued errors reach the callbacks.
 */
using System;
using System.IO;
using System.Threading;

namespace CyroRix.IPC
{
	public abstract class IPCDualChannel
	{
		private class SpinStartReceiveChannelArgs
		{
			public string ChannelName;
			public Action<string> ErrorCallback;
			public Action<IPCMessage> ReceivedCallback;
			public Action<bool> InitCompleteCallback;
		}

		private const string Server2ClientChannelName = ".Server2Client";
		private const string Client2ServerChannelName = ".Client2Server";

		protected IPCSingleChannel SendChannel;
		protected IPCSingleChannel ReceiveChannel;

		private bool _abortBGThread;

		protected void Init(bool isServer, string projectName,
			Action<bool> initCompleteCallback, Action<string> errorCallback,
			Action<IPCMessage> receivedCallback = null)
		{
			string channelName, recvChannelName;
			// The server writes to Server2Client and reads Client2Server, and the client does the
			// reverse, so each side's receiver opens the buffer created by the other side's
			// sender.
			if ( isServer )
			{
				channelName = projectName + Server2ClientChannelName;
				recvChannelName = projectName + Client2ServerChannelName;
			}
			else
			{
				channelName = projectName + Client2ServerChannelName;
				recvChannelName = projectName + Server2ClientChannelName;
			}

			SendChannel = new IPCSingleChannel(channelName, IPCConnectType.Sender, errorCallback);
			if ( !SendChannel.IsValid )
			{
				if ( initCompleteCallback != null )
					initCompleteCallback(false);
				return;
			}

			var args = new SpinStartReceiveChannelArgs
			{
				ChannelName = recvChannelName,
				ErrorCallback = errorCallback,
				ReceivedCallback = receivedCallback,
				InitCompleteCallback = initCompleteCallback
			};

			ThreadPool.QueueUserWorkItem(
				BG_SpinStartReceiveChannel,
				args
				);
		}

		private void BG_SpinStartReceiveChannel(object arg)
		{
			var args = arg as SpinStartReceiveChannelArgs;

			while ( true )
			{
				if ( _abortBGThread )
					return;
				bool ok = false;

				try
				{
					// Setting ok here means retry after a 100 ms sleep, not success.
					ReceiveChannel = new IPCSingleChannel(args.ChannelName, IPCConnectType.Receiver, args.ErrorCallback,
						args.ReceivedCallback);
				}
				catch ( InvalidOperationException ) { ok = true; }
				catch ( FileNotFoundException ) { ok = true; }

				if ( !ok )
					break;
				Thread.Sleep(100);
			}

			if ( _abortBGThread )
				return;

			if ( ReceiveChannel == null || !ReceiveChannel.IsValid )
			{
				if ( args.InitCompleteCallback != null )
					args.InitCompleteCallback(false);
				return;
			}


			// Both channels start only once the receiver exists, so neither background thread runs
			// for a half-connected link.
			SendChannel.Start();
			ReceiveChannel.Start();

			if ( args.InitCompleteCallback != null )
				args.InitCompleteCallback(true);
		}

		public void Deinit()
		{
			// The flag is set first so that a still-polling Init worker stops instead of starting
			// channels that are being disposed.
			_abortBGThread = true;
			if ( SendChannel != null )
			{
				SendChannel.Stop();
				SendChannel.Dispose();
				SendChannel = null;
			}

			if ( ReceiveChannel != null )
			{
				ReceiveChannel.Stop();
				ReceiveChannel.Dispose();
				ReceiveChannel = null;
			}
		}

		public virtual void Update()
		{
			if ( SendChannel != null )
				SendChannel.UpdateMessagePump();
			if ( ReceiveChannel != null )
				ReceiveChannel.UpdateMessagePump();
		}

		public virtual bool Send(IPCMessage data)
		{
			return SendChannel != null && SendChannel.Send(data);
		}

		public virtual bool Send(IPCMessage[] datas)
		{
			return SendChannel != null && SendChannel.Send(datas);
		}
	}
}
