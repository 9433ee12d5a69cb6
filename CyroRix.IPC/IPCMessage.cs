/*
 * Frames a typed byte payload for the shared-memory channel. GetBlockBytes splits it into an
 * 8-byte header block holding type and length, followed by data blocks. On the reading side,
 * FromHeaderBytes parses that header and HydrateDataFromBytes joins the received blocks back into
 * Data.
 */
using System;

namespace CyroRix.IPC
{
	public class IPCMessage
	{
		public int DataType;
		public byte[] Data;

		public bool IsValid = true;

		private IPCMessage() { }

		public IPCMessage(Enum dataType, byte[] data)
		{
			DataType = Convert.ToInt32(dataType);
			Data = data;
		}

		public byte[][] GetBlockBytes(int maxLength)
		{
			if ( maxLength == 0 )
				throw new ArgumentOutOfRangeException("maxLength");
			// The +1 adds the header block. For example, 2,621,440 bytes with maxLength 1,048,576
			// give ceil(2.5)+1 = 4 blocks: header, 1 MB, 1 MB and 512 KB. Empty Data gives the
			// header alone.
			int blockCount = (int) Math.Ceiling(((float) Data.Length)/maxLength) + 1;
			var retn = new byte[blockCount][];

			byte[] typeBytes = BitConverter.GetBytes(DataType);
			byte[] dataLengthBytes = BitConverter.GetBytes(Data.Length);

			retn[0] = new byte[8];
			Array.Copy(typeBytes, 0,
				retn[0], 0,
				4);
			Array.Copy(dataLengthBytes, 0,
				retn[0], 4,
				4);

			int dataIndex = 0;
			for ( int i = 1; i < blockCount; i++ )
			{
				int sendLength = Math.Min(Data.Length - dataIndex, maxLength);
				retn[i] = new byte[sendLength];
				Array.Copy(Data, dataIndex,
					retn[i], 0,
					sendLength);
				dataIndex += sendLength;
			}

			return retn;
		}

		public static IPCMessage FromHeaderBytes(byte[] headerBytes, out int dataLength)
		{
			var message = new IPCMessage();
			if ( headerBytes.Length < 8 )
			{
				message.IsValid = false;
				dataLength = 0;
				return message;
			}

			message.DataType = BitConverter.ToInt32(headerBytes, 0);
			dataLength = BitConverter.ToInt32(headerBytes, 4);

			return message;
		}

		public void HydrateDataFromBytes(byte[][] bytes)
		{
			int sizeTotal = 0;
			foreach ( var arr in bytes )
				sizeTotal += arr.Length;
			Data = new byte[sizeTotal];
			int index = 0;

			foreach ( var arr in bytes )
			{
				Array.Copy(arr, 0,
					Data, index,
					arr.Length);
				index += arr.Length;
			}
		}
	}
}
