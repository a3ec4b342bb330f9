using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AccessUtils;
using DeviceConnections;
using PushServer;

namespace ZKInBioConnector
{
    /// <summary>
    /// One instance per panel: the handle, the poll timer and the staging lists are all instance
    /// state, so two panels sharing an instance would mix their staged rows and their connection.
    /// The C3 flag chosen in the constructor decides throughout whether the fingerprint template
    /// table is read, written, staged or deleted.
    /// </summary>
    public class ZKInBioConnector : DeviceConnection
    {
        #region Variables

        /// <summary>
        /// Native connection handle returned by Connect and passed to every plcommpro call.
        /// IntPtr.Zero means no connection: ConnectEthernet only calls Connect while it is zero and
        /// reuses a non-zero handle as is, and Disconnect resets it to zero after closing it.
        /// </summary>
        private IntPtr h = IntPtr.Zero;
        /// <summary>
        /// Poll timer for the real-time log; its Elapsed handler runs on a thread-pool thread and
        /// is guarded by locking on the timer object itself, the same lock StopRealTimeReads takes.
        /// </summary>
        private System.Timers.Timer realTime = new System.Timers.Timer();
        
        /// <summary>
        /// Staged rows for the user table, each a tab-separated list of Name=value pairs; filled by
        /// PerformSetUserInfo, SetUserGroup and InbioData, and sent and cleared by
        /// SendInbioInformation.
        /// </summary>
        private ArrayList listUser = new ArrayList();
        /// <summary>
        /// Staged rows for the userauthorize table (Pin, timezone id, door id), filled by
        /// SetUserAuthorize and InbioData and flushed by SendInbioInformation after the user rows.
        /// </summary>
        private ArrayList listUserAuthorize= new ArrayList();
        /// <summary>
        /// Staged holiday rows; in this class only InbioData with type 1 adds to it.
        /// </summary>
        private ArrayList listHoliday = new ArrayList();
        /// <summary>
        /// Staged timezone rows built by SetTZInfo, SetTimeZone or passed through InbioData;
        /// SendInbioInformation sends them after holidays.
        /// </summary>
        private ArrayList listTimezone = new ArrayList();
        /// <summary>
        /// Staged fingerprint template rows from PerformSetEnrollData and InbioData;
        /// SendInbioInformation sends them only when the panel is not a C3.
        /// </summary>
        private ArrayList listTemplatev10 = new ArrayList();

        /// <summary>
        /// Distinct "Pin=N" filters for every user touched by a staged write. SendInbioInformation
        /// joins them with "\r\n" and deletes those Pins from user, userauthorize and (non-C3)
        /// templatev10 before sending the new rows, so a re-sent user replaces rather than
        /// duplicates the old record.
        /// </summary>
        private ArrayList listDelete = new ArrayList();

        /// <summary>
        /// Connect is loaded from an absolute system path while every other import names the DLL
        /// alone and relies on the normal DLL search order. Throughout this class a result of zero
        /// or more from these functions is treated as success and a negative one as failure.
        /// </summary>
        [DllImport(@"C:\WINDOWS\system32\plcommpro.dll")]
        public static extern IntPtr Connect(string Parameters);

        [DllImport(@"plcommpro.dll")]
        public static extern int PullLastError();
        
        /// <summary>
        /// Fills the caller's buffer with pending real-time events as text and returns a
        /// non-negative value on success; callers pass ref buffer[0] so the library writes straight
        /// into the managed array, with buffersize as its limit.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int GetRTLog(IntPtr h, ref byte buffer, int buffersize);

        [DllImport(@"plcommpro.dll")]
        public static extern void Disconnect(IntPtr h);

        /// <summary>
        /// Runs a panel operation chosen by operationid with four integer parameters; UnlockDoor
        /// calls it with 1 and Restart with 3.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int ControlDevice(IntPtr h, int operationid, int param1, int param2, int param3, int param4, string options);

        /// <summary>
        /// Deletes rows of a panel table that match the data filter. This class passes "Pin=N"
        /// filters joined by "\r\n", "*" for the whole transaction table, or an empty string from
        /// ClearAllData.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int DeleteDeviceData(IntPtr h, string tablename, string data, string options);

        /// <summary>
        /// Writes panel parameters given as comma-separated Name=value items, as built by
        /// SetDeviceTime and SetInBioConfigurations.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int SetDeviceParam(IntPtr h, string itemvalues);
        
        /// <summary>
        /// Reads a panel table into the buffer. The filename argument receives the tab-separated
        /// list of fields to return and filter a condition such as "Pin=5"; the parsers here expect
        /// a header row of field names followed by rows separated by "\r\n", with fields in the
        /// requested order separated by commas.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int GetDeviceData(IntPtr h, ref byte buffer, int buffersize, string tablename, string filename, string filter, string options );

        /// <summary>
        /// Writes one or more rows to a panel table; each row is tab-separated Name=value pairs and
        /// several rows are joined with "\r\n", the format SendInbioInformation builds.
        /// </summary>
        [DllImport(@"plcommpro.dll")]
        public static extern int SetDeviceData(IntPtr h, string tablename, string data, string options);
        #endregion

        #region Construtor

        /// <summary>
        /// Every argument except isC3 goes to the base DeviceConnection; isC3 only selects which
        /// device-type enums this instance reports and, through _isC3, whether fingerprint tables
        /// are used.
        /// </summary>
        public ZKInBioConnector(string idDevice, string name, string location, int password, string ip, int port, bool enable, int machineNumber, 
            string communicationPassword, bool isC3, bool timeDevice, bool accessDevice, bool isAdms, PushServer.PushServer pushServer, 
            bool deleteMovimentsAfterImport, int inbioEventTrigger, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, 
            int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs) :
            base(idDevice, name, location, password, ip, port, enable, machineNumber, communicationPassword, timeDevice, accessDevice, isAdms, pushServer ,deleteMovimentsAfterImport, inbioEventTrigger, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, 
            addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            // System.Timers.Timer takes milliseconds, so the real-time log is polled every 10
            // seconds once enabled.
            realTime.Interval = 10000;
            realTime.Elapsed += new System.Timers.ElapsedEventHandler(RealTime_Elapsed);
            // The timer stays off until ConnectEthernet obtains a handle and calls
            // StartRealTimeReads, so no poll runs before a connection exists.
            realTime.Enabled = false;
            _isC3 = isC3;

            // C3 panels report the ZK_C3 types and skip the templatev10 table everywhere in this
            // class; any other value is treated as an InBio panel.
            if (isC3)
            {
                _deviceType = DevicesType.ZK_C3;
                _timeTrackDeviceType = TimeTrackDevicesType.ZK_C3;
            }
            else
            {
                _deviceType = DevicesType.ZK_IN_BIO;
                _timeTrackDeviceType = TimeTrackDevicesType.ZK_IN_BIO;
            }
        }
        #endregion Construtor

        /// <summary>
        /// Timer callback: polls the real-time log once under the timer lock. Because
        /// StopRealTimeReads takes the same lock, a caller stopping the timer waits until a poll
        /// already in progress has finished before it talks to the panel.
        /// </summary>
        private void RealTime_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (realTime)
            {
                // A tick can already be queued when StopRealTimeReads disables the timer; checking
                // Enabled inside the lock makes such a late tick return without touching the
                // panel.
                if (!realTime.Enabled)
                {
                    return;
                }

                // Turning the timer off during the poll keeps further ticks from piling up behind
                // the lock; re-enabling it afterwards restarts the 10-second interval from the end
                // of this poll.
                realTime.Enabled = false;
                proccessRtLog();
                realTime.Enabled = true;
            }
        }

        #region Eventos

        public void CtrlBioComm_OnAlarm(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnAttTransaction(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnConnected(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnDeleteTemplate(object sender, EventArgs e)
        {

        }
        
        public void CtrlBioComm_OnDisConnected(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnDoor(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnEMData(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnEmptyCard(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnEnrollFinger(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnFinger(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnFingerFeature(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnHIDNum(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnKeyPress(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnNewUser(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnVerify(object sender, EventArgs e)
        {

        }

        public void CtrlBioComm_OnWriteCard(object sender, EventArgs e)
        {

        }
        #endregion

        #region Implementação da interface

        /// <summary>
        /// Opens the TCP connection if no handle exists and reports the outcome: on success it
        /// marks the instance connected and starts the poll timer, on failure it marks it
        /// disconnected and stops the timer. An exception is reported as E_DEVICE_CONNECTION
        /// through ErrorConnectingDevice and yields false.
        /// </summary>
        public override bool ConnectEthernet()
        {
            bool result = false;

            try
            {
                string pass = CommunicationPassword;
                string connstr = "protocol=TCP,ipaddress=" + Ip + ",port=" + Port +
                ",timeout=5000,passwd=" + pass;

                // A non-zero handle is kept and reported as connected without a fresh Connect, so
                // a call on an already-connected instance only restarts the timer.
                if (h == IntPtr.Zero)
                {
                    h = Connect(connstr);
                }

                Thread.Sleep(100);

                // Connect returns IntPtr.Zero when it cannot reach the panel, which is the only
                // failure signal checked here.
                if (h == IntPtr.Zero)
                {
                    _connected = false;
                    result = false;
                    StopRealTimeReads();
                }
                else
                {
                    StartRealTimeReads();
                    _connected = true;
                    result = true;
                }

                return result;
            }
            catch (Exception exc)
            {
                _lastError = LastError.E_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Door names are not read from this panel; callers always get an empty string.
        /// </summary>
        public override string getDoorName()
        {
            return "";
        }

        private void realTime_Tick(object sender, EventArgs e)
        {
            proccessRtLog();
        }

        /// <summary>
        /// Reads one batch of real-time events and turns each record into notifications. Each
        /// record is comma-separated as time, a user or card number, an unused field, door id,
        /// event type, in/out state and verify mode. Records whose second field is "0" are skipped;
        /// event types matching _inbioEventTrigger raise InbioEventTriggerReceived, non-zero
        /// numbers with an event type other than 255 raise UserVerify, and types 220 and 221 raise
        /// InbioEventTriggerReceived as auxiliary inputs.
        /// </summary>
        private void proccessRtLog()
        {
            try
            {
                int result = 0;
                // A 256-byte buffer holds only a few records per poll; events left over are read
                // on the next tick, 10 seconds later.
                int bufferSize = 256;

                int verify = 0;
                int inOutState = 0;
                int cardNumber = 0;
                string[] movements;
                string[] movArray;

                byte[] buffer = new byte[bufferSize];
                DateTime dte;
                
                if (h != IntPtr.Zero)
                {
                    try
                    {
                        try
                        {
                            // Passing ref buffer[0] hands the library the address of the array's
                            // first byte so it writes the events in place.
                            result = GetRTLog(h, ref buffer[0], bufferSize);
                        }
                        catch (Exception exc)
                        {
                            // A native exception is logged and mapped to -1 so the parsing below
                            // is skipped for this tick instead of failing the callback.
                            result = -1;
                            LogMessage("GetRTLog - exception  ", exc);
                            LogMessage("GetRTLog - message  " + exc.Message);
                            LogMessage("GetRTLog - source  " + exc.Source);
                            LogMessage("GetRTLog - StackTrace  " + exc.StackTrace);
                        }

                        if (result >= 0)
                        {
                            // The buffer is decoded whole, so text after the returned records is
                            // NUL characters; that tail forms a final segment which has fewer than
                            // three comma fields and is ignored by the length check below.
                            string allMoves = System.Text.Encoding.Default.GetString(buffer);
                            movements = allMoves.Split('\r');

                            foreach (string move in movements)
                            {

                                movArray = move.Split(',');

                                // Records need more than two fields and a second field other than
                                // "0". For example "2021-03-15 10:30:20,123,0,1,0,0,1" passes,
                                // giving number 123, door "1", event type 0, in/out state 0 and
                                // verify mode 1.
                                if (movArray.Length > 2 &&
                                    movArray[1] != "0")
                                {
                                    dte = Convert.ToDateTime(movArray[0]);
                                    cardNumber = Convert.ToInt32(movArray[1]);
                                    string doorId = movArray[3];
                                    int inOutType = Convert.ToInt32(movArray[4]);
                                    inOutState = Convert.ToInt32(movArray[5]);
                                    verify = Convert.ToInt32(movArray[6]);

                                    // A negative _inbioEventTrigger disables this check; otherwise
                                    // a matching event type is forwarded, and the same record can
                                    // still raise UserVerify below.
                                    if (_inbioEventTrigger >= 0 && inOutType == _inbioEventTrigger)
                                    {
                                        LogMessage("Trigger event in all inbios in zone");
                                        InbioEventTriggerReceived(this, new InbioEventTriggerEventArgs(_idDevice, _name, inOutType, true, dte, Convert.ToInt32(doorId), inOutState, verify));
                                    }

                                    // Event type 255 and a zero number never produce a
                                    // verification; only the two auxiliary-input types 220 and 221
                                    // are forwarded from that branch.
                                    if (cardNumber != 0 && inOutType != 255)
                                    {
                                        UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, cardNumber, verify, dte, inOutState, "-1", doorId, -1, inOutType));
                                    }
                                    else if (inOutType == 220 || inOutType == 221)
                                    {
                                        LogMessage("Auxiliary Input Event");
                                        InbioEventTriggerReceived(this, new InbioEventTriggerEventArgs(_idDevice, _name, inOutType, true, dte, Convert.ToInt32(doorId), inOutState, verify));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                    }

                }
            }
            catch (Exception ex)
            {
                LogMessage("", ex);
            }
        }
        
        /// <summary>
        /// Treats the link as alive when a real-time log read returns zero or more; any exception
        /// from the native call counts as not connected. The read consumes pending events, so
        /// events fetched by this check are not passed to the poll.
        /// </summary>
        public override bool CheckConnection()
        {
            bool result = false;
            int bufferSize = 256;

            byte[] buffer = new byte[bufferSize];
            try
            {
                if (GetRTLog(h, ref buffer[0], bufferSize) >= 0)
                {
                    result = true;
                }

                Thread.Sleep(100);
            }
            catch (Exception exc)
            {
            }

            return result;
        }

        /// <summary>
        /// Same probe as CheckConnection, but exceptions from the native call reach the caller
        /// instead of turning into false.
        /// </summary>
        public bool CheckConnect()
        {
            bool result = false;
            
            int bufferSize = 256;

            byte[] buffer = new byte[bufferSize];

            if (GetRTLog(h, ref buffer[0], bufferSize) >= 0)
            {
                result = true;
            }

            Thread.Sleep(100);

            return result;
        }
        
        /// <summary>
        /// Serial connection is not offered by this class: the call always records
        /// E_DEVICE_UNKNOWN_COMMAND, raises ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Stops the poll timer before closing the handle so no poll uses it while it is being
        /// released; returns false without any call when there is no handle.
        /// </summary>
        public override Boolean Disconnect()
        {
            try
            {
                if (h != IntPtr.Zero)
                {
                    StopRealTimeReads();

                    Thread.Sleep(100);

                    // With an IntPtr argument this resolves to the native Disconnect import, not
                    // to this parameterless override.
                    Disconnect(h);
                    h = IntPtr.Zero;
                    _connected = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                _lastError = LastError.E_DEVICE_DISCONNECTION;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Enabling or disabling the panel has no effect here; the result is always false.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            try
            {
                return false ;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_STATUS_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sends operation 3 through ControlDevice without pausing the poll timer; true only when
        /// the library returns zero or more.
        /// </summary>
        public override bool Restart()
        {
            try
            {
                if (ControlDevice(h, 3, 0, 0, 0, 0, "") >= 0)
                {
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    Thread.Sleep(100);
                    return false;
                }
            }
            catch
            {
                _lastError = LastError.E_DEVICE_RESTART_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Returns true without contacting the panel.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CLEAR_ADM_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Opens a door through ControlDevice operation 1 with the poll timer paused, then restarts
        /// the timer on every exit path: success, library failure or exception.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                StopRealTimeReads();

                // Delays above 254 are capped at 254 except for exactly 255, which is passed
                // through unchanged; for example 300 becomes 254, 255 stays 255 and 10 stays 10.
                if (delay > 254 && delay != 255)
                {
                    delay = 254;
                }

                LogMessage(string.Format("Will try to open door {0}, delay {1}, device {2}", doorNumber, delay, _name));

                // Parameters are door number, 1, then the delay; a negative return is reported
                // only through the log and a false result, with no ErrorConnectingDevice event.
                if (ControlDevice(h, 1, doorNumber, 1, delay, 0, "") >= 0)
                {
                    Thread.Sleep(100);
                    StartRealTimeReads();
                    LogMessage(string.Format("Door {0} open with success", doorNumber));
                    return true;
                }
                else
                {
                    LogMessage("Door open failed first time, " + _name);
                    StartRealTimeReads();
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.E_DEVICE_UNLOCK_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Deletes the entire transaction table with the "*" filter; byPeriod, startDate and
        /// endDate do not narrow the deletion.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            bool result = true;
            StopRealTimeReads();

            try
            {
                // result starts as true, so only a negative return code turns it false; an
                // exception returns false before the timer is restarted at the end of the method.
                if (DeleteDeviceData(h, "transaction", "*", "") >= 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                Thread.Sleep(100);
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_CLEAR_LOG_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

            StartRealTimeReads();
            return result;
        }
        
        /// <summary>
        /// Empties the panel's configuration and log tables in sequence with 100 ms between calls,
        /// then restarts the poll timer.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                StopRealTimeReads();
                int result = 0;

                // Return codes are summed rather than checked one by one, so every table is
                // attempted and success is judged by the total being zero or more.
                result += DeleteDeviceData(h, "user", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "userauthorize", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "holiday", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "timezone", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "firstcard", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "inoutfun", "", "");
                Thread.Sleep(100);
                result += DeleteDeviceData(h, "transaction", "", "");
                Thread.Sleep(100);
                // C3 panels skip the templatev10 and multimcard deletions, matching the tables
                // this class uses only for InBio panels.
                if (!_isC3)
                {
                    result += DeleteDeviceData(h, "templatev10", "", "");
                    Thread.Sleep(100);
                    result += DeleteDeviceData(h, "multimcard", "", "");
                }

                StartRealTimeReads();

                if (result >= 0)
                    return true;
                else
                    return false;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_CLEAR_ALL_DATA_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Removes one user's templates (non-C3), authorizations and user record in that order,
        /// returning false at the first negative result; then, when two-card mode is on, removes
        /// the companion user created for the second card. The poll timer is restarted on every
        /// exit.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            try
            {
                StopRealTimeReads();

                string tableName = "templatev10";
                string deviceDataFilter = "Pin=" + dwEnrollnumber.ToString();
                string options = "";

                LogMessage("delete from device " + _name + " dwEnrollnumber: " + dwEnrollnumber);

                int result = 0;

                // Templates are deleted first on InBio panels; C3 panels have no templatev10 table
                // in this class, so the method starts with userauthorize.
                if (!_isC3)
                {
                    LogMessage("delete from " + tableName + " devdatfilter " + deviceDataFilter);
                    result = DeleteDeviceData(h, tableName, deviceDataFilter, options);
                    LogMessage("result: " + result);

                    if (result < 0)
                    {
                        StartRealTimeReads();
                        return false;
                    }

                    Thread.Sleep(100);
                }

                // Authorizations are deleted before the user row, and a failure here stops the
                // method before the user row is touched.
                tableName = "userauthorize";
                LogMessage("delete from " + tableName + " devdatfilter " + deviceDataFilter);
                result = DeleteDeviceData(h, tableName, deviceDataFilter, options);
                LogMessage("result: " + result);

                if (result < 0)
                {
                    StartRealTimeReads();
                    return false;
                }

                Thread.Sleep(100);

                tableName = "user"; 
                LogMessage("delete from " + tableName + " devdatfilter " + deviceDataFilter);
                result = DeleteDeviceData(h, tableName, deviceDataFilter, options);
                LogMessage("result: " + result);

                if (result < 0)
                {
                    StartRealTimeReads();
                    return false;
                }

                Thread.Sleep(100);

                try
                {
                    // In two-card mode a user below the offset also has a companion Pin equal to
                    // the number plus NumberToAddTwoCards; with an offset of 100000, Pin 42 also
                    // deletes rows for Pin 100042. Results of these deletes only go to the log and
                    // any exception is ignored, so the method still returns true.
                    if (NeedSentTwoCards && NumberToAddTwoCards > 0)
                    {
                        if (dwEnrollnumber < NumberToAddTwoCards)
                        {
                            dwEnrollnumber += NumberToAddTwoCards;
                            deviceDataFilter = "Pin=" + dwEnrollnumber.ToString();

                            tableName = "userauthorize";
                            LogMessage("delete from " + tableName + " devdatfilter " + deviceDataFilter);
                            result = DeleteDeviceData(h, tableName, deviceDataFilter, options);
                            LogMessage("result: " + result);
                            Thread.Sleep(100);

                            tableName = "user";
                            LogMessage("delete from " + tableName + " devdatfilter " + deviceDataFilter);
                            result = DeleteDeviceData(h, tableName, deviceDataFilter, options);
                            LogMessage("result: " + result);
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception exc)
                {
                }

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_DELETE_ENROLL_DATA_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Sets the panel clock from the host's local time, shifted by the requested GMT offset and
        /// the summer-time adjustment, encoded in the panel's packed seconds format and written
        /// with setInbioParameters.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                DateTime dte = DateTime.Now;

                // Offsets outside -12 to 12 are ignored and the host time is sent unshifted.
                if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
                {
                    dte = dte.AddHours(timeZoneGMT);
                }

                // When the host is currently in daylight saving time and ValueAddInSummerTime is
                // non-zero, those hours are added on top of the offset.
                if (ValueAddInSummerTime != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    dte = dte.AddHours(ValueAddInSummerTime);
                }

                // Packs the date with every month counted as 31 days and years counted from 2000;
                // GetGeneralLogData reverses it. For 2021-03-15 10:30:20: (21*372 + 2*31 + 14) *
                // 86400 = 681523200, plus (10*60 + 30)*60 + 20 = 37820, gives 681561020.
                int timeVal = ((dte.Year - 2000) * 12 * 31 + ((dte.Month - 1) * 31) + dte.Day - 1) * 24 * 60 * 60
                + (dte.Hour * 60 + dte.Minute) * 60 + dte.Second;

                string options = "DateTime=" + timeVal;

                return setInbioParameters(options);
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Cancelling an operation has no effect on this panel; the result is always false.
        /// </summary>
        public override bool CancelOperation()
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CANCEL_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        public override bool StartIdentifyMode()
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_START_IDENTIFY_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_START_ENROLL_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Fingerprint writes are staged, not sent: both overloads go through PerformSetEnrollData,
        /// which queues the template row and the Pin delete for SendInbioInformation.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, new byte[0]);
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            return PerformSetEnrollData(dwEnrollNumber,  dwBackupNumber,  dwMachinePrivilege,  dwEnrollData,  dwPassword, templateBytes);
        }
        
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
       
        /// <summary>
        /// This overload stages the user with an empty group; hasAccess is passed as true but does
        /// not appear in the staged row.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, true, "", startTime, endTime);
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, hasAccess, group, startTime, endTime);
        }
        
        /// <summary>
        /// Reads one user and, on InBio panels, that user's fingerprint templates, returning a
        /// single-row table, or null after an exception. When the user read succeeds the row is
        /// added even if no matching user line was parsed, in which case it carries the requested
        /// number, privilege -1, enabled false and empty card.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                StopRealTimeReads();

                DataTable dtUsers = AccessUtils.AccessUtils.GenerateUserInformationTable();

                string txtName = string.Empty;
                string txtPassword = string.Empty;
                int privilege = -1;
                bool isUserEnabled = false;
                string cardNumber = string.Empty;
                // A 10 MiB buffer is allocated per call; the template read below allocates another
                // of the same size per parsed user.
                int bufferSize = 1024 * 1024 * 10;

                byte[] buffer = new byte[bufferSize];

                string tableName = "user";
                // Requested field order fixes the parse indices below: 0 CardNo, 1 Pin, 2
                // Password, 3 Group, 4 StartTime, 5 EndTime, 6 SuperAuthorize.
                string deviceDataFilter = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                string deviceFilterCondition = "Pin=" + dwEnrollNumber.ToString();
                string options = "";

                if (GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                {
                    Thread.Sleep(100);

                    DataTable dtFingerPrints = AccessUtils.AccessUtils.GenerateFingerTable();

                    string info = System.Text.Encoding.Default.GetString(buffer);
                    string[] users = info.Split('\r');

                    foreach (string user in users)
                    {
                        // Skips the header row, which contains "CardNo", and the segment holding
                        // the buffer's trailing NUL characters.
                        if (user.Contains("CardNo") || user.Contains("\0"))
                        {
                            continue;
                        }

                        string[] data = user.Split(',');

                        if (data.Length < 7)
                        {
                            continue;
                        }

                        // SuperAuthorize supplies the privilege and the panel's Pin replaces the
                        // requested number; the name stays empty because the user table read here
                        // has no name field.
                        dwEnrollNumber = Convert.ToInt32(data[1]);
                        privilege = Convert.ToInt32(data[6]); 
                        txtPassword = data[2];
                        isUserEnabled = true;
                        // Rows are split on '\r', so every row after the first starts with the
                        // '\n' of the "\r\n" separator; it is trimmed from the card number, the
                        // first field.
                        cardNumber = data[0].TrimStart('\n');

                        //Get finger prints
                        if (!_isC3)
                        {
                            // Template fields come back as 0 Size, 1 UID, 2 Pin, 3 FingerID, 4
                            // Valid, 5 Template, 6 Resverd, 7 EndTag, so a usable row has at least
                            // eight fields.
                            byte[] bufferTemplates = new byte[bufferSize];

                            tableName = "templatev10";
                            deviceDataFilter = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                            deviceFilterCondition = "Pin=" + dwEnrollNumber.ToString();
                            options = "";

                            if (GetDeviceData(h, ref bufferTemplates[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                            {
                                Thread.Sleep(100);

                                string infoTemplates = System.Text.Encoding.Default.GetString(bufferTemplates);
                                string[] enrollData = infoTemplates.Split('\r');

                                foreach (string enroll in enrollData)
                                {
                                    string[] templateInfo = enroll.Split(',');

                                    // Rows with seven or fewer fields, including the NUL tail and
                                    // blank segments, and the header row starting with "Size" are
                                    // ignored.
                                    if (templateInfo.Length <= 7 || templateInfo[0].Contains("Size"))
                                    {
                                        continue;
                                    }

                                    // Finger rows hold finger id, template text, size text and an
                                    // empty byte array in the column order of GenerateFingerTable.
                                    dtFingerPrints.Rows.Add(new object[]
                                    {
                                        Convert.ToInt32(templateInfo[3]),//fingerId
                                        templateInfo[5],//template
                                        templateInfo[0],//size
                                        new byte[0] //template needed to convert procedure
                                    });
                                }
                            }
                        }
                    }

                    // The user row is added once after the loop using the last parsed values, so
                    // if several rows matched the filter only the last one is returned, with the
                    // finger rows gathered for all of them.
                    dtUsers.Rows.Add(new object[] { dwEnrollNumber.ToString(), txtName, txtPassword, privilege, isUserEnabled, cardNumber, dtFingerPrints, true, 0, new DataTable(), new DataTable() });
                }
                
                StartRealTimeReads();

                return dtUsers;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_GET_USER_INFO_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Both overloads return every user; the parameterless one includes fingerprints, and in
        /// the other only getFingerPrints changes the result.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            return BuildAllUserInfoTable(true);
        }

        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            return BuildAllUserInfoTable(getFingerPrints);
        }


        /// <summary>
        /// Returns users authorized on one door: it reads the userauthorize rows for that door,
        /// then for each Pin reads the user row and, if requested, its templates. Door 0 means no
        /// door filter and falls back to the full user list. Returns null after an exception, with
        /// the poll timer restarted.
        /// </summary>
        public override DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            try
            {
                if (doorsInBio == 0)
                {
                    return BuildAllUserInfoTable(getFingerPrints);
                }

                StopRealTimeReads();

                DataTable dtUsers = AccessUtils.AccessUtils.GenerateUserInformationTable();
                int bufferSize = 1024 * 1024 * 10;
                byte[] buffer = new byte[bufferSize];
                byte[] bufferUsers = new byte[bufferSize];

                string tableName = "userauthorize";
                // Fields come back as Pin, AuthorizeTimezoneId, AuthorizeDoorId, so the Pin is
                // field 0 of each row.
                string deviceDataFilter = "Pin\tAuthorizeTimezoneId\tAuthorizeDoorId";
                string deviceFilterCondition = "AuthorizeDoorId=" + doorsInBio;
                string options = "";

                LogMessage("devdatfilter: " + deviceFilterCondition);

                if (GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                {
                    Thread.Sleep(100);

                    string txtName = string.Empty;
                    string txtPassword = string.Empty;
                    int privilege = -1;
                    bool isUserEnabled = false;
                    string cardNumber = string.Empty;

                    string txtUser = System.Text.Encoding.Default.GetString(buffer);
                    string[] users = txtUser.Split('\r');

                    foreach (string user in users)
                    {
                        string[] data = user.Split(',');

                        // Skips the header row and any segment with fewer than three comma fields,
                        // such as the NUL tail.
                        if (data.Length < 3 || data[0].Contains("Pin"))
                        {
                            continue;
                        }

                        tableName = "user";
                        deviceDataFilter = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                        // Each data row starts with the '\n' left by splitting "\r\n" on '\r', so
                        // the Pin is the text after that newline; "\n15,1,1" gives filter
                        // "Pin=15".
                        deviceFilterCondition = "Pin=" + data[0].Split('\n')[1];
                        options = "";

                        if (GetDeviceData(h, ref bufferUsers[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                        {
                            Thread.Sleep(100);

                            string txtUserInfo = System.Text.Encoding.Default.GetString(bufferUsers);
                            string[] usersInfo = txtUserInfo.Split('\r');

                            foreach (string userInfo in usersInfo)
                            {
                                if (userInfo.Contains("CardNo") || userInfo.Contains("\0"))
                                {
                                    continue;
                                }

                                string[] infos = userInfo.Split(',');

                                if (infos.Length < 7)
                                {
                                    continue;
                                }

                                int dwEnrollNumber = Convert.ToInt32(infos[1]);
                                privilege = Convert.ToInt32(infos[6]);
                                txtPassword = infos[2];
                                isUserEnabled = true;
                                cardNumber = infos[0].TrimStart('\n');

                                // In two-card mode, Pins above NumberToAddTwoCards are the
                                // companions created for second cards and are left out, so each
                                // person appears once under the lower number.
                                if (NeedSentTwoCards && NumberToAddTwoCards > 0)
                                {
                                    if (dwEnrollNumber > NumberToAddTwoCards)
                                    {
                                        continue;
                                    }
                                }

                                DataTable dtFingerPrints = AccessUtils.AccessUtils.GenerateFingerTable();

                                if (!_isC3)
                                {
                                    //Get Fingers
                                    byte[] bufferTemplates = new byte[bufferSize];

                                    tableName = "templatev10";
                                    deviceDataFilter = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                                    deviceFilterCondition = "Pin=" + dwEnrollNumber.ToString();
                                    options = "";

                                    if (getFingerPrints)
                                    {
                                        if (GetDeviceData(h, ref bufferTemplates[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                                        {
                                            Thread.Sleep(100);

                                            string infoTemplates = System.Text.Encoding.Default.GetString(bufferTemplates);
                                            string[] enrollData = infoTemplates.Split('\r');

                                            foreach (string enroll in enrollData)
                                            {
                                                string[] templateInfo = enroll.Split(',');

                                                if (templateInfo.Length <= 7 || templateInfo[0].Contains("Size"))
                                                {
                                                    continue;
                                                }

                                                dtFingerPrints.Rows.Add(new object[]
                                                {
                                                    Convert.ToInt32(templateInfo[3]),//fingerId
                                                    templateInfo[5],//template
                                                    templateInfo[0],//size
                                                    new byte[0] //template needed to convert procedure
                                                });
                                            }
                                        }
                                    }
                                }


                                // A user authorized on the door under several timezones has
                                // several userauthorize rows; the linear search on column 0 keeps
                                // only the first row per Pin, at a cost that grows with the square
                                // of the user count.
                                bool canAdd = true;

                                for (int i = 0; i < dtUsers.Rows.Count; i++)
                                {
                                    if (dtUsers.Rows[i][0].Equals(dwEnrollNumber.ToString()))
                                    {
                                        canAdd = false;
                                        break;
                                    }
                                }

                                if (canAdd)
                                {
                                    dtUsers.Rows.Add(new object[] { dwEnrollNumber.ToString(), txtName, txtPassword, privilege, isUserEnabled, cardNumber, dtFingerPrints, true, 0, new DataTable(), new DataTable() });
                                }
                            }
                        }
                    }
                }

                StartRealTimeReads();

                return dtUsers;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_GET_ALL_USER_INFO_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reads the whole user table and, on InBio panels when getFingerPrints is set, each user's
        /// templates, building one row per user. A failed first read triggers one reconnect and
        /// retry; returns null after an exception.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                StopRealTimeReads();

                DataTable dtUsers = AccessUtils.AccessUtils.GenerateUserInformationTable();

                int bufferSize = 1024 * 1024 * 10;
                byte[] buffer = new byte[bufferSize];

                string tableName = "user";
                string deviceDataFilter = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                string deviceFilterCondition = "";
                string options = "";

                int result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options);

                Thread.Sleep(100);

                // On a negative result the connection is dropped, re-established after two
                // seconds, and the read retried once; a second failure returns an empty table
                // rather than null.
                if (result < 0)
                {
                    Disconnect();

                    Thread.Sleep(2000);

                    ConnectEthernet();

                    // ConnectEthernet restarts the poll timer on success, so it is stopped again
                    // before the retried read.
                    StopRealTimeReads();

                    Thread.Sleep(2000);

                    result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options);

                    Thread.Sleep(100);
                }

                if (result >= 0)
                {
                    string txtName = string.Empty;
                    string txtPassword = string.Empty;
                    int privilege = -1;
                    bool isUserEnabled = false;
                    string cardNumber = string.Empty;

                    string info = System.Text.Encoding.Default.GetString(buffer);
                    string[] users = info.Split('\r');

                    foreach (string user in users)
                    {
                        if (user.Contains("CardNo") || user.Contains("\0"))
                        {
                            continue;
                        }

                        string[] data = user.Split(',');

                        if (data.Length < 7)
                        {
                            continue;
                        }

                        int dwEnrollNumber = Convert.ToInt32(data[1]);
                        privilege = Convert.ToInt32(data[6]);
                        txtPassword = data[2];
                        isUserEnabled = true;
                        cardNumber = data[0].TrimStart('\n');

                        // Two-card companion users, those with Pins above the offset, are left
                        // out; with an offset of 100000, Pin 100042 is skipped while Pin 42 is
                        // kept.
                        if (NeedSentTwoCards && NumberToAddTwoCards > 0)
                        {
                            if (dwEnrollNumber > NumberToAddTwoCards)
                            {
                                continue;
                            }
                        }

                        DataTable dtFingerPrints = AccessUtils.AccessUtils.GenerateFingerTable();

                        if (!_isC3)
                        {
                            //Get Fingers
                            byte[] bufferTemplates = new byte[bufferSize];

                            tableName = "templatev10";
                            deviceDataFilter = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                            deviceFilterCondition = "Pin=" + dwEnrollNumber.ToString();
                            options = "";

                            if (getFingerPrints)
                            {
                                if (GetDeviceData(h, ref bufferTemplates[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options) >= 0)
                                {
                                    Thread.Sleep(100);

                                    string infoTemplates = System.Text.Encoding.Default.GetString(bufferTemplates);
                                    string[] enrollData = infoTemplates.Split('\r');

                                    foreach (string enroll in enrollData)
                                    {
                                        string[] templateInfo = enroll.Split(',');

                                        if (templateInfo.Length <= 7 || templateInfo[0].Contains("Size"))
                                        {
                                            continue;
                                        }

                                        dtFingerPrints.Rows.Add(new object[]
                                        {
                                            Convert.ToInt32(templateInfo[3]),//fingerId
                                            templateInfo[5],//template
                                            templateInfo[0],//size
                                            new byte[0] //template needed to convert procedure
                                        });
                                    }
                                }
                            }
                        }

                        // Unlike GetAllUserInfoInbioDoors there is no duplicate check here, as
                        // each Pin is expected once in the user table.
                        dtUsers.Rows.Add(new object[] { dwEnrollNumber.ToString(), txtName, txtPassword, privilege, isUserEnabled, cardNumber, dtFingerPrints, true, 0, new DataTable(), new DataTable() });
                    }
                }

                StartRealTimeReads();
                return dtUsers;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_GET_ALL_USER_INFO_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Device information is not read from this panel; every request yields -1.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                int deviceInfo = -1;
                return deviceInfo;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_GET_DEVICE_INFO_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }
        
        /// <summary>
        /// Firmware version and product code are not queried; both return an empty string.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
              return string.Empty;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_GET_FIRMWARE_VERSION_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        public override string ProductCode()
        {
            try
            {
              return string.Empty;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_GET_PRODUCT_CODE_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }
        
        /// <summary>
        /// Beep, sound and LCD operations have no effect on this panel and return false.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_BEEP_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool PlaySound(int index)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_PLAY_SOUND_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        public override bool ClearLCD()
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CLEAR_LCD_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_WRITE_LCD_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Status values are not read from this panel; every request yields -1.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            int dwValue = -1;

            try
            {
                return dwValue;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_GET_DEVICE_STATUS_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return dwValue;
            }
        }
        
        /// <summary>
        /// Reads the whole transaction table into the general log table, retrying once after a
        /// reconnect on failure; byPeriod and the dates do not filter it. Each event is decoded
        /// from packed seconds, adjusted for daylight saving and, in two-card mode, mapped back to
        /// the primary Pin. Returns null after an exception.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                StopRealTimeReads();

                DataTable dt = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                int bufferSize =1024 * 1024 * 10;
                byte[] buffer = new byte[bufferSize];

                string tableName = "transaction";
                // Field order fixes the indices: 0 Cardno, 1 Pin, 2 Verified, 3 DoorID, 4
                // EventType, 5 InOutState, 6 Time_second; a usable row needs at least seven
                // fields.
                string deviceDataFilter = "Cardno\tPin\tVerified\tDoorID\tEventType\tInOutState\tTime_second";
                string deviceFilterCondition = "";
                string options = "";

                int result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options);

                Thread.Sleep(100);

                if (result < 0)
                {
                    Disconnect();

                    Thread.Sleep(2000);

                    ConnectEthernet();

                    StopRealTimeReads();

                    Thread.Sleep(2000);

                    result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options);

                    Thread.Sleep(100);
                }

                if (result >= 0)
                {
                    string info = System.Text.Encoding.Default.GetString(buffer);
                    string[] moves = info.Split('\r');

                    foreach (string move in moves)
                    {
                        string[] data = move.Split(',');

                        if (data.Length <= 6 || data[0].Contains("Cardno"))
                        {
                            continue;
                        }

                        // Pins that do not parse, such as blank or header text, are skipped before
                        // the conversions below can throw.
                        if (!Int32.TryParse(data[1], out var id))
                        {
                            continue;
                        }

                        // Events with Pin 0 are not tied to a user and are dropped here, which
                        // also makes the later enrollNumber check always pass.
                        if (Convert.ToInt32(data[1]) == 0)
                        {
                            continue;
                        }

                        int enrollNumber = Convert.ToInt32(data[1]);
                        int verifyMode = Convert.ToInt32(data[2]);
                        string doorID = data[3];
                        int eventType = Convert.ToInt32(data[4]);
                        int inOutMode = Convert.ToInt32(data[5]);

                        int yy = -1;
                        int mm = -1;
                        int dd = -1;
                        int hh = -1;
                        int min = -1;
                        int ss = -1;
                        int timesecond = Convert.ToInt32(data[6]);

                        // Reverses SetDeviceTime's packing with 31-day months from 2000. For
                        // 681561020: seconds 20, minutes 30, hours 10, then 7888 days gives day
                        // 7888 % 31 + 1 = 15, month 254 % 12 + 1 = 3 and year 21 + 2000 = 2021, so
                        // 2021-03-15 10:30:20.
                        ss = timesecond % 60;
                        timesecond = timesecond / 60;
                        min = timesecond % 60;
                        timesecond = timesecond / 60;
                        hh = timesecond % 24;
                        timesecond = timesecond / 24;
                        // Every month is decoded as 31 days long, so the panel can produce dates
                        // such as 31 February that do not exist.
                        dd = (timesecond % 31) + 1;
                        timesecond = timesecond / 31;
                        mm = (timesecond % 12) + 1;
                        timesecond = timesecond / 12;
                        yy = timesecond + 2000;

                        int idwInOutMode = -1;

                        DateTime dwTime = DateTime.MinValue;
                            
                        // A nonexistent date makes the DateTime constructor throw; the event is
                        // still added, with DateTime.MinValue as its time.
                        try
                        {
                            dwTime = new DateTime(yy, mm, dd, hh, min, ss);
                        }
                        catch (Exception exc)
                        {
                        }
                        
                        // The daylight saving check looks at the event's own time, so only events
                        // recorded in summer time get the AddHoursInDaylightSavings shift.
                        if (AddHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(dwTime))
                        {
                            dwTime = dwTime.AddHours(AddHoursInDaylightSavings);
                        }

                        if (enrollNumber != 0)
                        {
                            // Companion Pins for second cards are mapped back to the person's Pin;
                            // with an offset of 100000, Pin 100042 becomes 42, while Pin 42 is
                            // unchanged.
                            if (NeedSentTwoCards && NumberToAddTwoCards > 0)
                            {
                                if (enrollNumber > NumberToAddTwoCards) //para ler os usuarios do terminal de ponto
                                {
                                    enrollNumber = enrollNumber - NumberToAddTwoCards;
                                }
                            }

                            // The row's columns are enroll number, verify mode, in/out state, -1,
                            // time, door id, -1 and event type, in GenerateGeneralLogTable's
                            // order.
                            dt.Rows.Add(new object[] { enrollNumber.ToString(), verifyMode, inOutMode, idwInOutMode, dwTime, doorID, -1, eventType });
                        }
                    }
                }

                StartRealTimeReads();

                return dt;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_GET_GENERAL_LOG_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }
        
        /// <summary>
        /// Returns the template text for one Pin and finger index on InBio panels; C3 panels get an
        /// empty table without any device call. Returns null after an exception.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            DataTable dt = AccessUtils.AccessUtils.GenerateFingerStrTable();

            if (_isC3)
            {
                return dt;
            }

            try
            {
                StopRealTimeReads();

                int bufferSize = 1024 * 1024 * 10;
                byte[] buffer = new byte[bufferSize];

                string tableName = "templatev10";
                // Filter conditions are combined with a tab, so this matches rows whose Pin and
                // FingerID both match.
                string deviceFilterCondition = "Pin=" + dwEnrollNumber.ToString() + "\tFingerID=" + dwBackupNumber.ToString();
                string options = "";
                string deviceDataFilter = "";

                // The return code is not checked; a failed read leaves the buffer zero-filled,
                // which decodes to a single NUL segment that the length check skips, so the table
                // comes back empty.
                int result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, deviceDataFilter, deviceFilterCondition, options);
                Thread.Sleep(100);
                string info = System.Text.Encoding.Default.GetString(buffer);
                string[] enrollData = info.Split('\r');

                foreach (string enroll in enrollData)
                {
                    string[] templateInfo = enroll.Split(',');

                    if (templateInfo.Length <= 7 || templateInfo[0].Contains("Size"))
                    {
                        continue;
                    }

                    string tmpStr = "";
                    string dwEnrollData = templateInfo[5];
                    string sTmpData = "";

                    // Only the template text, field 5, is filled; the first and third columns are
                    // empty strings.
                    dt.Rows.Add(new object[]
                    {
                        tmpStr,//fingerId
                        dwEnrollData,//template
                        sTmpData
                    });
                }

                StartRealTimeReads();

                return dt;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_GET_ENROLL_STR_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Setting a card number has no effect on this panel.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SET_CARD_NUMBER_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }
        
        /// <summary>
        /// There is nothing to refresh for this panel; the result is always false.
        /// </summary>
        public override Boolean RefreshData()
        {
            try
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Buffered movements are not released by this class; the result is always false.
        /// </summary>
        public override Boolean ReleaseMovimentsOnBuffer()
        {
            try
            {
                return false;
            }
            catch (Exception exc)
            {
                _lastError = LastError.E_DEVICE_RELEASE_MOVIMENTS_ON_BUFFER_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Enables the poll timer; when real-time movements are off the timer is never touched and
        /// the call still reports success. It takes no lock, so it can run while a poll is in
        /// progress, which only sets Enabled to the value the poll restores anyway.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            if (!RealTimeMovs)
                return true;
            try
            {
                realTime.Enabled = true;
            }
            catch (Exception exc)
            {
                LogMessage("", exc);
            }
            return true;
        }

        /// <summary>
        /// Disables the poll timer under the timer lock, so it returns only after any poll in
        /// progress has finished; a no-op returning true when real-time movements are off.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            if (!RealTimeMovs)
                return true;
            try
            {
                lock (realTime)
                {
                    realTime.Enabled = false;
                }
            }
            catch(Exception exc)
            {
                LogMessage("", exc);
            }

            return true;
        }

        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Per-user timezones are not set this way on this panel; the call succeeds without staging
        /// anything.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            return true;
        }
        
        /// <summary>
        /// Enabling or disabling a single user has no effect here; the result is always false.
        /// </summary>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_ENABLE_USER_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Stages a user row that carries only Pin and Group and queues the Pin for deletion. When
        /// SendInbioInformation runs, the user is deleted first and then re-created from the staged
        /// rows, so this row stands alone unless a full user row is staged too.
        /// </summary>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                string userData = "Pin=" + enrollNumber.ToString() + "\tGroup=" + idGroup;

                string deviceDataFilter = "Pin=" + enrollNumber.ToString();

                // Each Pin is queued for deletion once even if several staged writes touch it;
                // ArrayList.Contains makes this check linear in the queue length.
                if (!listDelete.Contains(deviceDataFilter))
                {
                    listDelete.Add(deviceDataFilter);
                }

                listUser.Add(userData);

                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_ENABLE_USER_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                
                StartRealTimeReads();
                return false;
            }
        }

        /// <summary>
        /// Group timezones are not set this way on this panel; the result is always false.
        /// </summary>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                return false;
            }
            catch
            {

                _lastError = LastError.E_DEVICE_ENABLE_USER_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Converts a week schedule into the panel's timezone row using
        /// DayScheduleBlock.GetTZStringZKInBio and stages it; nothing is sent until
        /// SendInbioInformation, and no Pin is queued for deletion.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            AccessUtils.DayScheduleBlock dsb = new AccessUtils.DayScheduleBlock();

            string scheduleString = dsb.GetTZStringZKInBio(weekTimeZone);

            StringBuilder options = new StringBuilder();

            options.Append("TimezoneId=" + timeZoneNumber.ToString() + "\t");
            options.Append(scheduleString);

            listTimezone.Add(options.ToString());

            return true;
        }
        
        /// <summary>
        /// Sends door timing and sensor settings as one SetDeviceParam call. Only lock durations
        /// (Drivertime), punch intervals (Intertime) and sensor types are sent; door names, status
        /// delays and lock flags are not part of the request.
        /// </summary>
        public override bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock)
        {
            try
            {
                int Door1Type;

                // Sensor labels are matched exactly: "Nenhum" maps to 0, "Abertura normal" to 1,
                // "Fecho normal" to 2, and any other text, including different casing, falls back
                // to 0. The same mapping repeats for doors 2 to 4.
                if (door1Sensor.Equals("Nenhum"))
                {
                    Door1Type = 0;
                }
                else if (door1Sensor.Equals("Abertura normal"))
                {
                    Door1Type = 1;
                }
                else if (door1Sensor.Equals("Fecho normal"))
                {
                    Door1Type = 2;
                }
                else
                {
                    Door1Type = 0;
                }

                int Door2Type;

                if (door2Sensor.Equals("Nenhum"))
                {
                    Door2Type = 0;
                }
                else if (door2Sensor.Equals("Abertura normal"))
                {
                    Door2Type = 1;
                }
                else if (door2Sensor.Equals("Fecho normal"))
                {
                    Door2Type = 2;
                }
                else
                {
                    Door2Type = 0;
                }

                int Door3Type;

                if (door3Sensor.Equals("Nenhum"))
                {
                    Door3Type = 0;
                }
                else if (door3Sensor.Equals("Abertura normal"))
                {
                    Door3Type = 1;
                }
                else if (door3Sensor.Equals("Fecho normal"))
                {
                    Door3Type = 2;
                }
                else
                {
                    Door3Type = 0;
                }

                int Door4Type;

                if (door4Sensor.Equals("Nenhum"))
                {
                    Door4Type = 0;
                }
                else if (door4Sensor.Equals("Abertura normal"))
                {
                    Door4Type = 1;
                }
                else if (door4Sensor.Equals("Fecho normal"))
                {
                    Door4Type = 2;
                }
                else
                {
                    Door4Type = 0;
                }


                // With durations 5,5,5,5, punch times 2,2,2,2 and sensor types 1,0,0,0 this
                // produces
                // "Door1Drivertime=5,...,Door4Drivertime=5,Door1Intertime=2,...,Door1SensorType=1,...,Door4SensorType=0"
                // as one comma-separated parameter list.
                string options = "Door1Drivertime=" + door1LockDuration.ToString() + ",Door2Drivertime=" + door2LockDuration.ToString() + ",Door3Drivertime=" + door3LockDuration.ToString() +
                    ",Door4Drivertime=" + door4LockDuration.ToString();

                options += ",Door1Intertime=" + door1PunchTime.ToString() + ",Door2Intertime=" + door2PunchTime.ToString() + ",Door3Intertime=" + door3PunchTime.ToString() + ",Door4Intertime=" + door4PunchTime.ToString();

                options += ",Door1SensorType=" + Door1Type.ToString() + ",Door2SensorType=" + Door2Type.ToString() + ",Door3SensorType=" + Door3Type.ToString() + ",Door4SensorType=" + Door4Type.ToString();

                return setInbioParameters(options);
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Builds a timezone row with three time values per weekday and per holiday type and stages
        /// it in listTimezone; the values are passed through as given and nothing is sent until
        /// SendInbioInformation. It stops the poll timer at the start.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            StopRealTimeReads();

            StringBuilder options = new StringBuilder();

            // Every pair, including the last, is followed by a tab, so the staged row ends with a
            // trailing tab.
            options.Append("TimezoneId=" + idTimeZone + "\t");
            options.Append("SunTime1=" + Sun1.ToString() + "\t");
            options.Append("SunTime2=" + Sun2.ToString() + "\t");
            options.Append("SunTime3=" + Sun3.ToString() + "\t");
            options.Append("MonTime1=" + Mon1.ToString() + "\t");
            options.Append("MonTime2=" + Mon2.ToString() + "\t");
            options.Append("MonTime3=" + Mon3.ToString() + "\t");
            options.Append("TueTime1=" + Tue1.ToString() + "\t");
            options.Append("TueTime2=" + Tue2.ToString() + "\t");
            options.Append("TueTime3=" + Tue3.ToString() + "\t");
            options.Append("WedTime1=" + Wed1.ToString() + "\t");

            options.Append("WedTime2=" + Wed2.ToString() + "\t");
            options.Append("WedTime3=" + Wed3.ToString() + "\t");
            options.Append("ThuTime1=" + Thu1.ToString() + "\t");
            options.Append("ThuTime2=" + Thu2.ToString() + "\t");
            options.Append("ThuTime3=" + Thu3.ToString() + "\t");
            options.Append("FriTime1=" + Fri1.ToString() + "\t");
            options.Append("FriTime2=" + Fri2.ToString() + "\t");
            options.Append("FriTime3=" + Fri3.ToString() + "\t");
            options.Append("SatTime1=" + Sat1.ToString() + "\t");
            options.Append("SatTime2=" + Sat2.ToString() + "\t");
            options.Append("SatTime3=" + Sat3.ToString() + "\t");

            options.Append("Hol1Time1=" + Hol1Time1.ToString() + "\t");
            options.Append("Hol1Time2=" + Hol1Time2.ToString() + "\t");
            options.Append("Hol1Time3=" + Hol1Time3.ToString() + "\t");
            options.Append("Hol2Time1=" + Hol2Time1.ToString() + "\t");
            options.Append("Hol2Time2=" + Hol2Time2.ToString() + "\t");
            options.Append("Hol2Time3=" + Hol2Time3.ToString() + "\t");
            options.Append("Hol3Time1=" + Hol3Time1.ToString() + "\t");
            options.Append("Hol3Time2=" + Hol3Time2.ToString() + "\t");
            options.Append("Hol3Time3=" + Hol3Time3.ToString() + "\t");

            listTimezone.Add(options.ToString());

            return true;
        }

        /// <summary>
        /// Stages one authorization row linking a Pin to a timezone and a door, and queues that Pin
        /// for deletion so its old authorizations are removed before the staged ones are sent.
        /// Several calls for the same Pin stage several rows, one per door or timezone.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            StringBuilder options = new StringBuilder();

            options.Append("Pin=");
            options.Append(idEmployee);
            options.Append("\tAuthorizeTimezoneId=");
            options.Append(idTimeZone);
            options.Append("\tAuthorizeDoorId=");
            options.Append(AuthorizeDoorId);

            string deviceDataFilter = "Pin=" + idEmployee;

            if (!listDelete.Contains(deviceDataFilter))
            {
                listDelete.Add(deviceDataFilter);
            }

            listUserAuthorize.Add(options.ToString());

            return true;
        }
        #endregion

        #region Métodos privados

        /// <summary>
        /// Queues a fingerprint template row and the Pin deletion for SendInbioInformation; only
        /// the number, finger index and template text go into the row. C3 panels stage nothing and
        /// report success.
        /// </summary>
        private bool PerformSetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            if (_isC3)
            {
                return true;
            }

            try
            {
                // Templates are staged as valid (Valid=1); a null dwEnrollData throws here and is
                // reported as E_DEVICE_SET_ENROLL_DATA.
                string userData = "Pin=" + dwEnrollNumber.ToString() + "\tFingerID=" + dwBackupNumber.ToString() + "\tValid=1\tTemplate=" + dwEnrollData.ToString();

                string deviceDataFilter = "Pin=" + dwEnrollNumber.ToString();

                if (!listDelete.Contains(deviceDataFilter))
                {
                    listDelete.Add(deviceDataFilter);
                }

                listTemplatev10.Add(userData);


                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SET_ENROLL_DATA;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                StartRealTimeReads();
                return false;
            }
        }

        /// <summary>
        /// Stages a full user row (card, Pin, password, group, validity window) and queues the Pin
        /// for deletion; name, privilege, enabled and hasAccess do not appear in the row. A null
        /// password throws and is reported as E_DEVICE_SET_USER_INFO_COMMAND.
        /// </summary>
        private bool PerformSetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                // Passwords of fewer than two characters are sent as empty; "7" becomes "", "12"
                // is kept.
                if (password.Length < 2)
                {
                    password = "";
                }

                string userData = "CardNo=" + RFIDCardnumber +  "\tPin=" + dwEnrollNumber.ToString() + "\tPassword=" + password +
                "\tGroup=" + group + "\tStartTime=" + startTime + "\tEndTime=" + endTime;

                // The log masks the password by replacing the exact "\tPassword=value\t" segment
                // with "\tPassword=***\t".
                LogMessage("data to send: " + userData.Replace("\tPassword=" + password + "\t", "\tPassword=***\t"));

                string deviceDataFilter = "Pin=" + dwEnrollNumber.ToString();

                if (!listDelete.Contains(deviceDataFilter))
                {
                    listDelete.Add(deviceDataFilter);
                }

                listUser.Add(userData);

                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SET_USER_INFO_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;

            }
        }

        private bool ConnectEthernetWithoutRelease()
        {
            bool result = false;

            try
            {
                return result;
            }
            catch (Exception exc)
            {
                _lastError = LastError.E_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();

                return false;
            }
        }
        #endregion Métodos privados

        #region Alterações para a 2a versão do Inbio

        /// <summary>
        /// Relay switching is not done here; the call reports success without contacting the panel.
        /// </summary>
        public override bool SwitchRelay(string idDevices, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }


        #endregion

        /// <summary>
        /// SDK initialisation is not needed for this connector: the call records
        /// E_DEVICE_UNKNOWN_COMMAND, raises ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Records E_DEVICE_SETTING_TIMEZONES and raises ErrorConnectingDevice, yet returns true,
        /// so callers relying on the return value see success.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
               throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_SETTING_TIMEZONES;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }


        /// <summary>
        /// All SetCompleteUserInfo overloads return true without contacting the panel or staging
        /// anything; users reach it through SetUserInfo, SetEnrollData and SendInbioInformation.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }


        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            return true;
        }

        /// <summary>
        /// After reporting E_DEVICE_UNKNOWN_COMMAND, returns the whole transaction table from
        /// GetGeneralLogData, since the dates passed there do not filter it.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Records E_DEVICE_UNKNOWN_COMMAND and raises ErrorConnectingDevice but returns true; the
        /// panel is not restarted.
        /// </summary>
        public override Boolean Restart(string idDevice)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Unlike the other UnlockDoor overload this one neither pauses the poll timer nor caps the
        /// delay, and it returns true when the native call throws.
        /// </summary>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                if (ControlDevice(h, 1, doorNumber, 1, delay, 0, "") >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }
        
        /// <summary>
        /// Card, fingerprint, tag and configuration reads below are not offered by this class: each
        /// records an error, raises ErrorConnectingDevice and returns its empty or failure value.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }
        
        /// <summary>
        /// This overload does not stage the template: it records E_DEVICE_CONNECTION, raises
        /// ErrorConnectingDevice and returns false, unlike the two overloads that use
        /// PerformSetEnrollData.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_CONNECTION;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Writes a parameter list through SetDeviceParam with the poll timer paused; shared by
        /// SetDeviceTime and SetInBioConfigurations. Returns true when the library reports zero or
        /// more.
        /// </summary>
        public override bool setInbioParameters(string value)
        {
            try
            {
                StopRealTimeReads();

                // Embedded NUL characters are removed because the native function takes the text
                // as a C string, which would end at the first NUL.
                value = value.Replace("\0", "");

                LogMessage("value:" + value);

                int result = SetDeviceParam(h, value);
                Thread.Sleep(100);

                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Writes rows to the inoutfun table directly, bypassing the staging lists, with the poll
        /// timer paused around the call.
        /// </summary>
        public override bool setInbioEvents(string value)
        {
            try
            {
                StopRealTimeReads();

                value = value.Replace("\0", "");

                int result = SetDeviceData(h, "inoutfun", value, "");

                Thread.Sleep(100);

                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Deletes inoutfun rows matching the filter text directly, with the poll timer paused
        /// around the call.
        /// </summary>
        public override bool deleteInbioEvents(string value)
        {
            try
            {
                StopRealTimeReads();

                value = value.Replace("\0", "");
                int result = DeleteDeviceData(h, "inoutfun", value, "");

                Thread.Sleep(100);

                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadSystemInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }
        
        /// <summary>
        /// Network configuration is not applied: the call reports E_DEVICE_UNKNOWN_COMMAND through
        /// ErrorConnectingDevice and returns true.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Writes one multimcard row directly with the poll timer paused; blank group fields are
        /// sent as "0".
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                StopRealTimeReads();

                if (group1 == "")
                {
                    group1 = "0";
                }

                if (group2 == "")
                {
                    group2 = "0";
                }

                if (group3 == "")
                {
                    group3 = "0";
                }

                if (group4 == "")
                {
                    group4 = "0";
                }

                if (group5 == "")
                {
                    group5 = "0";
                }

                // With index "1", door "2" and groups "3","","","","" this gives
                // "Index=1\tDoorId=2\tGroup1=3\tGroup2=0\tGroup3=0\tGroup4=0\tGroup5=0\t".
                string options = "Index=" + index + "\tDoorId=" + doorId + "\tGroup1=" + group1 + "\tGroup2=" + group2 + "\tGroup3=" + group3 + "\tGroup4=" + group4 + "\tGroup5=" + group5 + "\t";

                // Without a handle the method returns false before any native call; the poll timer
                // stopped above is not restarted on this path.
                if (h == IntPtr.Zero)
                    return false;

                int result = SetDeviceData(h, "multimcard", options, "");
                Thread.Sleep(100);

                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Deletes multimcard rows either by index or, when a group is given, by Group1 alone, in
        /// which case the index is ignored.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                StopRealTimeReads();

                string options = "Index=" + index;

                // A non-empty group replaces the index filter entirely; for example index "1" and
                // group "3" delete every row with Group1=3.
                if (group != "")
                {
                    options = "Group1=" + group;
                }

                if (h == IntPtr.Zero)
                    return false;

                int result = DeleteDeviceData(h, "multimcard", options, "");
                Thread.Sleep(100);

                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.E_DEVICE_SET_TIME_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }

            return false;
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Generic table access selected by type: 0 reads a table, 1 stages or writes rows, 2
        /// deletes rows. Any other type returns false. The poll timer is restarted at the end
        /// except on the early staging returns.
        /// </summary>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            bool result = false;
            strResult = "";

            try
            {
                if (type == 0)
                {
                    StopRealTimeReads();

                    int bufferSize = 1024 * 1024 * 10;
                    byte[] buffer = new byte[bufferSize];

                    // strResult receives the whole decoded 10 MiB buffer, including the trailing
                    // NUL characters after the panel's text, whatever the return code.
                    result = GetDeviceData(h, ref buffer[0], bufferSize, tableName, data , filter, options) >= 0;
                    strResult = System.Text.Encoding.Default.GetString(buffer);
                }
                else if(type == 1)
                {
                    // Rows for the five staged tables are queued and sent later by
                    // SendInbioInformation; no Pin is queued for deletion here, and the call
                    // returns before touching the timer or the panel.
                    if (tableName == "user")
                    {
                        listUser.Add(data);
                        return true;
                    }
                    else if (tableName == "userauthorize")
                    {
                        listUserAuthorize.Add(data);
                        return true;
                    }
                    else if (tableName == "holiday")
                    {
                        listHoliday.Add(data);
                        return true;
                    }
                    else if (tableName == "timezone")
                    {
                        listTimezone.Add(data);

                        return true;
                    }
                    else if (tableName == "templatev10")
                    {
                        listTemplatev10.Add(data);
                        return true;
                    }



                    // Tables without a staging list, such as inoutfun or multimcard, are written
                    // immediately.
                    StopRealTimeReads();

                    if (SetDeviceData(h, tableName, data, options) >= 0)
                    {
                        result = true;
                    }
                }
                else if(type == 2)
                {
                    // Deletions are immediate; data is the filter text passed to DeleteDeviceData.
                    StopRealTimeReads();

                    if (DeleteDeviceData(h, tableName, data, options) >= 0)
                    {
                        result = true;
                    }
                }
            }
            catch
            {
                _lastError = LastError.E_DEVICE_UNKNOWN_COMMAND;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }

            StartRealTimeReads();
            return result;
        }
               
        /// <summary>
        /// Flushes all staged writes: it deletes every queued Pin from user, userauthorize and
        /// (non-C3) templatev10, then sends users, authorizations, holidays, timezones and
        /// templates in that order, each list as one "\r\n"-joined batch. The first negative result
        /// stops the flush and returns false; lists already sent are cleared, while the failed list
        /// and those after it keep their rows for the next call.
        /// </summary>
        public override bool SendInbioInformation()
        {
            int result = 0;

            string data = "";

            //delete
            if (listDelete.Count > 0)
            {
                // Filters are joined with "\r\n", so Pins 5 and 7 become "Pin=5\r\nPin=7", one
                // delete call per table for all staged users.
                foreach (string str in listDelete)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                result = DeleteDeviceData(h, "user", data, "");

                LogMessage("result of delete user: " + result);

                if (result < 0)
                {
                    // A -2 result on the user delete clears the delete queue but keeps the staged
                    // rows, so the next call sends them without deleting first; any other negative
                    // result keeps the queue for a retry.
                    if (result == -2)
                        listDelete.Clear();
                    return false;
                }

                result = DeleteDeviceData(h, "userauthorize", data, "");

                LogMessage("result of delete userauthorize: " + result);

                if (result < 0)
                {
                    return false;
                }

                // The template delete runs only on InBio panels, matching the template send at the
                // end.
                if (!_isC3)
                {
                    result = DeleteDeviceData(h, "templatev10", data, "");

                    LogMessage("result of delete templatev10: " + result);

                    if (result < 0)
                    {
                        return false;
                    }
                }
            }

            // The delete queue is cleared before the sends, so if a later send fails, a retry
            // re-sends the remaining lists without repeating the deletes.
            listDelete.Clear();

            //users

            data = "";

            if (listUser.Count > 0)
            {
                foreach (string str in listUser)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                // All staged user rows go out in one SetDeviceData call; a staged Pin-and-Group
                // row from SetUserGroup is sent in the same batch as full user rows.
                result = SetDeviceData(h, "user", data, "");

                LogMessage("result of send user: " + result);

                if (result < 0)
                {
                    return false;
                }
            }

            // Each list is cleared only after its batch succeeds, or when it was empty.
            listUser.Clear();

            data = "";

            if (listUserAuthorize.Count > 0)
            {
                foreach (string str in listUserAuthorize)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                result = SetDeviceData(h, "userauthorize", data, "");

                LogMessage("result of send userauthorize: " + result);

                if (result < 0)
                {
                    return false;
                }
            }

            listUserAuthorize.Clear();

            data = "";

            if (listHoliday.Count > 0)
            {
                foreach (string str in listHoliday)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                result = SetDeviceData(h, "holiday", data, "");

                LogMessage("result of send holiday: " + result);

                if (result < 0)
                {
                    return false;
                }
            }

            listHoliday.Clear();

            data = "";

            if (listTimezone.Count > 0)
            {
                foreach (string str in listTimezone)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                result = SetDeviceData(h, "timezone", data, "");

                LogMessage("result of send timezone: " + result);

                if (result < 0)
                {
                    return false;
                }
            }

            listTimezone.Clear();

            data = "";

            // On C3 panels staged templates are not sent, and the clear below still discards them.
            if (!_isC3 && listTemplatev10.Count > 0)
            {
                foreach (string str in listTemplatev10)
                {
                    if (data != "")
                    {
                        data += "\r\n";
                    }

                    data += str;
                }

                result = SetDeviceData(h, "templatev10", data, "");

                LogMessage("result of send templatev10: " + result);

                if (result < 0)
                {
                    return false;
                }
            }

            listTemplatev10.Clear();

            // true means every non-empty list was sent and all staging lists, including the delete
            // queue, are now empty.
            return true;
        }
    
        /// <summary>
        /// Screenshots, LED panels, door and system settings of other device families, and people
        /// counting are not handled by this class; these members return an empty string or true
        /// without contacting the panel.
        /// </summary>
        public override string ScreenShot(string path)
        {
            return "";
        }

        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }

        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }

        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }
        public override bool ClearCountPeople()
        {
            return true;
        }
    }
}
