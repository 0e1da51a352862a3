/*
 * Task type whose due times come from a typed timetable: the task's Text is parsed into an
 * EventTable of times and descriptions, and each completed occurrence spawns the next timetable
 * entry as a fresh task. DueTimes reads and writes through Current, so it is the table of whatever
 * instance Current names, while Parse fills this instance's own table.
 */
using System;

using System.Windows.Forms;
using System.Collections.Generic;


using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {
  [Serializable]
  public class MultiEventTask: TextTask {
    public EventTable dueTimes;

    public MultiEventTask() {
      this.dueTimes = new EventTable();
    }

    public new MultiEventTask Current {
      get {
        return base.Current as MultiEventTask;
      }
      set {
        base.Current = value;
      }
    }

    public EventTable DueTimes {
      get {
        return Current.dueTimes;
      }
      set {
        Current.dueTimes = value;
        Dirty = true;
      }
    }

    public override void Parse() {
      try {
        dueTimes.Parse(Text);
      } catch(Exception e) {
        MessageBox.Show(Resources.TimeTableParseError + " " + e.Message);
        throw e;
      }
    }

    public override void ShowParsedResult() {
      MessageBox.Show(Resources.TimeTableParsed + dueTimes.ToString());
    }

    public override void CopyFrom(Task t){
      base.CopyFrom(t);
      if(t is MultiEventTask) {
        MultiEventTask e = (MultiEventTask)t;
        DueTimes = e.DueTimes.Clone();
      }
    }

    /// <summary>
    /// Picks the earliest timetable time strictly after the clone's time and keeps skipping entries
    /// that are already past Now.Time. With times 9:00, 12:00 and 15:00, a task at 9:00 and a
    /// current time of 13:00 first moves to 12:00, loops, and is added at 15:00. If no later time
    /// remains, nothing is added.
    /// </summary>
    public override void CreateNext() {
      if(Container != null) {
        Task t = Clone();
        t.Key = new TaskKey();
        t.Done = false;
        do {
          List<DateTime> times = new List<DateTime>();
          times.AddRange(DueTimes.Keys);
          times.Sort();
          int i = 0;
          while(i < times.Count && t.Time >= times[i]) {
            i++;
          }
          if(i >= times.Count) {
            return;
          }
          t.Time = times[i];
          t.Description = DueTimes[times[i]];
        } while(t.Time != Never && t.Time < Now.Time);
        Container.Add(t);
      }
    }

    public override Task New(){
      return new MultiEventTask();
    }

    public override bool IsRelevant {
      get {
        return Day <= Now.Day;
      }
    }

    public override string TypeName {
      get {
        return Resources.MultiEventTaskName;
      }
    }

    public override Task.EditForm GetEditForm() {
      return new TextTaskEditForm(Resources.EditMultiEventTitle, this);
    }
  }
}
