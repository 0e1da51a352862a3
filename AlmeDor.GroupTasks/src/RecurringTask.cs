/*
 * Gives tasks a schedule that keeps going: marking one done, or removing it undone, adds the next
 * occurrence to the same container. NextDueTime is stepped until it is no longer in the past.
 * Daily, weekly and monthly kinds supply their own step and relevance test.
 */
using System;

namespace AlmeDor.GroupTasks {

using Properties;

// A periodic recurring task.  A subclass typically overrides the method NextDueTime().
[Serializable()]
public class RecurringTask: Task {
  /// <summary>
  /// A marker value; the base NextDueTime returns it, which ends the stepping loop in CreateNext.
  /// </summary>
  public DateTime Never = DateTime.MinValue;

  // This is (or should be) called when the main constructor terminates.
  public RecurringTask() {}

  public override Task New() {
    return new RecurringTask();
  }

  // When this task becomes done, we create a new one at the next due time.
  // If we remove this task without having done it, we also create a new one.
  // The new one is added to this task's collection.
  //
  public override bool Done {
    get { return base.Done; }
    set {
      bool wasDone = base.Done;
      base.Done = value;
      if (value && !wasDone)
        CreateNext();
    }
  }

  /// <summary>
  /// An undone task is followed by its next occurrence before it is removed, so the series
  /// continues.
  /// </summary>
  public override bool Remove() {
    if (!Done) CreateNext();
    return base.Remove();
  }

public virtual void CreateNext() {
    if (Container != null) {
      // The clone has no container yet, so resetting Done and stepping Time notify nobody until
      // Add. A daily 9:00 task from Monday, done on Thursday at 10:00, steps through Tuesday,
      // Wednesday and Thursday to Friday 9:00.
      var t = (RecurringTask)Clone();
      t.Done = false;
      do {
        t.Time = t.NextDueTime();
      } while (t.Time != Never && t.Time < Now.Time);
      Container.Add(t);
    }
  }

  // Subclasses should override this method.
  public virtual DateTime NextDueTime() { return Never; }
}

[Serializable()]
public class DailyTask: RecurringTask {
  public override Task New() {
    return new DailyTask();
  }

  // Return true iff the task ever needs to be done.
  public override bool IsRelevant {
    // Relevant once its day is not after today.
    get { return Day <= Now.Day; }
  }

  // Return the next time for this task, assuming it has just been done.
  public override DateTime NextDueTime() { return Time.AddDays(1); }

  public override string TypeName { get { return Resources.DailyTaskName; } }

}

[Serializable()]
public class WeeklyTask: RecurringTask {
  public override Task New() {
    return new WeeklyTask();
  }

  // Return true iff the task ever needs to be done.
  public override bool IsRelevant {
    get { return Week <= Now.Week; }
  }

  // Return the next time for this task, assuming it has just been done.
  public override DateTime NextDueTime() { return Time.AddDays(7); }

  public override string TypeName { get { return Resources.WeeklyTaskName; } }
}

[Serializable()]
public class MonthlyTask: RecurringTask {
  public override Task New() {
    return new MonthlyTask();
  }

  // Return true iff the task ever needs to be done.
  public override bool IsRelevant {
    get { return Month <= Now.Month; }
  }

  // Return the next time for this task, assuming it has just been done.
  public override DateTime NextDueTime() {
    // Moves to the same day next month, clamped to that month's length, and drops the seconds.
    // January 31 becomes February 28 (or 29), and December rolls into January of the next year.
    if (Time.Month == 12)
      return new DateTime(Time.Year + 1, 1, Time.Day, Time.Hour, Time.Minute, 0);
    else
      return new DateTime(Time.Year, Time.Month + 1,
        Math.Min(Time.Day, DateTime.DaysInMonth(Time.Year, Time.Month + 1)), Time.Hour, Time.Minute, 0);
  }

  public override string TypeName { get { return Resources.MonthlyTaskName; } }
}

}
