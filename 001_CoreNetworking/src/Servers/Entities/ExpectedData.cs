/*
 * Two named values, header and data, for which part of a message is expected.
 */
namespace Core.Networking.Servers.Entities {

	internal enum ExpectedData {

		Header = 0,

		Data = 1

	}

}
