/*
 * Checks that a connector that was built but never connected answers unsupported commands with
 * false. Only ConnectCOM also reports an unknown command through ErrorConnectingDevice.
 */
using System.Collections.Generic;
using DeviceConnections;
using Xunit;

namespace ZKInBioConnector.Tests
{
    public class UnsupportedCommandTests
    {
        [Fact]
        public void UnsupportedCommandsAnswerAsTheConnectorSaysAndReportTheUnknownCommand()
        {
            ZKInBioConnector connector = new ZKInBioConnector("7", "Front door", "Lobby", 0, "127.0.0.1", 4370, true, 1, "", false, false, true, false,
                null, false, -1, false, false, false, 0, false, 0, 0, 0, false, false, 0, false);
            List<DeviceConnErrorEventArgs> errors = new List<DeviceConnErrorEventArgs>();
            connector.ErrorConnectingDevice += (sender, e) => errors.Add(e);

            // EnableDevice fails quietly, raising no error.
            Assert.False(connector.EnableDevice(true));
            Assert.Empty(errors);

            Assert.False(connector.ConnectCOM());
            // The error carries the device's id, name and address as given to the constructor.
            DeviceConnErrorEventArgs error = Assert.Single(errors);
            Assert.Equal("7", error.IdDevice);
            Assert.Equal("Front door", error.Name);
            Assert.Equal("127.0.0.1", error.Ip);
            Assert.Equal("Device error: unknown command", error.Message);
        }
    }
}
