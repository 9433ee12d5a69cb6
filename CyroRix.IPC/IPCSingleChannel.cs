/*
 * Moves IPCMessage objects one way through a named SharedMemory CircularBuffer of 8 nodes of 1 MB
 * each. A Sender creates the buffer, and a background thread writes each queued message as header
 * and data blocks; a Receiver opens an existing buffer, and a background thread reads blocks back
 * into messages. _dataState, changed only through Interlocked, acts as the lock on
 * _queuedMessages: whoever moves it to Transmitting owns the queue until it sets Empty or
 * Populated. Errors from background threads are queued and, like received messages, reach the
 * callbacks only in UpdateMessagePump on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SharedMemory;

namespace CyroRix.IPC
{
	public enum IPCConnectType
	{
		Sender,
		Receiver
	}

	public class IPCSingleChannel : IDisposable
	{
		private const string SharedMemoryNameBase = "CyroRix.SharedMemory.";
		private const int SharedMemoryNodeCount = 8;
		private const int SharedMemoryNodeBufferSize = 1048576; //1MB

		private bool _abortBGThread;

		private IPCConnectType _type;
		private readonly Action<IPCMessage> _receivedCallback;
		private readonly Action<string> _errorCallback;

		private readonly CircularBuffer _sharedMemory;

		private const int DataState_Empty = 0; //No data in memory
		private const int DataState_Populated = 1; //Complete data in memory
		private const int DataState_Transmitting = 2; //Reading or Writing in-progress
		private int _dataState;

		public void Dispose()
		{
			if ( _sharedMemory != null )
				_sharedMemory.Dispose();
		}

		internal bool IsValid = true;

		private readonly Queue<IPCMessage> _queuedMessages = new Queue<IPCMessage>(2);
		private readonly Queue<string> _queuedErrors = new Queue<string>(2);

		public IPCSingleChannel(string name, IPCConnectType type,
			Action<string> errorCallback, Action<IPCMessage> receivedCallback = null)
		{
			_type = type;
			_receivedCallback = receivedCallback;
			_errorCallback = errorCallback;
			string channelName = SharedMemoryNameBase + name;

			if ( _type == IPCConnectType.Sender )
				try
				{
					// Creating a buffer under a name already in use throws
					// InvalidOperationException, which marks this instance unusable.
					_sharedMemory = new CircularBuffer(channelName, SharedMemoryNodeCount, SharedMemoryNodeBufferSize);
				}
				catch ( System.InvalidOperationException )
				{
					IsValid = false;
					FireOnError("Duplicate instance");
				}
			else if ( _type == IPCConnectType.Receiver )
				_sharedMemory = new CircularBuffer(channelName);
			else
			{
				IsValid = false;
				FireOnError("Invalid IPCConnectType!");
			}
		}

		public void Start()
		{
			if ( !IsValid )
			{
				AddErrorMessage("Start called on Invalid channel!");
				return;
			}

			_abortBGThread = false;
			if ( _type == IPCConnectType.Sender )
				ThreadPool.QueueUserWorkItem(BG_SendSharedMemoryThread);
			else if ( _type == IPCConnectType.Receiver )
				ThreadPool.QueueUserWorkItem(BG_ReceiveSharedMemoryThread);
		}



		private void BG_SendSharedMemoryThread(object arg)
		{
			while ( true )
			{
				if ( _abortBGThread )
					return;
				try
				{
					// Only a batch that Send has marked Populated is taken, and claiming
					// Transmitting keeps Send from adding to the queue while it is being written.
					if ( Interlocked.CompareExchange(ref _dataState, DataState_Transmitting, DataState_Populated) ==
					     DataState_Populated )
					{
						foreach ( var message in _queuedMessages )
						{
							foreach ( var block in message.GetBlockBytes(SharedMemoryNodeBufferSize) )
							{
								// A false result means Stop was called, so the thread ends.
								if ( !SpinWrite(block) )
									return;
							}
						}

						_queuedMessages.Clear();
						Interlocked.Exchange(ref _dataState, DataState_Empty);
					}
				}
				catch ( Exception e )
				{
					AddErrorMessage("Send thread shutting down: {0}", e);
					break;
				}
			}
		}

		private bool SpinWrite(byte[] data)
		{
			// A block is at most one node's size, so the loop retries every 100 ms until the
			// reader has freed a node and the whole block is written.
			while ( _sharedMemory.Write(data, 0, 1000) != data.Length )
			{
				if ( _abortBGThread )
					return false;
				Thread.Sleep(100);//.1s
			}
			if ( _abortBGThread )
				return false;
			return true;
		}

		private void BG_ReceiveSharedMemoryThread(object arg)
		{
			var headerBytes = new byte[SharedMemoryNodeBufferSize];

			while ( true )
			{
				if ( _abortBGThread )
					return;
				try
				{
					// The first block of each message is its header. It is read into a 1 MB
					// scratch buffer, of which FromHeaderBytes looks only at the first 8 bytes.
					if ( !SpinRead(headerBytes) )
						break;
					
					// Waits until UpdateMessagePump has drained the previous message before
					// building the next one into _queuedMessages.
					while ( Interlocked.CompareExchange(ref _dataState, DataState_Transmitting, DataState_Empty) != DataState_Empty )
					{
						Thread.Sleep(100);
						if ( _abortBGThread )
							break;
					}
					if ( _abortBGThread )
						break;

					int dataLength; //Block 0 contains up to 8 bytes of header, with type (int32) and length (int32)
					IPCMessage message = IPCMessage.FromHeaderBytes(headerBytes, out dataLength);
					if ( !message.IsValid )
					{
						AddErrorMessage("Receive: Malformed IPC Header Block");
						Interlocked.Exchange(ref _dataState, DataState_Populated);
						continue;
					}
					if ( dataLength < 0 )
					{
						AddErrorMessage("Receive: Invalid IPC data length {0}", dataLength);
						Interlocked.Exchange(ref _dataState, DataState_Empty);
						continue;
					}
					//Atleast one block is needed to contain header, following blocks contain the data
					int blockCount = (int) Math.Ceiling(dataLength/(SharedMemoryNodeBufferSize*1.0f));

					if ( blockCount != 0 )
					{
						int remaining = dataLength;

						var bytes = new byte[blockCount][];
						for ( int i = 0; i < blockCount; i++ )
						{
							int arrayLength = Math.Min(SharedMemoryNodeBufferSize, remaining);
							bytes[i] = new byte[arrayLength];

							//read the datum of data
							if ( !SpinRead(bytes[i]) )
								return;

							remaining -= arrayLength;
						}

						message.HydrateDataFromBytes(bytes);
					}
					else
					{
						message.Data = new byte[0];
					}
					_queuedMessages.Enqueue(message);
					Interlocked.Exchange(ref _dataState, DataState_Populated);
				}
				catch ( Exception e )
				{
					AddErrorMessage("Receive thread shutting down: {0}", e);
					break;
				}
			}
		}

		private bool SpinRead(byte[] intoBuffer)
		{
			while ( _sharedMemory.Read(intoBuffer, 0, 1000) == 0 )
			{
				if ( _abortBGThread )
					return false;
				Thread.Sleep(100); //.1s
			}
			if ( _abortBGThread )
				return false;
			return true;
		}

		public void UpdateMessagePump()
		{
			lock ( _queuedErrors )
				while ( _queuedErrors.Count > 0 )
					FireOnError(_queuedErrors.Dequeue());
			if ( !IsValid )
				return;
			if ( _type == IPCConnectType.Receiver && _queuedMessages.Count > 0 )
			{
				// Messages are moved out while the state is claimed and fired afterwards, so the
				// receive thread can start on the next message while callbacks run; if the receive
				// thread holds the state, delivery waits for a later call.
				var exportMessages = new Queue<IPCMessage>();
				
				if ( Interlocked.CompareExchange(ref _dataState, DataState_Transmitting, DataState_Populated) ==
                     DataState_Populated )
                {
					while ( _queuedMessages.Count > 0 )
						exportMessages.Enqueue(_queuedMessages.Dequeue());
					
					Interlocked.Exchange(ref _dataState, DataState_Empty);
				}

				foreach ( var message in exportMessages )
					FireOnReceived(message);
			}
		}

		/// <summary>
		/// Called from background threads, so errors are only queued here and delivered later by
		/// UpdateMessagePump.
		/// </summary>
		private void AddErrorMessage(string msg, params object[] args)
		{
			lock ( _queuedErrors )
				_queuedErrors.Enqueue(String.Format(msg, args));
		}

		private void FireOnReceived(IPCMessage data)
		{
			if ( _receivedCallback != null )
				_receivedCallback(data);
		}

		private void FireOnError(string error)
		{
			if ( _errorCallback != null )
				_errorCallback(error);
		}

		public bool Send(IPCMessage data)
		{
			if ( !IsValid )
			{
				AddErrorMessage("Send: Tried to send {0} type data on invalid channel!", data.DataType);
				return false;
			}

			// Succeeds only once the previous batch has been fully written; otherwise it returns
			// false without queueing and leaves retrying to the caller.
			if ( Interlocked.CompareExchange(ref _dataState, DataState_Transmitting, DataState_Empty) == DataState_Empty )
			{
				_queuedMessages.Enqueue(data);

				Interlocked.Exchange(ref _dataState, DataState_Populated);
				return true;
			}
			return false;
		}

		public bool Send(IPCMessage[] datas)
		{
			if ( !IsValid )
			{
				AddErrorMessage("Send: Tried to send {0} pieces of data on invalid channel!", datas.Length);
				return false;
			}

			if ( Interlocked.CompareExchange(ref _dataState, DataState_Transmitting, DataState_Empty) == DataState_Empty )
			{

				foreach ( var data in datas )
					_queuedMessages.Enqueue(data);
				
				Interlocked.Exchange(ref _dataState, DataState_Populated);
				return true;
			}
			return false;
		}

		public void Stop()
		{
			// Background loops check this flag between reads, writes and 100 ms sleeps, so they
			// end after a short delay rather than at once.
			_abortBGThread = true;
		}
	}
}
