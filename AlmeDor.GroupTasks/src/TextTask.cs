/*
 * Derives a recurring task's schedule from free text. Setting Text stores it, parses it, records
 * any exception in ParseError and marks the task dirty. WeekTimeTask parses the text into a
 * TimeTable of per-weekday times and picks the next due time from it. Both kinds are edited
 * through TextTaskEditForm.
 */
using System;
using System.Windows.Forms;

namespace AlmeDor.GroupTasks {

using Properties;

using System.Collections.Generic;

// Task entry ready to parse complex time descriptions.

[Serializable()]
public class TextTask: RecurringTask {
  string text;

  [NonSerialized()]
  public Exception ParseError = null;

  public TextTask() {
    text = "";
  }


  /// <summary>
  /// Gives null if the redirect target is not a TextTask.
  /// </summary>
  public new TextTask Current {
    get { return base.Current as TextTask; }
    set { base.Current = value; }
  }

  public string Text {
    get { return Current.text; }
    // A failed parse keeps the text, stores the exception and skips ShowParsedResult. Dirty is set
    // either way.
    set {
      Current.text = value;
      try {
        Current.Parse();
        Current.ParseError = null;
        ShowParsedResult();
      }
      catch (Exception e) { Current.ParseError = e; }
      Dirty = true;
    }
  }

  public virtual void Parse() {}

  public virtual void ShowParsedResult() {}

  /// <summary>
  /// Copies the text and parse error as they are, without parsing again.
  /// </summary>
  public override void CopyFrom(Task t) {
    base.CopyFrom(t);
    if (t is TextTask) {
      var tt = (TextTask)t;
      Current.text = tt.Text;
      Current.ParseError = tt.Current.ParseError;
    }
  }

  public override string TypeName { get { return "TextTask"; } }

  public override Task.EditForm GetEditForm() {
    return new TextTaskEditForm(Resources.EditTextTitle, this);
  }
}

[Serializable()]
public class WeekTimeTask: TextTask {
  TimeTable dueTimes;

  // This is (should be) called when the main constructor terminates.
  public WeekTimeTask() {
    dueTimes = new TimeTable();
  }

  public new WeekTimeTask Current {
    get { return base.Current as WeekTimeTask; }
    set { base.Current = value; }
  }

  public TimeTable DueTimes {
    get { return Current.dueTimes; }
    set {
      Current.dueTimes = value;
      Dirty = true;
    }
  }

  /// <summary>
  /// Shows the error and then rethrows it, so that the Text setter records it in ParseError.
  /// </summary>
  public override void Parse() {
    try {
      DueTimes.Parse(Text);
    }
    catch (Exception e) {
      MessageBox.Show(Resources.TimeTableParseError + " " + e.Message);
      throw e;
    }
  }

  public override void ShowParsedResult() {
    MessageBox.Show(Resources.TimeTableParsed + DueTimes.ToString());
  }

  public override void CopyFrom(Task t) {
    base.CopyFrom(t);
    if (t is WeekTimeTask) {
      var wt = (WeekTimeTask)t;
      // The table is cloned so the copy and the source never share one TimeTable.
      DueTimes = wt.DueTimes.Clone();
    }
  }

  public override Task New() {
    return new WeekTimeTask();
  }

  // Return true iff the task ever needs to be done.
  public override bool IsRelevant {
    get { return Day <= Now.Day; }
  }

  // Return the next time for this task, assuming it has just been done.
  public override DateTime NextDueTime() {
    // First takes a time today later than the current time of day. Failing that, it takes the
    // first time on the next day that has any, up to 7 days ahead, where 7 is the same weekday.
    // With no times at all it adds one day. From Tuesday 10:00 with Tuesday times 9:00 and 14:00
    // it gives Tuesday 14:00; from 14:00 with only Thursday 8:00 left it gives Thursday 8:00.
    int d = (int)this.Time.DayOfWeek;
    List<DateTime> times = DueTimes[this.Time.DayOfWeek];
    int i = 0;
    while (i < times.Count) {
      if (Time.TimeOfDay < times[i].TimeOfDay)
        return GroupTasks.Time.DateTime(this.Time, times[i]);
      ++i;
    }

    i = 1;
    while (i < 8) {
      times = DueTimes[(DayOfWeek)((d + i) % 7)];
      if (times.Count > 0)
        return GroupTasks.Time.DateTime(this.Time.AddDays(i), times[0]);
      ++i;
    }
    return this.Time.AddDays(1d);
  }

  public override string TypeName { get { return Resources.WeekTimeTaskName; } }

  public override Task.EditForm GetEditForm() {
    return new TextTaskEditForm(Resources.EditWeekTimeTableTitle, this);
  }
}
}
