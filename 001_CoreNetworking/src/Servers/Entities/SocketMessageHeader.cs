using System.Globalization;
using System.Text;

namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// The 25-byte header sent before each message's data: the data length and the message type,
	/// each as ASCII digits right-aligned in 12 characters, then a line feed.
	/// </summary>
	public class SocketMessageHeader
	{
		public const int Size = 25;

		public SocketMessageHeader(int dataLength, int messageType)
		{
			DataLength = dataLength;
			MessageType = messageType;
			Header = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0,12}{1,12}\n", dataLength, messageType));
		}

		/// <summary>
		/// Reads a header from Size bytes of the buffer.
		/// </summary>
		public SocketMessageHeader(byte[] buffer, int offset)
			: this(int.Parse(Encoding.ASCII.GetString(buffer, offset, 12), NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture),
				int.Parse(Encoding.ASCII.GetString(buffer, offset + 12, 12), NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture))
		{
		}

		public int DataLength { get; private set; }

		public int MessageType { get; private set; }

		public byte[] Header { get; private set; }
	}
}
