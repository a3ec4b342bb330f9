/*
 * Static factories that each return a new, empty DataTable with a fixed column schema: users,
 * fingerprint templates, access-log records and string fingerprint data. Callers fill and read
 * these tables by column name, so renaming a column or changing its type must be matched wherever
 * that name is used, as Program does for user and log rows.
 */
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public static DataTable GenerateUserInformationTable()
        {
            DataTable dt = new DataTable("UserInformation");

            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Password", typeof(string));
            dt.Columns.Add("Privilege", typeof(int));
            dt.Columns.Add("Enabled", typeof(bool));
            dt.Columns.Add("CardNumber", typeof(string));
            // FingerPrints, Faces and Palms each hold a whole DataTable per user row; Program
            // casts FingerPrints back to DataTable and reads its Template column.
            dt.Columns.Add("FingerPrints", typeof(DataTable));
            dt.Columns.Add("HasAccess", typeof(bool));
            dt.Columns.Add("ScheduleGroup", typeof(int));
            dt.Columns.Add("Faces", typeof(DataTable));
            dt.Columns.Add("Palms", typeof(DataTable));

            return dt;
        }

        public static DataTable GenerateFingerTable()
        {
            DataTable dt = new DataTable("Finger");

            dt.Columns.Add("FingerId", typeof(int));
            dt.Columns.Add("Template", typeof(string));
            dt.Columns.Add("Size", typeof(int));
            dt.Columns.Add("TemplateBytes", typeof(byte[]));

            return dt;
        }

        public static DataTable GenerateGeneralLogTable()
        {
            DataTable dt = new DataTable("GeneralLog");

            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("VerifyMode", typeof(int));
            dt.Columns.Add("InOutMode", typeof(int));
            dt.Columns.Add("IdwInOutMode", typeof(int));
            dt.Columns.Add("Time", typeof(DateTime));
            dt.Columns.Add("DoorId", typeof(string));
            dt.Columns.Add("MachineNumber", typeof(int));
            dt.Columns.Add("EventType", typeof(int));

            return dt;
        }

        public static DataTable GenerateFingerStrTable()
        {
            DataTable dt = new DataTable("FingerStr");

            // FingerId is a string here but an int in GenerateFingerTable, so rows can't move
            // between the two tables without conversion.
            dt.Columns.Add("FingerId", typeof(string));
            dt.Columns.Add("Template", typeof(string));
            dt.Columns.Add("TmpData", typeof(string));

            return dt;
        }
    }
}
