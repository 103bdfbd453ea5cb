/*
 * Plain field bag for one reminder: title and description, added, modified, due and completion
 * times, and a repeat rule with interval, count, days, week of month, weekday and end. It also
 * holds priority, list, location, flag and an integer id. There is no logic here; BaseIOSReminder
 * reads isflag through its Record.
 */
namespace ZALRELIN.Device.Base
{
    using System;

    public class BaseReminderRecord : DataRecord
    {
        public string title;
        public string description;
        public System.DateTime addedTime;
        public System.DateTime modifiedtime;
        public System.DateTime duetime;
        public System.DateTime completiontime;
        public ReminderRepeatType repeat;
        public int repeatinterval;
        public int repeatcount;
        public int[] repeatdays;
        public ReminderRepeatWeekOfMonth repeatweekofmonth;
        public DayOfWeek repeatweekday;
        public System.DateTime endrepeattime;
        public ReminderPriorityLevel priority;
        public string list;
        public string locationtitle;
        public string location;
        public bool isflag;
        public int id;
    }
}
