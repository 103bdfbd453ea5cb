using System;
using System.ComponentModel;


namespace ZALRELIN.Device.Base {
  /// <summary>
  /// A base reminder iOS device data item.
  /// </summary>
  public abstract class BaseReminder<T> : DataItem<T>, IReminder
    where T : BaseReminderRecord, new() {

    /// <summary>
    /// Used where a reminder is built empty; the new() constraint lets the base supply a record.
    /// </summary>
    public BaseReminder() {
    }

    /// <summary>
    /// Takes an existing record and exposes it; setters write straight into that record, so changes
    /// are visible to anything else holding the same record.
    /// </summary>
    public BaseReminder(T record) : base(record) {
    }

    public bool IsFlagged {
      get { return Record.isflag; }
      set { Record.isflag = value; }
    }

    /// <summary>
    /// Id lives in the record, so two reminders sharing one record share one Id.
    /// </summary>
    public int Id {
      get { return Record.id; }
      set { Record.id = value; }
    }

    public string Title {
      get { return Record.title; }
      set { Record.title = value; }
    }

    public string Description {
      get { return Record.description; }
      set { Record.description = value; }
    }

    public DateTime AddedTime {
      get { return Record.addedTime; }
      set { Record.addedTime = value; }
    }

    public DateTime ModifiedTime {
      get { return Record.modifiedtime; }
      set { Record.modifiedtime = value; }
    }

    public DateTime DueTime {
      get { return Record.duetime; }
      set { Record.duetime = value; }
    }

    public DateTime CompletionTime {
      get { return Record.completiontime; }
      set { Record.completiontime = value; }
    }

    public ReminderRepeatType Repeat {
      get { return Record.repeat; }
      set { Record.repeat = value; }
    }

    /// <summary>
    /// EndRepeatTime, RepeatCount and RepeatInterval are stored as given, with no check against
    /// Repeat or each other.
    /// </summary>
    public DateTime EndRepeatTime {
      get { return Record.endrepeattime; }
      set { Record.endrepeattime = value; }
    }

    public int RepeatCount {
      get { return Record.repeatcount; }
      set { Record.repeatcount = value; }
    }

    public int RepeatInterval {
      get { return Record.repeatinterval; }
      set { Record.repeatinterval = value; }
    }

    /// <summary>
    /// The array is passed by reference, not copied; editing its elements changes the record
    /// directly, and null is passed through unchecked.
    /// </summary>
    public int[] RepeatDays {
      get { return Record.repeatdays; }
      set { Record.repeatdays = value; }
    }

    public ReminderRepeatWeekOfMonth RepeatWeekOfMonth {
      get { return Record.repeatweekofmonth; }
      set { Record.repeatweekofmonth = value; }
    }

    public DayOfWeek RepeatWeekDay {
      get { return Record.repeatweekday; }
      set { Record.repeatweekday = value; }
    }

    public ReminderPriorityLevel Priority {
      get { return Record.priority; }
      set { Record.priority = value; }
    }

    public string List {
      get { return Record.list; }
      set { Record.list = value; }
    }

    /// <summary>
    /// Title and Location are kept as two separate fields; setting one leaves the other unchanged.
    /// </summary>
    public string LocationTitle {
      get { return Record.locationtitle; }
      set { Record.locationtitle = value; }
    }

    public string Location {
      get { return Record.location; }
      set { Record.location = value; }
    }
  }
}
