/*
 * Drives ZKInBioConnector end to end against panels reached on loopback addresses, with TestPanel
 * injecting reader events and reading tables back through InbioData. Several tests buffer users,
 * templates, authorizations and time zones with the Set calls and push them with
 * SendInbioInformation. The asserts then read the panel's tables or the connector's DataTables
 * instead of relying on return values alone. Each test uses its own address, and the whole-table
 * asserts rely on nothing else writing to it. The real-time test blocks its own event handler to
 * show that stopping waits for a delivery in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AccessUtils;
using DeviceConnections;
using Xunit;

namespace ZKInBioConnector.Tests
{
    public class ConnectorJobTests
    {
        /// <summary>
        /// Loads pin 5 and secondPin with a card, a password, one template and an authorization
        /// each, then sends everything in one SendInbioInformation call. As the userauthorize
        /// read-back shows, pin 5 is authorized on door 1 and secondPin on door 2, both under time
        /// zone 1. When secondGroup is given, it is buffered as secondPin's group before the send.
        /// </summary>
        private static void LoadTwoUsers(ZKInBioConnector connector, int secondPin, string secondGroup = null)
        {
            Assert.True(connector.SetUserInfo(5, "Ana", "1234", 0, true, "1005", "", ""));
            Assert.True(connector.SetUserInfo(secondPin, "Rui", "5678", 0, true, "2005", true, "3", "", ""));
            Assert.True(connector.SetEnrollData(5, 0, 0, "QUJDRA==", 0));
            // The second template goes in as finger 6, which is the value that reads back in the
            // FingerID column.
            Assert.True(connector.SetEnrollData(secondPin, 6, 0, "RUZHSA==", 0, new byte[0]));
            Assert.True(connector.SetUserAuthorize("5", "1", 1));
            Assert.True(connector.SetUserAuthorize(secondPin.ToString(), "1", 2));

            if (secondGroup != null)
            {
                Assert.True(connector.SetUserGroup(secondPin, secondGroup, 0));
            }

            Assert.True(connector.SendInbioInformation());
        }

        [Fact]
        public void ConnectChecksTheLinkAndDisconnects()
        {
            ZKInBioConnector connector = TestPanel.Create("127.0.0.10");
            // Before ConnectEthernet, both link checks must report false.
            Assert.False(connector.CheckConnection());
            Assert.False(connector.CheckConnect());

            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.CheckConnection());
            Assert.True(connector.CheckConnect());
            // Reads the private field h by reflection so the test can still pass it to GetRTLog
            // after Disconnect. The test expects -1 there, and false from a second Disconnect,
            // showing that the first Disconnect already closed the link.
            IntPtr session = (IntPtr)typeof(ZKInBioConnector).GetField("h", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connector);
            Assert.True(connector.Disconnect());
            Assert.Equal(-1, TestPanel.GetRTLog(session, new byte[256], 256));
            Assert.False(connector.Disconnect());

            // An empty address must fail to connect.
            Assert.False(TestPanel.Create("").ConnectEthernet());
        }

        [Fact]
        public void RealTimeReadsRaiseUserVerifyAndTheTriggerOnlyWhileStarted()
        {
            // Real-time reads are on, and event type 202 is configured as the trigger.
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.11", realTimeMovs: true, inbioEventTrigger: 202);
            List<DeviceConnVerifyEventArgs> verified = new List<DeviceConnVerifyEventArgs>();
            List<InbioEventTriggerEventArgs> triggers = new List<InbioEventTriggerEventArgs>();
            ManualResetEvent inTick = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            // The handler signals inTick and then blocks on release, which holds the connector
            // inside its first delivery.
            connector.UserVerify += (sender, e) => { lock (verified) verified.Add(e); inTick.Set(); release.WaitOne(); };
            connector.InbioEventTriggerReceived += (sender, e) => { lock (triggers) triggers.Add(e); };

            // ReaderEvent takes ip, port, pin, card, door, event type, in/out state and verify
            // type. The asserts below expect the pin (5 here) in CardNumber, not the card 1005.
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.11", TestPanel.Port, 5, 1005, 2, 0, 1, 4));
            Assert.True(inTick.WaitOne(15000));
            // StopRealTimeReads must not return while the handler is blocked: the 500 ms wait
            // fails, and the call completes with true only after release.
            Task<bool> stop = Task.Run(() => connector.StopRealTimeReads());
            Assert.False(stop.Wait(500));
            release.Set();
            Assert.True(stop.Result);
            // This event arrives while reads are stopped. The 11-second sleep leaves time for a
            // running reader to pick it up, and the single entry shows nothing was raised.
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.11", TestPanel.Port, 6, 1006, 1, 202, 0, 1));
            Thread.Sleep(11000);
            Assert.Single(verified);

            // After restarting, the queued event must arrive; the loop polls up to 150 × 100 ms,
            // or 15 seconds, for the trigger.
            Assert.True(connector.StartRealTimeReads());
            for (int i = 0; i < 150 && triggers.Count == 0; i++)
            {
                Thread.Sleep(100);
            }

            connector.Disconnect();
            lock (verified)
            {
                // The pin 6 event is raised both as a UserVerify and, with its type 202, as the
                // one trigger.
                Assert.Equal(2, verified.Count);
                Assert.Equal(5, verified[0].CardNumber);
                Assert.Equal(4, verified[0].VerifyMode);
                Assert.Equal(1, verified[0].InOutState);
                Assert.Equal("2", verified[0].DoorId);
                Assert.Equal(0, verified[0].EventType);
                Assert.Equal(6, verified[1].CardNumber);
            }

            InbioEventTriggerEventArgs trigger = Assert.Single(triggers);
            Assert.Equal(202, trigger.EventType);
            Assert.Equal(1, trigger.DoorId);
            Assert.True(trigger.Activate);
        }

        [Fact]
        public void SendInbioInformationReplacesTheUsersOldRecordsAndWritesTheBufferedTables()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.12");
            // Sends the two users once; the second LoadTwoUsers below sends them again, this time
            // with a group for pin 6.
            LoadTwoUsers(connector, 6);

            Hashtable week = new Hashtable();
            week[0] = new ArrayList { new DayScheduleBlock { StartTime = new TimeSpan(8, 0, 0), EndTime = new TimeSpan(12, 0, 0) } };
            string holiday;
            // The 30 numbers fill Sun through Hol3 in order, three slots a day. Time zone 1
            // therefore reads back SunTime1 = 1, ThuTime1 = 13 (the thirteenth value) and
            // Hol3Time3 = 30.
            Assert.True(connector.SetTimeZone("1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30));
            // Key 0 is Sunday, so 08:00–12:00 lands in time zone 2's SunTime1 as (800 << 16) +
            // 1200 = 52430000.
            Assert.True(connector.SetTZInfo(2, week));
            // The holiday row goes straight to the panel through InbioData operation 1 instead of
            // the buffer.
            Assert.True(connector.InbioData(1, "holiday", "Holiday=1\tHolidayType=2", "", "", out holiday));
            // Sending again must replace the users' rows, not add to them. The reads below expect
            // exactly two users, with group 4 now on pin 6, and the buffered time zones written as
            // well.
            LoadTwoUsers(connector, 6, "4");

            // Pin 5 was given no group, so its Group column reads empty.
            Assert.Equal(new[] { "1005,5,1234,", "2005,6,5678,4" }, TestPanel.Read(connector, "user", "CardNo\tPin\tPassword\tGroup"));
            Assert.Equal(new[] { "5,0,1,QUJDRA==,8", "6,6,1,RUZHSA==,8" }, TestPanel.Read(connector, "templatev10", "Pin\tFingerID\tValid\tTemplate\tSize"));
            Assert.Equal(new[] { "5,1,1", "6,1,2" }, TestPanel.Read(connector, "userauthorize", "Pin\tAuthorizeTimezoneId\tAuthorizeDoorId"));
            Assert.Equal(new[] { "1,1,13,30", "2," + ((800 << 16) + 1200) + ",0,0" }, TestPanel.Read(connector, "timezone", "TimezoneId\tSunTime1\tThuTime1\tHol3Time3"));
            Assert.Equal(new[] { "1,2" }, TestPanel.Read(connector, "holiday", "Holiday\tHolidayType"));
        }

        [Fact]
        public void UsersReadBackWithTheirCardsAndFingerprints()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.13");
            LoadTwoUsers(connector, 6);

            DataTable all = connector.GetAllUserInfo();
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal("5", all.Rows[0]["EnrollNumber"]);
            Assert.Equal("1234", all.Rows[0]["Password"]);
            Assert.Equal("1005", all.Rows[0]["CardNumber"]);
            Assert.Equal("2005", all.Rows[1]["CardNumber"]);
            // Each user row carries its templates as a nested DataTable in the FingerPrints
            // column.
            DataTable fingers = (DataTable)all.Rows[0]["FingerPrints"];
            Assert.Equal(0, fingers.Rows[0]["FingerId"]);
            Assert.Equal("QUJDRA==", fingers.Rows[0]["Template"]);
            Assert.Equal(8, fingers.Rows[0]["Size"]);

            // With all three flags false, the users still come back, but FingerPrints is an empty
            // table.
            DataTable withoutFingers = connector.GetAllUserInfo(false, false, false);
            Assert.Equal(2, withoutFingers.Rows.Count);
            Assert.Empty(((DataTable)withoutFingers.Rows[1]["FingerPrints"]).Rows);

            DataTable one = connector.GetUserInfo(6);
            Assert.Equal("6", Assert.Single(one.Rows.Cast<DataRow>())["EnrollNumber"]);
            Assert.Equal("2005", one.Rows[0]["CardNumber"]);
            Assert.Equal("RUZHSA==", ((DataTable)one.Rows[0]["FingerPrints"]).Rows[0]["Template"]);

            // Filtered by door 2, only pin 6 comes back, since it is the one user authorized
            // there.
            DataTable door2 = connector.GetAllUserInfoInbioDoors(true, 2);
            Assert.Equal("6", Assert.Single(door2.Rows.Cast<DataRow>())["EnrollNumber"]);
            Assert.Equal("2005", door2.Rows[0]["CardNumber"]);

            // Expected to return pin 5's single template as a one-row table.
            DataTable enroll = connector.GetEnrollDataStr(5, 1, 0);
            Assert.Equal("QUJDRA==", Assert.Single(enroll.Rows.Cast<DataRow>())["Template"]);
        }

        [Fact]
        public void WithTwoCardsTheSecondPinIsHiddenFoldedInTheLogAndDeletedWithTheUser()
        {
            // Two-card mode with an offset of 1000: the second user's pin is 1005 = 5 + 1000, so
            // it is handled as pin 5's second card.
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.14", needSentTwoCards: true, numberToAddTwoCards: 1000);
            LoadTwoUsers(connector, 1005);

            // Only pin 5 is listed; the 1005 record stays hidden.
            Assert.Equal("5", Assert.Single(connector.GetAllUserInfo().Rows.Cast<DataRow>())["EnrollNumber"]);
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.14", TestPanel.Port, 1005, 2005, 1, 0, 0, 4));
            // A reader event for pin 1005 is logged under pin 5.
            Assert.Equal("5", Assert.Single(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>())["EnrollNumber"]);

            // Deleting pin 5 removes the user and userauthorize rows of both pins, while the test
            // expects pin 1005's template row to remain.
            Assert.True(connector.DeleteEnrollData(5, 0));
            Assert.Empty(TestPanel.Read(connector, "user", "Pin"));
            Assert.Empty(TestPanel.Read(connector, "userauthorize", "Pin"));
            Assert.Equal(new[] { "1005" }, TestPanel.Read(connector, "templatev10", "Pin"));
        }

        [Fact]
        public void TheAccessLogIsReadWithPanelTimesDecodedAndCleared()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.15");
            DateTime july = new DateTime(2026, 7, 15, 10, 20, 30);
            // The panel packs time as seconds, counting 31-day months and 12-month years from
            // 2000. For 2026-07-15 10:20:30 that is (26·372 + 6·31 + 14) = 9872 days, then ×24 +
            // 10 = 236938 hours, then ×3600 + 1230 = 852978030.
            int encoded = (((july.Year - 2000) * 12 * 31 + (july.Month - 1) * 31 + july.Day - 1) * 24 + july.Hour) * 3600 + july.Minute * 60 + july.Second;
            Assert.True(connector.setInbioParameters("DateTime=" + encoded));
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.15", TestPanel.Port, 7, 1007, 3, 0, 1, 4));
            // A second event with pin 0 and type 200; the log read below still expects only one
            // row, pin 7's.
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.15", TestPanel.Port, 0, 0, 1, 200, 0, 0));

            DataRow row = Assert.Single(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>());
            Assert.Equal("7", row["EnrollNumber"]);
            Assert.Equal(4, row["VerifyMode"]);
            Assert.Equal(1, row["InOutMode"]);
            Assert.Equal("3", row["DoorId"]);
            Assert.Equal(0, row["EventType"]);
            // The decoded time is expected one hour later when July falls in local daylight saving
            // time. The 5-second window allows for the panel clock running between setting it and
            // the event.
            DateTime expected = july.AddHours(TimeZoneInfo.Local.IsDaylightSavingTime(july) ? 1 : 0);
            Assert.InRange((DateTime)row["Time"], expected, expected.AddSeconds(5));

            List<DeviceConnErrorEventArgs> errors = new List<DeviceConnErrorEventArgs>();
            connector.ErrorConnectingDevice += (sender, e) => errors.Add(e);
            // GetNewRecords is expected to return that same single row and to raise exactly one
            // ErrorConnectingDevice.
            Assert.Single(connector.GetNewRecords().Rows);
            Assert.Single(errors);

            // After ClearLog, the log must read empty.
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows);
        }

        [Fact]
        public void DoorsOpenOnlyWhereThePanelHasThemAndThePanelRestarts()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.16");

            // Doors 1 and 4 open, but this panel has no door 9, so that call fails.
            Assert.True(connector.UnlockDoor(5, 1));
            Assert.True(connector.UnlockDoor("1", 300, 4, false));
            Assert.False(connector.UnlockDoor(5, 9));
            Assert.True(connector.Restart());
        }

        [Fact]
        public void SettingTheClockStampsLaterEvents()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.17");

            Assert.True(connector.SetInBioConfigurations("1", "2", "3", "4", 5, 5, 5, 5, 2, 2, 2, 2, "Nenhum", "Abertura normal", "Fecho normal", "", 10, 10, 10, 10, true, true, true, true));
            // Moves the panel clock three hours ahead of local time, so the event's Time is
            // expected near Now + 3 h, within −2 to +5 seconds.
            Assert.True(connector.SetDeviceTime(3));
            DateTime expected = DateTime.Now.AddHours(3);
            Assert.Equal(0, TestPanel.ReaderEvent("127.0.0.17", TestPanel.Port, 8, 1008, 1, 0, 0, 1));

            DataRow row = Assert.Single(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>());
            Assert.InRange((DateTime)row["Time"], expected.AddSeconds(-2), expected.AddSeconds(5));
            // A second connector for the same address that was never connected must fail to set
            // parameters.
            Assert.False(TestPanel.Create("127.0.0.17").setInbioParameters("Door1Drivertime=5"));
        }

        [Fact]
        public void LinkageAndMultiCardGroupsAreSetAndDeleted()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.18");

            // Writes one linkage row to inoutfun, which EventType=0 then deletes.
            Assert.True(connector.setInbioEvents("EventType=0\tInAddr=1\tOutType=0\tOutAddr=2\tOutTime=5"));
            Assert.Equal(new[] { "0,2" }, TestPanel.Read(connector, "inoutfun", "EventType\tOutAddr"));
            Assert.True(connector.deleteInbioEvents("EventType=0"));
            Assert.Empty(TestPanel.Read(connector, "inoutfun", ""));

            // Writing entry 1 a second time replaces its row, and unset group values read back as
            // 0.
            Assert.True(connector.setInbioMultiCard("1", "1", "2", "3", "", "", ""));
            Assert.True(connector.setInbioMultiCard("2", "1", "4", "", "", "", ""));
            Assert.True(connector.setInbioMultiCard("1", "1", "5", "", "", "", ""));
            Assert.Equal(new[] { "1,1,5,0,0,0,0", "2,1,4,0,0,0,0" }, TestPanel.Read(connector, "multimcard", ""));
            // Entry 1 is deleted through the first parameter, and entry 2 through the second
            // parameter, 4, which appears in its row.
            Assert.True(connector.deleteInbioMultiCard("1", ""));
            Assert.True(connector.deleteInbioMultiCard("", "4"));
            Assert.Empty(TestPanel.Read(connector, "multimcard", ""));
        }

        [Fact]
        public void InbioDataReadsWritesAndDeletesATableDirectly()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.19");
            string result;

            // Operation 1 writes a row, 0 reads the given fields of rows matching the filter, and
            // 2 deletes matching rows.
            Assert.True(connector.InbioData(1, "firstcard", "DoorID=1\tTimezoneID=2", "", "", out result));
            Assert.True(connector.InbioData(1, "firstcard", "DoorID=2\tTimezoneID=3", "", "", out result));
            Assert.True(connector.InbioData(0, "firstcard", "TimezoneID", "DoorID=2", "", out result));
            // The read answer is CR LF separated with the header line first, and is padded with
            // NUL characters that TrimEnd removes.
            Assert.Equal("TimezoneID\r\n3\r\n", result.TrimEnd('\0'));
            Assert.True(connector.InbioData(2, "firstcard", "DoorID=1", "", "", out result));
            Assert.Equal(new[] { "2,3" }, TestPanel.Read(connector, "firstcard", ""));
            // An unknown table fails for both writing and reading.
            Assert.False(connector.InbioData(1, "nosuchtable", "DoorID=1", "", "", out result));
            Assert.False(connector.InbioData(0, "nosuchtable", "", "", "", out result));
        }
    
        [Fact]
        public void ClearAllDataEmptiesEveryTableItLoaded()
        {
            ZKInBioConnector connector = TestPanel.Connect("127.0.0.20");
            LoadTwoUsers(connector, 6);
            Assert.True(connector.SetTimeZone("1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30));
            // LoadTwoUsers has already sent once, so a second SendInbioInformation is needed to
            // write time zone 1.
            Assert.True(connector.SendInbioInformation());
            Assert.True(connector.setInbioEvents("EventType=0\tInAddr=1\tOutType=0\tOutAddr=2\tOutTime=5"));
            Assert.True(connector.setInbioMultiCard("1", "1", "2", "3", "", "", ""));

            // ClearAllData must empty all six tables filled above.
            Assert.True(connector.ClearAllData());
            foreach (string table in new[] { "user", "templatev10", "userauthorize", "timezone", "inoutfun", "multimcard" })
            {
                Assert.Empty(TestPanel.Read(connector, table, ""));
            }
        }
    }
}
