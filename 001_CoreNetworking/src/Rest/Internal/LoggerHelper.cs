using System;
using System.Globalization;
using Core.Tools;
using Core.Tools.Cryptography;

namespace Core.Networking.Rest.Internal
{
    /// <summary>
    /// Info logging of REST calls through Log; with encryption asked, each value is logged as an
    /// EncryptedString, never as plain text.
    /// </summary>
    internal static class LoggerHelper
    {
        public static void LogInfo(bool encrypt, string format, params object[] values)
        {
            if (encrypt)
            {
                values = Array.ConvertAll(values, v => (object)new EncryptedString(Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
            Log.Instance.LogInfo(format, values);
        }

        public static void LogInfo(this LoggerParams loggerParams, string format, params object[] values)
        {
            LogInfo(loggerParams.Encryption, format, values);
        }
    }
}
