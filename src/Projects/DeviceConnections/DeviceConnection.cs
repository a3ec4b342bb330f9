/*
 * Abstract base for device connectors. The constructor fixes the device's identity, address and a
 * set of options, and every device operation is declared abstract for a subclass to implement
 * against its hardware. Subclasses share the protected state here, such as the connection flag and
 * the last-error value. They report through the three public handler fields, which start as empty
 * delegates so invoking them needs no null check. Logging helpers write console lines prefixed
 * with the device name.
 */
using System;
using System.Collections;
using System.Data;

namespace DeviceConnections
{
    public abstract class DeviceConnection
    {
        #region Variables

        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _inbioEventTrigger;

        /// <summary>
        /// These fields are not set by the constructor and start at their type defaults until a
        /// subclass assigns them.
        /// </summary>
        protected bool _connected;
        protected bool _isC3;
        protected LastError _lastError;
        protected string _lastErrorString;
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;

        /// <summary>
        /// These are public delegate fields rather than events: callers add handlers with +=, but
        /// outside code can also replace or invoke them directly. Starting each as an empty
        /// delegate means a raise with no subscribers still has a target, unless someone assigns
        /// null.
        /// </summary>
        public EventHandler<DeviceConnErrorEventArgs> ErrorConnectingDevice = delegate { };
        public EventHandler<DeviceConnVerifyEventArgs> UserVerify = delegate { };
        public EventHandler<InbioEventTriggerEventArgs> InbioEventTriggerReceived = delegate { };
        #endregion

        #region Construtor

        /// <summary>
        /// Arguments kept here go into protected fields or get-only properties; the properties
        /// can't be set after construction, so they stay fixed for the instance.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, int password, string ip, int port, bool enable, int machineNumber,
            string communicationPassword, bool timeDevice, bool accessDevice, bool isAdms, PushServer.PushServer pushServer,
            bool deleteMovimentsAfterImport, int inbioEventTrigger, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
        {
            _idDevice = idDevice;
            _name = name;
            _ip = ip;
            _inbioEventTrigger = inbioEventTrigger;
            Port = port;
            CommunicationPassword = communicationPassword;
            NeedSentTwoCards = needSentTwoCards;
            NumberToAddTwoCards = numberToAddTwoCards;
            AddHoursInDaylightSavings = addHoursInDaylightSavings;
            ValueAddInSummerTime = valueAddInSummerTime;
            RealTimeMovs = realTimeMovs;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Callers can only read this, but it is backed by the protected _ip field, which a
        /// subclass may still change.
        /// </summary>
        public string Ip
        {
            get { return _ip; }
        }

        public int Port { get; }
        public string CommunicationPassword { get; }
        public bool NeedSentTwoCards { get; }
        public int NumberToAddTwoCards { get; }
        public int AddHoursInDaylightSavings { get; }
        public int ValueAddInSummerTime { get; }
        public bool RealTimeMovs { get; }
        #endregion

        #region Methods

        protected void LogMessage(string message)
        {
            // Output is the device name, a colon and a space, then the message, e.g. "InBio:
            // connected".
            Console.WriteLine(_name + ": " + message);
        }

        protected void LogMessage(string message, Exception exc)
        {
            // Exception.ToString appends the exception type, message and stack trace after a
            // single space.
            LogMessage(message + " " + exc);
        }

        protected string GetStringFromLastError()
        {
            // Drops the first nine characters (the length of "E_DEVICE_") from the error's text
            // without checking them, then turns underscores into spaces and lowercases the rest: a
            // text E_DEVICE_X_Y becomes "Device error: x y". A text shorter than nine characters
            // makes Substring throw ArgumentOutOfRangeException.
            return "Device error: " + _lastError.ToString().Substring("E_DEVICE_".Length).Replace('_', ' ').ToLower();
        }
        #endregion

        #region Interface

        /// <summary>
        /// Any concrete connector must override every member in this region, since none has a base
        /// implementation.
        /// </summary>
        public abstract bool ConnectEthernet();
        public abstract string getDoorName();
        public abstract bool CheckConnection();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool Restart();
        public abstract bool ClearAdministrators();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract bool SetDeviceTime(int timeZoneGMT);
        public abstract bool CancelOperation();
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        /// <summary>
        /// The three SetEnrollData overloads differ only in the trailing templateBytes and
        /// versionFingerPrint arguments; Program calls this string-only form.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        /// <summary>
        /// The longer SetUserInfo overload adds hasAccess and a group id between the card number
        /// and the time strings; Program uses this shorter form with empty time strings.
        /// </summary>
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        /// <summary>
        /// Program reads the returned rows by column names that match
        /// AccessUtils.GenerateUserInformationTable.
        /// </summary>
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm);
        public abstract DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio);
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract string FirmwareVersion();
        public abstract string ProductCode();
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract int GetDeviceStatus(int dwInfo);
        /// <summary>
        /// Program reads the result by the column names of AccessUtils.GenerateGeneralLogTable,
        /// passing byPeriod false with a MinValue-to-now range.
        /// </summary>
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        /// <summary>
        /// Program passes a Hashtable keyed 0 to 6, each value an ArrayList of DayScheduleBlock,
        /// which is the layout DayScheduleBlock.GetTZStringZKInBio reads.
        /// </summary>
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock);
        /// <summary>
        /// Takes thirty slot values: three per weekday from Sunday to Saturday and three per
        /// holiday type. This is the same ten-by-three grid whose keys GetTZStringZKInBio writes.
        /// </summary>
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        /// <summary>
        /// Employee and time-zone ids are passed as strings; Program passes the pin as text, time
        /// zone "1" and door 1.
        /// </summary>
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SwitchRelay(string idDevices, int doorNumber, bool activate);
        public abstract bool InitSDK();
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        /// <summary>
        /// The three SetCompleteUserInfo overloads differ in whether a schedule group is passed,
        /// whether the card is a uint or a string, and whether faces come as bytes or as a
        /// DataTable.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces);
        public abstract DataTable GetNewRecords();
        public abstract bool Restart(string idDevice);
        /// <summary>
        /// This UnlockDoor overload adds a device id and a manualClosing flag; Program calls the
        /// two-argument form with delay 5 and door 1.
        /// </summary>
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool ReadCard();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool setInbioParameters(string value);
        public abstract bool setInbioEvents(string value);
        public abstract bool deleteInbioEvents(string value);
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract string ReadCardWithReturn();
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// Success comes back as the bool, and the text result comes back through the out
        /// parameter, which C# requires every override to assign before returning normally.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        public abstract bool SendInbioInformation();
        public abstract string ScreenShot(string path);
        public abstract bool SendTextLedPanel(int window, string text, string color, int font);
        public abstract bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height);
        public abstract bool SendPictureLedPanel(int window, int width, int height, string picture);
        public abstract bool SupremaRemoveDoor();
        public abstract bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType);
        public abstract bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout);
        public abstract bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper);
        public abstract bool ClearCountPeople();
        #endregion
    }
}
