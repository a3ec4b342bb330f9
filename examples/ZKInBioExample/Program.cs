using System;
using System.Collections;
using System.Data;
using AccessUtils;

namespace ZKInBioExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            // Convert.ToInt32 throws FormatException when the second argument isn't a whole
            // number, so a bad port stops the program before any connection is tried.
            int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 4370;

            ZKInBioConnector.ZKInBioConnector connector = new ZKInBioConnector.ZKInBioConnector("1", "InBio", "", 0, ip, port, true, 1, "", false, false, true, false,
                null, false, -1, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            // Handlers are attached before ConnectEthernet so they are already in place for
            // anything raised once connecting starts.
            connector.ErrorConnectingDevice += (sender, e) => Console.WriteLine("Error on " + e.Name + ": " + e.Message);
            connector.UserVerify += (sender, e) => Console.WriteLine("User verified: pin " + e.CardNumber + " at door " + e.DoorId + ", " + e.Time);
            connector.InbioEventTriggerReceived += (sender, e) => Console.WriteLine("Event " + e.EventType + " at door " + e.DoorId + ", " + e.Time);

            bool connected = connector.ConnectEthernet();
            Console.WriteLine("ConnectEthernet " + ip + ":" + port + ": " + connected);

            if (!connected)
            {
                return 1;
            }

            // Keys 0 to 6 are the Sunday-to-Saturday slots that
            // DayScheduleBlock.GetTZStringZKInBio reads; the holiday keys 7 to 9 are left out and
            // would encode as 0 there.
            Hashtable week = new Hashtable();

            for (int day = 0; day < 7; day++)
            {
                week[day] = new ArrayList { new DayScheduleBlock { StartTime = new TimeSpan(8, 0, 0), EndTime = new TimeSpan(18, 0, 0) } };
            }

            Console.WriteLine("SetTZInfo 1: " + connector.SetTZInfo(1, week));

            string[] cards = { "1001", "1002" };
            string[] passwords = { "1234", "5678" };
            string[] templates = { "U2FtcGxlRmluZ2VyMQ==", "U2FtcGxlRmluZ2VyMg==" };

            // Pins run 1 and 2 while the arrays start at 0, hence pin - 1; each user is authorized
            // for time zone "1", written above, at door 1.
            for (int pin = 1; pin <= 2; pin++)
            {
                Console.WriteLine("SetUserInfo " + pin + ": " + connector.SetUserInfo(pin, "User " + pin, passwords[pin - 1], 0, true, cards[pin - 1], "", ""));
                Console.WriteLine("SetEnrollData " + pin + ": " + connector.SetEnrollData(pin, 0, 0, templates[pin - 1], 0));
                Console.WriteLine("SetUserAuthorize " + pin + ": " + connector.SetUserAuthorize(pin.ToString(), "1", 1));
            }

            Console.WriteLine("SendInbioInformation: " + connector.SendInbioInformation());

            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                // FingerPrints holds a nested DataTable per user, matching the column type
                // declared in AccessUtils.GenerateUserInformationTable.
                DataTable fingers = (DataTable)user["FingerPrints"];
                Console.WriteLine("User " + user["EnrollNumber"] + ": card " + user["CardNumber"] + ", password " + user["Password"] + ", " + fingers.Rows.Count + " fingerprint(s)"
                    + (fingers.Rows.Count > 0 ? " " + fingers.Rows[0]["Template"] : ""));
            }

            Console.WriteLine("SetDeviceTime: " + connector.SetDeviceTime(0));
            Console.WriteLine("UnlockDoor 1: " + connector.UnlockDoor(5, 1));

            DataTable log = connector.GetGeneralLogData(false, DateTime.MinValue, DateTime.Now);
            Console.WriteLine("Access log: " + log.Rows.Count + " record(s)");

            foreach (DataRow row in log.Rows)
            {
                Console.WriteLine(row["Time"] + " pin " + row["EnrollNumber"] + " door " + row["DoorId"] + " event " + row["EventType"] + " verify " + row["VerifyMode"]);
            }

            Console.WriteLine("Disconnect: " + connector.Disconnect());
            return 0;
        }
    }
}
