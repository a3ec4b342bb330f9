/*
 * Shared helpers for the connector tests: one fixed port, plcommpro entry points for injecting
 * reader events and reading real-time logs, and factories that build or connect a connector. The
 * factories vary only the real-time, trigger and two-card options.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace ZKInBioConnector.Tests
{
    internal static class TestPanel
    {
        public const int Port = 4370;

        [DllImport("plcommpro")]
        public static extern int ReaderEvent(string ipAddress, int port, int pin, int cardNo, int door, int eventType, int inOutState, int verifyType);

        [DllImport("plcommpro")]
        public static extern int GetRTLog(IntPtr h, byte[] buffer, int bufferSize);

        /// <summary>
        /// All other constructor arguments are fixed; the optional parameters feed the real-time,
        /// trigger and two-card settings.
        /// </summary>
        public static ZKInBioConnector Create(string ip, bool realTimeMovs = false, int inbioEventTrigger = -1, bool needSentTwoCards = false, int numberToAddTwoCards = 0)
        {
            return new ZKInBioConnector("1", "Panel " + ip, "", 0, ip, Port, true, 1, "", false, false, true, false, null, false, inbioEventTrigger, false, false,
                needSentTwoCards, numberToAddTwoCards, false, 1, 0, 0, false, false, 0, realTimeMovs);
        }

        public static ZKInBioConnector Connect(string ip, bool realTimeMovs = false, int inbioEventTrigger = -1, bool needSentTwoCards = false, int numberToAddTwoCards = 0)
        {
            ZKInBioConnector connector = Create(ip, realTimeMovs, inbioEventTrigger, needSentTwoCards, numberToAddTwoCards);
            // Connect fails the calling test at once if ConnectEthernet returns false.
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        public static string[] Read(ZKInBioConnector connector, string table, string fields)
        {
            string text;
            Assert.True(connector.InbioData(0, table, fields, "", "", out text));
            // Reads a table through InbioData operation 0, drops trailing NULs, splits on CR LF
            // and skips the header line, leaving one comma-separated row per string.
            return text.TrimEnd('\0').Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
        }
    }
}
