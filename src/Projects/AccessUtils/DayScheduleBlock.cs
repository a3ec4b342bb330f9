/*
 * Holds one start/end time block and encodes a week of blocks, keyed by day index, into a single
 * tab-separated key=value string.
 */
using System;
using System.Collections;
using System.Text;

namespace AccessUtils
{
    public class DayScheduleBlock
    {
        /// <summary>
        /// The index is the Hashtable key: Sunday is 0 through Saturday 6, then three holiday
        /// slots.
        /// </summary>
        private static readonly string[] _dayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Hol1", "Hol2", "Hol3" };

        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        public string GetTZStringZKInBio(Hashtable weekTimeZone)
        {
            StringBuilder options = new StringBuilder();

            for (int day = 0; day < _dayNames.Length; day++)
            {
                ArrayList blocks = weekTimeZone[day] as ArrayList;

                for (int i = 0; i < 3; i++)
                {
                    int value = 0;

                    if (blocks != null && i < blocks.Count)
                    {
                        DayScheduleBlock block = (DayScheduleBlock)blocks[i];
                        // Start is shifted into the upper 16 bits and end added below it: 08:00 to
                        // 18:00 gives (800 << 16) + 1800 = 52430600. Days or slots with no block
                        // write 0.
                        value = (ToHourMinute(block.StartTime) << 16) + ToHourMinute(block.EndTime);
                    }

                    options.Append(_dayNames[day] + "Time" + (i + 1) + "=" + value + "\t");
                }
            }

            return options.ToString();
        }

        private static int ToHourMinute(TimeSpan time)
        {
            return time.Hours * 100 + time.Minutes;
        }
    }
}
