/*
 * Checks how DayScheduleBlock.GetTZStringZKInBio turns a Hashtable of day keys, each holding up to
 * three blocks, into a single tab-separated field string for the panel's timezone table.
 */
using System;
using System.Collections;
using AccessUtils;
using Xunit;

namespace ZKInBioConnector.Tests
{
    public class DayScheduleBlockTests
    {
        /// <summary>
        /// Builds a block from hours and minutes; seconds stay zero.
        /// </summary>
        private static DayScheduleBlock Block(int startHour, int startMinute, int endHour, int endMinute)
        {
            return new DayScheduleBlock { StartTime = new TimeSpan(startHour, startMinute, 0), EndTime = new TimeSpan(endHour, endMinute, 0) };
        }

        [Fact]
        public void GetTZStringZKInBioEncodesEachIntervalAndZeroesWhatTheWeekLeavesOut()
        {
            Hashtable week = new Hashtable();
            // Key 1 maps to Mon, key 2 to Tue and key 8 to Hol2; every absent day's three slots
            // read 0.
            week[1] = new ArrayList { Block(8, 0, 12, 0) };
            week[2] = new ArrayList { Block(8, 0, 12, 0), Block(13, 30, 17, 45), Block(20, 0, 23, 59) };
            week[8] = new ArrayList { Block(9, 15, 10, 0) };

            string result = new DayScheduleBlock().GetTZStringZKInBio(week);

            // Each interval is start hhmm shifted left 16 bits plus end hhmm, so 13:30–17:45 gives
            // 1330 × 65536 + 1745 = 87164625. Every field ends with a tab, including the last.
            string expected = "SunTime1=0\tSunTime2=0\tSunTime3=0\t"
                + "MonTime1=" + ((800 << 16) + 1200) + "\tMonTime2=0\tMonTime3=0\t"
                + "TueTime1=" + ((800 << 16) + 1200) + "\tTueTime2=" + ((1330 << 16) + 1745) + "\tTueTime3=" + ((2000 << 16) + 2359) + "\t"
                + "WedTime1=0\tWedTime2=0\tWedTime3=0\tThuTime1=0\tThuTime2=0\tThuTime3=0\t"
                + "FriTime1=0\tFriTime2=0\tFriTime3=0\tSatTime1=0\tSatTime2=0\tSatTime3=0\t"
                + "Hol1Time1=0\tHol1Time2=0\tHol1Time3=0\t"
                + "Hol2Time1=" + ((915 << 16) + 1000) + "\tHol2Time2=0\tHol2Time3=0\t"
                + "Hol3Time1=0\tHol3Time2=0\tHol3Time3=0\t";
            Assert.Equal(expected, result);
        }
    }
}
