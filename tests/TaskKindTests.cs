/*
 * Tests of the task kinds on the time helpers: the next occurrence that marking a recurring task
 * done adds to its list, the week timetable's text, the current and relevant rules across day,
 * week, month and year edges, and the tray model's alert for a task that falls due.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  public class TaskKindTests {
    static readonly int Year = DateTime.Now.Year + 1;

    public TaskKindTests() { Support.Init(); }

    // Runs action with day names and dates in US English.
    static void InEnglish(Action action) {
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
      try {
        action();
      }
      finally {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    // Waits up to milliseconds for done while running the calls posted to this thread, the thread
    // that made the tray icons.
    static bool Pump(WaitHandle done, int milliseconds) {
      for(int waited = 0; waited < milliseconds; waited += 100) {
        Application.DoEvents();
        if(done.WaitOne(100)) {
          return true;
        }
      }
      return false;
    }

    static T At<T>(T task, DateTime time) where T: Task {
      task.Time = time;
      return task;
    }

    // Marks t done in its list and returns the one task that this added, or null.
    static Task Done(Task t) {
      ITaskList list = t.Container;
      List<Task> before = list.View(ViewMode.All);
      t.Done = true;
      List<Task> added = list.View(ViewMode.All);
      added.RemoveAll(before.Contains);
      Assert.True(added.Count <= 1);
      return added.Count == 1 ? added[0] : null;
    }

    static Task InList(Task t) {
      new TaskList().Add(t);
      return t;
    }

    [Fact]
    public void DoneAddsTheNextDailyWeeklyAndMonthlyOccurrence() {
      DateTime t = new DateTime(Year, 3, 10, 9, 0, 0);
      Assert.Equal(t.AddDays(1), Done(InList(At(new DailyTask(), t))).Time);
      Assert.Equal(t.AddDays(7), Done(InList(At(new WeeklyTask(), t))).Time);
      Assert.Equal(new DateTime(Year, 2, DateTime.DaysInMonth(Year, 2), 9, 0, 0),
        Done(InList(At(new MonthlyTask(), new DateTime(Year, 1, 31, 9, 0, 0)))).Time);
      Task next = Done(InList(At(new MonthlyTask(), new DateTime(Year, 12, 15, 9, 0, 0))));
      Assert.Equal(new DateTime(Year + 1, 1, 15, 9, 0, 0), next.Time);
      Assert.IsType<MonthlyTask>(next);
      Assert.False(next.Done);
      // Marking it done once more adds nothing, even after the next occurrence was changed.
      Task first = InList(At(new DailyTask(), t));
      Done(first).Description = "changed";
      Assert.Null(Done(first));

      // Occurrences already past are skipped up to the first one still ahead.
      DateTime past = DateTime.Now.Date.AddDays(-5).AddHours(9);
      next = Done(InList(At(new DailyTask(), past)));
      Assert.True(next.Time > DateTime.Now && next.Time <= DateTime.Now.AddDays(1));
      Assert.Equal(past.TimeOfDay, next.Time.TimeOfDay);
    }

    [Fact]
    public void WeekTimetableGivesTheNextTimeThatDayOrOnALaterWeekday() {
      InEnglish(() => {
        WeekTimeTask task = new WeekTimeTask();
        task.Text = "Monday 9:00 14:00\nThursday 8:00";
        DateTime monday = new DateTime(Year, 3, 1);
        monday = monday.AddDays((8 - (int)monday.DayOfWeek) % 7);
        Task next = Done(InList(At(task, monday.AddHours(10))));
        Assert.Equal(monday.AddHours(14), next.Time);
        next = Done(next);
        Assert.Equal(monday.AddDays(3).AddHours(8), next.Time);
        next = Done(next);
        Assert.Equal(monday.AddDays(7).AddHours(9), next.Time);
        Assert.IsType<WeekTimeTask>(next);
      });
    }

    [Fact]
    public void SchedulerAddsTheNextFutureEntryUntilTheListEnds() {
      InEnglish(() => {
        DateTime today = DateTime.Now.Date.AddHours(9);
        string text = "";
        string[] names = { "A", "B", "C", "D" };
        int[] days = { -2, -1, 1, 2 };
        for(int i = 0; i < 4; i++) {
          text += today.AddDays(days[i]).ToString("g") + "\n" + names[i] + "\n\n";
        }
        MultiEventTask task = new MultiEventTask();
        task.Text = text;
        Assert.Null(task.ParseError);
        Assert.Equal(4, task.DueTimes.Count);
        // The table shown as text reads back as the same table.
        EventTable shown = new EventTable();
        shown.Parse(task.DueTimes.ToString());
        Assert.Equal(task.DueTimes, shown);
        task.Description = "A";
        Task next = Done(InList(At(task, today.AddDays(-2))));
        Assert.Equal(today.AddDays(1), next.Time);
        Assert.Equal("C", next.Description);
        next = Done(next);
        Assert.Equal(today.AddDays(2), next.Time);
        Assert.Equal("D", next.Description);
        Assert.Null(Done(next));
      });
    }

    [Fact]
    public void TimetableTextParsesOrSetsParseError() {
      InEnglish(() => {
        WeekTimeTask task = new WeekTimeTask();
        task.Text = "Mon: 14:00, 9:00\nThursday 8:00";
        Assert.Null(task.ParseError);
        Assert.Equal(new[] { 9, 14 }, task.DueTimes[DayOfWeek.Monday].ConvertAll(t => t.Hour));
        Assert.Equal(8, task.DueTimes[DayOfWeek.Thursday][0].Hour);
        Assert.Empty(task.DueTimes[DayOfWeek.Sunday]);
        Assert.Contains(Resources.TimeTableParsed, Support.DialogTexts);

        task.Text = "Monday 9:00\nFunday 8:00";
        Assert.IsType<ArgumentException>(task.ParseError);
        Assert.Equal(Resources.DateTimeExpected.Replace("#line", "2"), task.ParseError.Message);
        Assert.Equal("Monday 9:00\nFunday 8:00", task.Text);
        Assert.Contains(Resources.TimeTableParseError, Support.DialogTexts);
        task.Text = "Monday";
        Assert.NotNull(task.ParseError);
      });
    }

    [Fact]
    public void CurrentAndRelevantHoldAcrossDayWeekMonthAndYearEdges() {
      DateTime now = DateTime.Now;
      Assert.True(At(new Task(), now.Date.AddDays(-7)).IsCurrent);
      Assert.False(At(new Task(), now.Date.AddDays(-7).AddTicks(-1)).IsCurrent);
      Assert.True(At(new Task(), new DateTime(now.Year - 1, 1, 1)).IsRecent);
      Assert.False(At(new Task(), new DateTime(now.Year - 1, 1, 1).AddTicks(-1)).IsRecent);

      DateTime tomorrow = now.Date.AddDays(1);
      Assert.True(At(new DailyTask(), tomorrow.AddTicks(-1)).IsRelevant);
      Assert.False(At(new DailyTask(), tomorrow).IsRelevant);
      // Weeks start on Monday.
      DateTime nextMonday = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7);
      Assert.True(At(new WeeklyTask(), nextMonday.AddTicks(-1)).IsRelevant);
      Assert.False(At(new WeeklyTask(), nextMonday).IsRelevant);
      DateTime nextMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1);
      Assert.True(At(new MonthlyTask(), nextMonth.AddTicks(-1)).IsRelevant);
      Assert.False(At(new MonthlyTask(), nextMonth).IsRelevant);
      Assert.True(At(new MonthlyTask(), new DateTime(now.Year, 1, 1).AddTicks(-1)).IsRelevant);
      Assert.False(At(new MonthlyTask(), new DateTime(now.Year + 1, 1, 1)).IsRelevant);
    }

    [Fact]
    public void TrayModelsRaiseOneAlertWhenATaskFallsDue() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      ManualResetEvent alerted = new ManualResetEvent(false);
      int alerts = 0;
      Task due = null;
      model.Alert += (sender, e) => {
        due = (Task)sender;
        Interlocked.Increment(ref alerts);
        alerted.Set();
      };
      Task task = new Task();
      task.Description = "Due soon";
      // The model arms its timer only after the saved file is seen changed and a pause of about
      // 1.9 s, later when the thread pool is busy, so the task falls due a few seconds ahead.
      task.Time = DateTime.Now.AddSeconds(8);
      model.Add(task);
      task.Flush();
      // A model started later on the folder arms its timer for the task it finds there.
      TaskModel later = Support.TrayModel(folder);
      ManualResetEvent laterAlerted = new ManualResetEvent(false);
      later.Alert += (sender, e) => laterAlerted.Set();
      Assert.True(Pump(alerted, 20000));
      Assert.Equal("Due soon", due.Description);
      Assert.True(Pump(laterAlerted, 5000));
      Pump(new ManualResetEvent(false), 500);
      Assert.Equal(1, alerts);
      // The balloon shows the description.
      Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Visible && f.Text == "Due soon");
      model.Dispose();
      later.Dispose();
    }

    [Fact]
    public void DisposedTrayModelRaisesNoAlert() {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      bool alerted = false;
      model.Alert += (sender, e) => alerted = true;
      Task task = new Task();
      model.Add(task);
      // The change arms the alert timer; nothing is saved, so no file event arms it again.
      task.Time = DateTime.Now.AddSeconds(1);
      model.Dispose();
      Thread.Sleep(2500);
      Assert.False(alerted);
    }
  }
}
