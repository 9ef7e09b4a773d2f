/*
 * Filters extended HTTP server logging: an entry reaches Log only when the configured level is not
 * None and is at or above the entry's level.
 */
using Core.Tools;

namespace Core.Networking.Servers.Internal
{
	/// <summary>
	/// Writes through Log the entries whose level the configured extended logging level reaches.
	/// </summary>
	internal class NetworkingExtendedLogger
	{
		public NetworkingExtendedLogger(HttpServerExtendedLoggingLevel extendedLoggingLevel)
		{
			ExtendedLoggingLevel = extendedLoggingLevel;
		}

		public HttpServerExtendedLoggingLevel ExtendedLoggingLevel { get; private set; }

		public bool Enabled
		{
			get { return ExtendedLoggingLevel != HttpServerExtendedLoggingLevel.None; }
		}

		public void LogDebug(HttpServerExtendedLoggingLevel level, string format, params object[] values)
		{
			// Enabled is checked first, so a None setting suppresses even an entry whose own level
			// is None, which the comparison alone would let through.
			if (Enabled && ExtendedLoggingLevel >= level)
			{
				Log.Instance.LogDebug(format, values);
			}
		}

		public void LogError(HttpServerExtendedLoggingLevel level, string format, params object[] values)
		{
			if (Enabled && ExtendedLoggingLevel >= level)
			{
				Log.Instance.LogError(format, values);
			}
		}
	}
}
