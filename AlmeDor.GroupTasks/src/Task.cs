/*
 * Holds one scheduled entry: its done state, who did it, description, notes, due time, tray flags
 * and privacy flags. Every accessor reads and writes through `current`, which points at the object
 * itself unless it is redirected through Current. Setters write the field and then call Notify,
 * which stamps the modification time and passes the task to its container's NotifyChange. The
 * container also supplies Dirty, Flush, Remove and Model. Clone makes a new instance of the same
 * concrete type through the virtual New and copies the state with CopyFrom, which subclasses
 * extend.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlmeDor.GroupTasks {
using Properties;

[Serializable()]
public class Task: IComparable<Task>  {
  /// <summary>
  /// Built fresh by the constructor and never touched by CopyFrom, so a Clone always gets its own
  /// new key.
  /// </summary>
  public TaskKey Key;

  /// <summary>
  /// One prototype instance of each task kind, filled by the static constructor.
  /// </summary>
  [NonSerialized()]
  public static List<Task> Types;

  bool done;
  string user;           // Person who has done it, if any; otherwise "".
  string description;    // Task description.
  /// <summary>
  /// In data serialized before this field existed it stays null, because deserialization runs no
  /// constructor or field initializer.
  /// </summary>
  [OptionalField(VersionAdded=103)]
  string notes = "";     // Optional notes for performing the task.
  DateTime time;         // Time at which the task has to be done.
  bool showDue;          // Show in the tray if this task is due?
  bool showAllDone;      // Show in the tray if all tasks are done?
  /// <summary>
  /// In older serialized data this is false despite the initializer, for the same reason.
  /// </summary>
  [OptionalField(VersionAdded=102)]
  bool playSound = true; // Play sound in the tray if this task is due?
  [OptionalField(VersionAdded=108)]
  bool priv = false;             // Is this a private task?
  [OptionalField(VersionAdded=112)]
  bool visibleToAll = false;     // Is this a private task visible to all?

  // Normally the same as `time', but can be different.
  DateTime modified;

  // Container for this task.
  ITaskList container;

  /// <summary>
  /// Not serialized, so it is null after loading until Deserialize points it back at this object.
  /// </summary>
  [NonSerialized()]
  Task current;

  // Return the time of last modification.
  public DateTime Modified { get { return current.modified; } }

  /// <summary>
  /// Setting true stamps the modification time. The |= means assigning false never clears a flag
  /// the container already holds.
  /// </summary>
  public bool Dirty {
    get { return Container != null && Container.Dirty; }
    set {
      if (value)
        current.modified = Now.Time;
      if (Container != null)
        Container.Dirty |= value;
    }
  }

  public void Flush() {
    if (Container != null)
      Container.Flush();
  }

  public int Day { get { return Abs.Day(time); } }
  public int Week { get { return Abs.Week(time); } }
  public int Month { get { return Abs.Month(time); } }
  public int Year { get { return Abs.Year(time); } }

  // Is task scheduled within the last 7 days?
  public bool IsCurrent { get { return (Day >= Now.Day - 7); } }
  // Is task scheduled within the last 12 months?
  public bool IsRecent { get { return (Year >= Now.Year - 1); } }

  public TaskModel Model {
    get { return Container != null ? Container.Model : null; }
  }

  /// <summary>
  /// Returns false when the task has no container.
  /// </summary>
  public virtual bool Remove() { return Container != null && Container.Remove(this); }
  public bool RemoveAll() { return Container != null && Container.Remove(this); }
  public void Restore() { if (Model != null) Model.Restore(this); }

  /// <summary>
  /// Undone tasks whose time has passed get a "! " prefix; all others get two spaces so the lines
  /// align.
  /// </summary>
  public override string ToString() {
    string txt = (!Done && Time < Now.Time ? "! " : "  ") +
      Time.ToLongDateString() + ", " + Time.ToShortTimeString() + ", " +
      Description;
    if (Done) txt = txt + ", " + Resources.DoneBy + " " + User;
    return txt;
  }

  /// <summary>
  /// Defaults: due alert and sound on, all-done alert off, not private, and both time and modified
  /// set to now.
  /// </summary>
  public Task() {
    current = this;
    user = "";
    description = "";
    showDue = true;
    playSound = true;
    Key = new TaskKey();
    modified = time = Now.Time;
  }

  [System.Runtime.Serialization.OnDeserialized()]
  public void Deserialize(System.Runtime.Serialization.StreamingContext c) {
    current = this;
  }

  /// <summary>
  /// Copies state straight into the fields, with no Notify, and leaves out Key and container;
  /// modified becomes now rather than the source's value.
  /// </summary>
  public virtual void CopyFrom(Task t) {
    current.done = t.Done;
    current.user = t.User;
    current.description = t.Description;
    current.notes = t.Notes;
    current.time = t.Time;
    current.showDue = t.ShowDue;
    current.showAllDone = t.ShowAllDone;
    current.playSound = t.PlaySound;
    current.priv = t.Private;
    current.visibleToAll = t.VisibleToAll;
    current.modified = Now.Time;
  }

  /// <summary>
  /// Subclasses override this so that Clone yields the right concrete type.
  /// </summary>
  public virtual Task New() {
    return new Task();
  }

  public Task Clone() {
    Task t = New();
    t.CopyFrom(this);
    return t;
  }

  public virtual Task Current {
    get { return current; }
    // Assigning null points the task back at itself.
    set { current = value == null ? this : value; }
  }

  // When we remove a task from its current container we nullify 
  // its container using this property.
  //
  public ITaskList Container {
    get { return current.container; }
    set { current.container = value; }
  }

  // Notify the container that something has changed, so it can
  // update itself, for example by startig an alert timer or 
  // by flushing to a file.
  //
  public void Notify() {
    current.modified = Now.Time;

    if (Container != null)
      Container.NotifyChange(current);
  }

  /// <summary>
  /// The setter goes through DoneLast so that RecurringTask can override Done and add its own step
  /// after the state change.
  /// </summary>
  public virtual bool Done {
    get { return current.done; }
    set { DoneLast = value; }
  }

  public bool DoneLast {
    get { return current.done; }
    set {
      // Acts only on a real change, so repeated assignments do not notify. For a public task,
      // marking it done records the login name and undoing clears it. A private task keeps its
      // owner's name, which Private set.
      if (current.done != value) {
        if (value) {
          if (!Private) current.user = Environment.UserName;
        }
        else {
          if (!Private) current.user = "";
        }

        current.done = value;
        Notify();
      }
    }
  }

  /// <summary>
  /// Notifies on every assignment, even when the value is unchanged.
  /// </summary>
  public DateTime Time {
    get { return current.time; }
    set {
      current.time = value;
      Notify();
    }
  }

  public string Description {
    get { return current.description; }
    set {
      current.description = value;
      Notify();
    }
  }

  public string Notes {
    get { return current.notes; }
    set {
      current.notes = value;
      Notify();
    }
  }

  /// <summary>
  /// Read-only; only DoneLast and Private change it.
  /// </summary>
  public string User { get { return current.user; } }

  public bool ShowDue {
    get { return current.showDue; }
    set {
      current.showDue = value;
      Notify();
    }
  }

  public bool ShowAllDone {
    get { return current.showAllDone; }
    set {
      current.showAllDone = value;
      Notify();
    }
  }

  public bool PlaySound {
    get { return current.playSound; }
    set {
      current.playSound = value;
      Notify();
    }
  }

  public bool VisibleToAll {
    get { return current.visibleToAll; }
    set {
      current.visibleToAll = value;
      Notify();
    }
  }

  // Return the colour in which to display this task, 
  // depending on the current time and task state.
  //
  public System.Drawing.Color Color {
    get {
      // Green when done. Overdue tasks are orange if private and red otherwise. Future tasks are
      // brown if private, blue if recurring and black otherwise.
      if (Done)
        return System.Drawing.Color.Green;
      else if (Time < Now.Time)
        return Private ? System.Drawing.Color.Orange : System.Drawing.Color.Red;
      else
        return Private ? System.Drawing.Color.Brown
                       : this is RecurringTask ? 
                                 System.Drawing.Color.Blue : System.Drawing.Color.Black;
    }
  }

  // Private tasks are only visible to their creator.
  // By setting Done to false or true, the field User is respectively
  // reset or set to the user name.
  public bool Private {
    get { return current.priv; }
    set {
      // When an undone task becomes private, User takes the creator's login, which TaskModel
      // compares with Environment.UserName to hide the task from others. A done task keeps the
      // name of whoever did it.
      if (current.priv != value) {
        if (value) {
          if (!Done) current.user = Environment.UserName;
        }
        else {
          if (!Done) current.user = "";
        }

        current.priv = value;
        Notify();
      }
    }
  }

  // Return what kind of task this is.
  public virtual string TypeName {
    get { return Resources.TaskName; }
  }

  // Return true iff the task ever needs to be done.
  public virtual bool IsRelevant {
    // AllIsDone stops scanning at the first task where this is false.
    get { return true; }
  }

  // Produce a form where the user can edit the task as appropriate for its type. 
  public virtual EditForm GetEditForm() { return null; }

  /// <summary>
  /// Base type for the editors; neither constructor does anything.
  /// </summary>
  public class EditForm: System.Windows.Forms.Form {
    public EditForm() {}
    public EditForm(Task task) {}
  }

  /// <summary>
  /// Builds one instance of each kind, so the subclass constructors run during Task's type
  /// initialization.
  /// </summary>
  static Task() {
    var t = new Task();
    var multiEventTask = new MultiEventTask();
    var dailyTask = new DailyTask();
    var weekTimeTask = new WeekTimeTask();
    var weeklyTask = new WeeklyTask();
    var monthlyTask = new MonthlyTask();
    Types = new List<Task> { t, multiEventTask, dailyTask, weekTimeTask, weeklyTask, monthlyTask };
  }

  // Sort according to time.
  public int CompareTo(Task t) {
    // Orders by time and breaks ties by description; for example, two 9:00 tasks "Backup" and
    // "Archive" sort Archive first.
    int rel = current.time.CompareTo(t.Time);
    if (rel == 0)
      return current.description.CompareTo(t.Description);
    else
      return rel;
  }
}
}
