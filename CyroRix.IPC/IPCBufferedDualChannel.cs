/*
 * Wraps the dual channel's send path with a local backlog: when the underlying channel is busy,
 * messages wait in a queue and Update retries them as one batch before pumping, so Send always
 * reports true and message order is kept.
 */
using System.Collections.Generic;

namespace CyroRix.IPC
{
	public abstract class IPCBufferedDualChannel : IPCDualChannel
	{
		private readonly Queue<IPCMessage> _messageQueue = new Queue<IPCMessage>();

		public override bool Send(IPCMessage data)
		{
			lock ( _messageQueue )
			{
				// Once a backlog exists, new messages join its tail rather than jumping ahead of
				// it.
				if ( _messageQueue.Count > 0 )
				{
					_messageQueue.Enqueue(data);
					return true;
				}

				if ( !base.Send(data) )
					_messageQueue.Enqueue(data);
			}
			return true;
		}

		public override bool Send(IPCMessage[] datas)
		{
			lock ( _messageQueue )
			{
				if ( _messageQueue.Count > 0 )
				{
					foreach ( var data in datas )
						_messageQueue.Enqueue(data);
					return true;
				}

				if ( !base.Send(datas) )
					foreach ( var data in datas )
						_messageQueue.Enqueue(data);
			}
			return true;
		}

		public void AbortAll()
		{
			lock ( _messageQueue )
				_messageQueue.Clear();
		}

		public override void Update()
		{
			if ( _messageQueue.Count != 0 )
				lock ( _messageQueue )
					if ( _messageQueue.Count != 0 )
						if ( base.Send(_messageQueue.ToArray()) )
							_messageQueue.Clear();
			base.Update();
		}
	}
}
