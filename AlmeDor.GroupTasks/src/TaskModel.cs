/*
 * Wraps a task store and forwards the ITaskList operations to it, acting as that store's
 * container. In tray mode the store is a TaskPool at the configured path, and with a file name it
 * is a TaskFile. In tray mode the model owns a NotifyIcon whose icon and tooltip reflect
 * TaskIsDue, AllIsDone and NewestDueTaskDesc. ResetAlert refreshes that icon and arms a one-shot
 * thread-pool timer for the next future task the current user may see. Alarm then shows a balloon,
 * may play a sound, raises Alert and rearms the timer. TasksChanged and NotifyChange both lead
 * back to ResetAlert. The balloons, icon and tooltip are set on the thread that made the icon.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace AlmeDor.GroupTasks {

using Properties;

using System.Collections;
using System.Collections.Generic;
using Timer = System.Threading.Timer;

public class TaskModel: ITaskList, IDisposable {
  public NotifyIcon Icon;
  /// <summary>
  /// Set false only when the file constructor fails to open its file.
  /// </summary>
  public bool valid = true;

  // Notification when task collection has changed
  public event EventHandler TasksChanged;

  // Notification when alert was played
  public event EventHandler Alert;

  public class NotifyIcon: IDisposable {
    public System.Windows.Forms.NotifyIcon Icon;

    /// <summary>
    /// Indexed as Icons[task is due][all is done].
    /// </summary>
    Dictionary<bool, Dictionary<bool, Icon>> Icons;

    /// <summary>
    /// Made on the thread that makes the icon; calls from timer and file-watcher threads are
    /// posted through it to that thread.
    /// </summary>
    Control invoker;

    public NotifyIcon() {
      Icons = new Dictionary<bool, Dictionary<bool, Icon>>();
      Icons[true] = new Dictionary<bool, Icon>();
      Icons[false] = new Dictionary<bool, Icon>();
      Icons[false][false] = Resources.task16;
      Icons[true][false] = Resources.taskalert16;
      Icons[false][true] = Resources.taskok16;
      Icons[true][true] = Resources.taskokalert16;
      
      Icon = new System.Windows.Forms.NotifyIcon();
      Icon.Text = Resources.TrayText;
      Icon.Icon = Icons[false][false];
      invoker = new Control();
      invoker.CreateControl();
    }

    /// <summary>
    /// After this, Visible and Reset do nothing because Icon is null.
    /// </summary>
    public void Dispose() { Icon.Visible = false; Icon.Dispose(); Icon = null; }

    public bool Visible {
      get { return Icon != null && Icon.Visible; }
      set { if (Icon != null) Icon.Visible = value; }
    }

    TaskModel model;

    public TaskModel Model {
      get { return model; }
      set {
        model = value;
        if (model != null) Reset();
      }
    }

    /// <summary>
    /// Forces the icon visible. The tooltip is the newest due description, cut to 60 characters
    /// plus "...", which stays within the 63-character NotifyIcon.Text limit; a 75-character
    /// description becomes 63.
    /// </summary>
    public void Reset() {
      if (invoker.InvokeRequired) {
        invoker.BeginInvoke(new MethodInvoker(Reset));
        return;
      }
      Visible = true;
      if (model != null && Icon != null) {
        Icon.Icon = Icons[model.TaskIsDue][model.AllIsDone];
        string txt = model.NewestDueTaskDesc;
        if (txt.Length > 60)
          txt = txt.Substring(0, 60) + "...";
        Icon.Text = txt;
      }
    }

    /// <summary>
    /// Shows the balloon on the thread that made the icon; nothing after Dispose.
    /// </summary>
    public void ShowBalloonTip(int timeout, string title, string text, ToolTipIcon icon) {
      if (invoker.InvokeRequired)
        invoker.BeginInvoke(new MethodInvoker(() => ShowBalloonTip(timeout, title, text, icon)));
      else if (Icon != null)
        Icon.ShowBalloonTip(timeout, title, text, icon);
    }
  }

  Options options;

  /// <summary>
  /// Options load first because the pool's path comes from them. Refresh runs before ResetAlert is
  /// subscribed, so the first load raises TasksChanged without the delayed alert reset. Assigning
  /// Icon.Model last draws the icon from the loaded tasks.
  /// </summary>
  public TaskModel(NotifyIcon Icon) {
    this.Icon = Icon;
    Icon.Visible = true;

    options = new Options(this);
    options.Load();

    // Tasks are stored on the default file, which is stored in the registry
    // and set in the tray icon menu.
    //
    TaskPool t = new TaskPool(this, options.Path);
    t.Container = this;
    tasks = t;

    Refresh();

    TasksChanged += new EventHandler(ResetAlert);

    Icon.Model = this;
    // Arms the alert timer for the tasks already in the folder.
    ResetAlert();
  }

  public TaskModel(string filename) {
    options = new Options(this);
    options.Load();

    // GetPathRoot returns "" for a relative name such as "tasks", which then resolves under the
    // current directory.
    if (System.IO.Path.GetPathRoot(filename) == "")
      filename = System.IO.Path.Combine(System.Environment.CurrentDirectory, filename);

    // Any failure while opening or loading is reported and sets valid false. This mode has no
    // icon, so messages fall back to message boxes and ResetAlert does nothing.
    TaskFile t = null;
    try {
      t = new TaskFile(this, filename);
      t.Container = this;
      tasks = t;
      Refresh();
    }
    catch {
      MessageBox.Show(Resources.OpenFileError.Replace("#file", filename));
      valid = false;
    }
  }

  /// <summary>
  /// Only loads the options; tasks stays null.
  /// </summary>
  public TaskModel() { options = new Options(this); options.Load(); }

  public void Dispose() {
    if (Icon != null) Icon.Dispose();
    if (timer != null) timer.Dispose();
  }

  public void Refresh() {
    // A TaskFile reloads itself. A pool is reset to the options path and TasksChanged is raised.
    // Nothing happens when tasks is null.
    if (tasks != null)
      if (tasks is TaskFile) {
        var t = tasks as TaskFile;
        t.Load();
      }
      else {
        var t = tasks as TaskPool;
        t.Reset(options.Path);
        FireTasksChanged(null, null);
      }
  }

  // When the options change (also the first time), we reload the data.
  public Options Options { 
    get { return options; }
    set {
      options = value;
      // The pool's path is updated before Refresh so the reload reads the new location; a null
      // value is only stored.
      if (options != null) {
        if (tasks is TaskPool) {
          var t = tasks as TaskPool;
          t.Path = options.Path;
        }
        Refresh();
      }
    }
  }

 // Flaw: do not know the result of clicking, also long time out sometimes.
  public virtual void Message(string txt, string caption, ToolTipIcon icon) {
    // The balloon asks for a 300000 ms timeout and shows on the icon's thread, also for an error
    // found on a file-watcher thread. The message-box fallback blocks the caller until it is
    // dismissed.
    if (Icon != null && Icon.Visible)
      Icon.ShowBalloonTip(300000, caption, txt, icon);
    else
      System.Windows.Forms.MessageBox.Show(txt, caption);
  }

  public void Message(string txt) {
    Message(txt, Resources.MessageTitle, ToolTipIcon.None);
  }

  public void Error(string txt) {
    Message(txt, Resources.ErrTitle, ToolTipIcon.Error);
  }

  public void Info(string txt) {
    Message(txt, Resources.MessageTitle, ToolTipIcon.Info);
  }

  public void Warning(string txt) {
    Message(txt, Resources.WarningTitle, ToolTipIcon.Warning);
  }

  public void PlayAlertSound() {
    if (Options != null && Options.soundfile != null) {
      // Any exception from loading or starting the sound is swallowed.
      try {
        var player = new System.Media.SoundPlayer(options.soundfile);
        player.Play();
      }
      catch { 
        // HACK: do not know what error occurs when an old sound file is not found
      }
    }
  }

  public bool Corrupt { get { return tasks.Corrupt; } }

  public TaskModel Model { get { return this; } }

  /// <summary>
  /// The model is the top of the container chain, so it reports no container and ignores
  /// assignments.
  /// </summary>
  public ITaskList Container { get { return null; } set {} }

  public bool Dirty {
    get { return tasks.Dirty; }
    set { tasks.Dirty = value; }
  }

  public List<Task> View(ViewMode mode) {
    return tasks.View(mode);
  }

  public void Flush() { tasks.Flush(); }

  public void Replace(Task a, Task b) {
    tasks.Replace(a, b);
  }

  // Rearrange timer if it is waiting to alert for the next task.
  // This is necessary when new tasks are opened.
  public void NotifyChange(Task t) {
    // && binds tighter than ||, so this rearms when no alert is pending, or when the changed task
    // lies in the future before the awaited one. For example, at 10:00 while waiting for 14:00, a
    // task moved to 11:00 rearms the timer; one moved to 15:00 does not.
    if (timerTask == null || t.Time > Now.Time && t.Time < timerTask.Time)
      ResetAlert();
  }

  public int Count { get { return tasks.Count; } }

  public bool IsReadOnly { get { return false; } }

  public void Add(Task task) { tasks.Add(task); }

  public void AddRange(IEnumerable<Task> collection) { tasks.AddRange(collection); }
  public void Clear() { tasks.Clear(); }
  public bool Contains(Task task) { return tasks.Contains(task); }
  public bool Contains(DateTime time, string description) { return tasks.Contains(time, description); }
  public void CopyTo(Task[] array, int index) { tasks.CopyTo(array, index); }

  public bool Remove(Task t) { return tasks.Remove(t); }

  // Put back [t] (or its previous version).
  public void Restore(Task t) { tasks.Restore(t); }

  public IEnumerator<Task> GetEnumerator() {
    return View(ViewMode.All).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return View(ViewMode.All).GetEnumerator();
  }

  public bool TaskIsDue {
    get {
      List<Task> v = tasks.View(ViewMode.Current);
      int i = 0;
      while (i < v.Count && (!v[i].ShowDue || v[i].Done || v[i].Time > Now.Time || v[i].Private && v[i].User != Environment.UserName)) ++i;
      return i < v.Count;
    }
  }

  public bool AllIsDone {
    get {
      List<Task> v = tasks.View(ViewMode.Current);
      int i = 0;
      int n = 0;
      // Counts the tasks flagged ShowAllDone that the user may see and returns false at the first
      // undone one. It returns true only if at least one was counted, so an empty view gives
      // false.
      while (i < v.Count && v[i].IsRelevant) {
        if (v[i].ShowAllDone) {
          if (!v[i].Private || v[i].User == Environment.UserName) {
            ++n;
            if (!v[i].Done) return false;
          }
        }
        ++i;
      }
      return n > 0;
    }
  }

  public string NewestDueTaskDesc {
    get {
      string res = "";
      List<Task> v = tasks.View(ViewMode.Current);
      int i = 0;
      while (i < v.Count) {
        while (i < v.Count && (!v[i].ShowDue || v[i].Done || v[i].Time > Now.Time || v[i].Private && v[i].User != Environment.UserName)) ++i;
        if (i < v.Count)
          res = v[i++].Description;
      }
      return res;
    }
  }

  public ITaskList Tasks { get { return tasks; } }

  // Usually `tasks' is a TaskPool; but it could also be a TaskFile.
  ITaskList tasks;

  /// <summary>
  /// A System.Threading.Timer, so Alarm and ContinueWaiting run on a thread-pool thread; the
  /// balloon and the icon are posted to the icon's thread.
  /// </summary>
  Timer timer;

  // The task that the timer is waiting for.
  Task timerTask;

  // Create a task alert timer, for the first task not being done that lies in
  // the future.  
  // If no such task exists, <timer> is cancelled.
  // Also update the tray icon to color code the alert state of the program.
  // Calls from several threads (two file events for one save) take turns, so no timer is left
  // running undisposed.
  //
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public void ResetAlert() {
    // Only pool mode keeps alerts. The old timer is disposed before a new one is made, so at most
    // one is pending.
    if (tasks is TaskPool) {
      Icon.Reset();

      if (timer != null)
        timer.Dispose();

      List<Task> v = tasks.View(ViewMode.Current);
      DateTime time = Now.Time;
      int i = 0;
      while (i < v.Count && (v[i].Time <= time || v[i].Done || v[i].Private && v[i].User != Environment.UserName)) ++i;
      if (i < v.Count) { // Make a timer with that task.
        // A clone, so the time that NotifyChange compares against stays fixed even if the original
        // task is edited.
        timerTask = v[i].Clone();
        TimeSpan t = v[i].Time - time; // >= 0;
        // A task due within a day fires Alarm at its exact time. A later one sets a one-day wait
        // that only calls ResetAlert again; a task due in 30 hours waits 24 hours, and the next
        // timer waits the remaining 6.
        if (t < Time.OneDay)
          timer = new Timer(
            // Callback
            new TimerCallback(Alarm),   // Alarm if that time arrives.
            v[i],                       // Task for this timer.
            t,                          // Wait till its time
            Time.Infinite);             // But don't ever alarm again.
        else
          timer = new Timer(
            // Callback
            new TimerCallback(ContinueWaiting), // Set a new timer, in awhile.
            null,                       // No task for this timer.
            Time.OneDay,                // Wait a day
            Time.Infinite);             // But don't ever alarm again.
      }
      else
        timerTask = null;
    }
  }

  /// <summary>
  /// Subscribed to TasksChanged, and it blocks the raising thread for 1.35 s before recomputing.
  /// </summary>
  public void ResetAlert(object state, EventArgs e) {
    // This is idiotic, but the state is not updated somehow on the NotifyChange event.
    // So wait a bit...  For even more waiting, ResetAlert needs to be called at
    // setting the Done property, otherwise this task may appear as very recent
    // on the NotifyChange event...
    //
    System.Threading.Thread.Sleep(1350);
    ResetAlert();
  }

  // Notify tray icon that the next task is to be done
  void Alarm(Object state) {
    Task t = (Task)state;
    var txt = t.Description;
    // ShowBalloonTip rejects empty text, so an empty description becomes a single space. The
    // balloon asks for a 24-hour timeout.
    if (txt == "") txt = " ";
    Icon.ShowBalloonTip(86400000, Resources.TaskDueTitle.Replace("#time", t.Time.ToShortTimeString()), txt, ToolTipIcon.Warning);

    // Rearms for the following task before playing the sound and raising Alert, with the due task
    // as sender.
    ResetAlert();
    if (t.PlaySound)
      PlayAlertSound();
    if (Alert != null)
      Alert(state, null);
  }

  // Try again in awhile...
  void ContinueWaiting(Object state) { ResetAlert(); }

  // Event wrappers

  // Needed so that the handlers can be assigned to the timers.
  public virtual void FireTasksChanged(System.Object sender, EventArgs e) {
    if (TasksChanged != null)
      TasksChanged(sender, e);
  }

  public void Export(string filename, IEnumerable<Task> tasks) {
    // Chosen by exact, case-sensitive extension: ".xls" goes to Excel, the task-file extension
    // replaces any existing file, and any other extension writes nothing.
    if (System.IO.Path.GetExtension(filename) == ".xls") {
      Excel excel = new Excel(this);
      excel.Export(filename, tasks);
    }
    else if (System.IO.Path.GetExtension(filename) == Resources.FileNameExtension) {
      if (System.IO.File.Exists(filename))
        System.IO.File.Delete(filename);
      var t = new TaskFile(this, filename);
      t.Reset();
      // Copies that keep their keys go to the file, so the model's tasks keep their container.
      var copies = new List<Task>();
      foreach (Task task in tasks) { Task c = task.Clone(); c.Key = task.Key; copies.Add(c); }
      t.AddRange(copies);
      t.Flush();
    }
  }

  /// <summary>
  /// Loads the file into a temporary TaskFile, appends all of its tasks to the current store and
  /// flushes.
  /// </summary>
  public void Import(string filename) {
    var t = new TaskFile(this, filename);
    t.Load();
    tasks.AddRange(t.View(ViewMode.All));
    Flush();
  }
}
}
