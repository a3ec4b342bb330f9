/*
 * Immutable event payloads for the three handler fields of DeviceConnection: a connection error, a
 * user verification and a device event trigger. Each constructor copies its arguments into
 * get-only properties, so a handler sees values that can't change after the event is built.
 */
using System;

namespace DeviceConnections
{
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime time, string message)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Time = time;
            Message = message;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Time { get; }
        public string Message { get; }
    }

    public class DeviceConnVerifyEventArgs : EventArgs
    {
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int cardNumber, int verifyMode, DateTime time, int inOutState, string idEmployee, string doorId, int machineNumber, int eventType)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            // Program prints CardNumber labelled as the user's pin.
            CardNumber = cardNumber;
            VerifyMode = verifyMode;
            Time = time;
            InOutState = inOutState;
            IdEmployee = idEmployee;
            // DoorId is a string here but an int in InbioEventTriggerEventArgs, so code comparing
            // doors across the two events must convert one side.
            DoorId = doorId;
            MachineNumber = machineNumber;
            EventType = eventType;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public int CardNumber { get; }
        public int VerifyMode { get; }
        public DateTime Time { get; }
        public int InOutState { get; }
        public string IdEmployee { get; }
        public string DoorId { get; }
        public int MachineNumber { get; }
        public int EventType { get; }
    }

    /// <summary>
    /// Payload for InbioEventTriggerReceived; Program prints its EventType, DoorId and Time.
    /// </summary>
    public class InbioEventTriggerEventArgs : EventArgs
    {
        public InbioEventTriggerEventArgs(string idDevice, string name, int eventType, bool activate, DateTime time, int doorId, int inOutState, int verifyMode)
        {
            IdDevice = idDevice;
            Name = name;
            EventType = eventType;
            Activate = activate;
            Time = time;
            DoorId = doorId;
            InOutState = inOutState;
            VerifyMode = verifyMode;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public int EventType { get; }
        public bool Activate { get; }
        public DateTime Time { get; }
        public int DoorId { get; }
        public int InOutState { get; }
        public int VerifyMode { get; }
    }
}
