using System;

namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// Reads framed messages back from received bytes. Receive into Buffer from ReadedBytes on,
	/// then call AddReadedBytes: OnMessageReceived is raised once for each whole message, however
	/// the bytes were split between receives.
	/// </summary>
	public class SocketBuffer
	{
		private ExpectedData expectedData = ExpectedData.Header;
		private SocketMessageHeader header;

		public SocketBuffer()
		{
			Buffer = new byte[8192];
		}

		public event MessageReceivedEvent OnMessageReceived;

		public byte[] Buffer { get; private set; }

		public int ReadedBytes { get; private set; }

		public void AddReadedBytes(int count)
		{
			ReadedBytes += count;
			int offset = 0;
			while (ReadedBytes - offset >= ExpectedLength())
			{
				if (expectedData == ExpectedData.Header)
				{
					header = new SocketMessageHeader(Buffer, offset);
					offset += SocketMessageHeader.Size;
					expectedData = ExpectedData.Data;
				}
				else
				{
					var data = new byte[header.DataLength];
					Array.Copy(Buffer, offset, data, 0, data.Length);
					offset += data.Length;
					expectedData = ExpectedData.Header;
					if (OnMessageReceived != null)
					{
						OnMessageReceived(new SocketMessage(data, header));
					}
				}
			}

			// Unread bytes move to the front, and the buffer grows to hold the part expected next.
			ReadedBytes -= offset;
			Array.Copy(Buffer, offset, Buffer, 0, ReadedBytes);
			if (ExpectedLength() > Buffer.Length)
			{
				var larger = new byte[ExpectedLength()];
				Array.Copy(Buffer, larger, ReadedBytes);
				Buffer = larger;
			}
		}

		private int ExpectedLength()
		{
			return expectedData == ExpectedData.Header ? SocketMessageHeader.Size : header.DataLength;
		}
	}
}
