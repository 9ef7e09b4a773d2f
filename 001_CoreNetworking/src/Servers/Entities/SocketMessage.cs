namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// One framed message: its header and its data.
	/// </summary>
	public class SocketMessage
	{
		public SocketMessage(byte[] data, SocketMessageHeader header)
		{
			Data = data;
			Header = header;
		}

		public SocketMessageHeader Header { get; private set; }

		public byte[] Data { get; private set; }

		public int DataLength
		{
			get { return Data.Length; }
		}
	}
}
