/*
 * Tests of the shared task store on a folder: the files of each year and their daily backup,
 * changes of another model merged from the file, a removed task restored from the Deleted view,
 * the folder set in the options, and plug-ins run from the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using Microsoft.CSharp;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  /// <summary>
  /// Each test works on temporary folders of its own, read through tray models made by
  /// Support.TrayModel.
  /// </summary>
  public class StoreTests {
    public StoreTests() { Support.Init(); }

    /// <summary>
    /// Builds a year's file name from the prefix, a space, the year and the extension. It also
    /// serves for names inside the backup folder.
    /// </summary>
    static string YearFile(string folder, int year) {
      return Path.Combine(folder, Resources.TaskFileNamePrefix + " " + year +
        Resources.FileNameExtension);
    }

    /// <summary>
    /// Adds the task and flushes it at once, so it is on disk before the caller goes on.
    /// </summary>
    static Task NewTask(TaskModel model, DateTime time, string text) {
      Task t = new Task();
      t.Time = time;
      t.Description = text;
      model.Add(t);
      t.Flush();
      return t;
    }

    // The descriptions of the model's tasks, sorted, with "+" after those done.
    static string Texts(TaskModel model) {
      List<string> texts = model.View(ViewMode.All).ConvertAll(t => t.Description + (t.Done ? "+" : ""));
      // Sorting makes the text independent of the model's order; an empty model gives an empty
      // string.
      texts.Sort();
      return string.Join(" ", texts);
    }

    // Waits up to 15 s for the model to show the texts.
    static string WaitFor(TaskModel model, string texts) {
      // Up to 150 rounds of 100 ms. The last texts are returned either way, so a failed
      // Assert.Equal shows what the model held.
      for(int i = 0; i < 150 && Texts(model) != texts; i++) {
        Thread.Sleep(100);
      }
      return Texts(model);
    }

    [Fact]
    public void TasksLiveInTheFileOfTheirYearWithADailyBackup() {
      string folder = Support.TempFolder();
      // Next year keeps the task ahead of now and its file apart from the current year's.
      int year = DateTime.Now.Year + 1;
      Task t = NewTask(Support.TrayModel(folder), new DateTime(year, 6, 1, 9, 0, 0), "moving");
      Assert.True(File.Exists(YearFile(folder, year)));
      // A new folder gets an empty backup folder dated today; a day later a start copies the files.
      string backup = Path.Combine(folder, Resources.BackupFolder);
      Assert.Empty(Directory.GetFiles(backup));
      // Backdating the backup folder by two days makes the next start see it as more than a day
      // old.
      Directory.SetLastWriteTime(backup, DateTime.Now.AddDays(-2));
      Assert.Equal("moving", Texts(Support.TrayModel(folder)));
      Assert.True(File.Exists(YearFile(backup, year)));

      // Moving the task into the following year writes it to that year's file. The fresh model
      // still finds it once, not in both files.
      t.Time = new DateTime(year + 1, 1, 2, 9, 0, 0);
      t.Flush();
      Assert.True(File.Exists(YearFile(folder, year + 1)));
      Task moved = Assert.Single(Support.TrayModel(folder).View(ViewMode.All));
      Assert.Equal(year + 1, moved.Time.Year);
    }

    [Fact]
    public void TasksOfAYearWithoutAFileMoveToANewFileOfTheirYear() {
      string folder = Support.TempFolder();
      int year = DateTime.Now.Year + 1;
      TaskModel model = Support.TrayModel(folder);
      // A year's file holding tasks of the next year, as an export into the folder writes it, read
      // with the timetables of their kinds.
      WeekTimeTask week = new WeekTimeTask();
      week.DueTimes[DayOfWeek.Monday].Add(new DateTime(year, 1, 4, 9, 0, 0));
      week.Time = new DateTime(year + 1, 1, 2, 9, 0, 0);
      week.Description = "week";
      MultiEventTask events = new MultiEventTask();
      events.DueTimes[new DateTime(year + 1, 2, 1, 9, 0, 0)] = "next";
      events.Time = new DateTime(year + 1, 1, 3, 9, 0, 0);
      events.Description = "events";
      model.Export(YearFile(folder, year), new Task[] { week, events });
      // Reopening reads both tasks and moves them into a file of their own year, with their
      // timetables unchanged.
      model = Support.TrayModel(folder);
      Assert.Equal("events week", Texts(model));
      Assert.True(File.Exists(YearFile(folder, year + 1)));
      Task read = model.View(ViewMode.All).Find(t => t is WeekTimeTask);
      Assert.Equal(week.DueTimes[DayOfWeek.Monday], ((WeekTimeTask)read).DueTimes[DayOfWeek.Monday]);
      read = model.View(ViewMode.All).Find(t => t is MultiEventTask);
      Assert.Equal(events.DueTimes, ((MultiEventTask)read).DueTimes);

      // Done on the last day of a year adds the next occurrence in a new file of the next year.
      DailyTask daily = new DailyTask();
      // Done on 31 December of year + 2 adds the next daily occurrence on 1 January of year + 3.
      // The flush therefore makes a file for that year, and the fresh model reads both the done
      // task and the new one.
      daily.Time = new DateTime(year + 2, 12, 31, 9, 0, 0);
      daily.Description = "daily";
      model.Add(daily);
      daily.Done = true;
      model.Flush();
      Assert.Equal("daily daily+ events week", Texts(Support.TrayModel(folder)));
    }

    [Fact]
    public void TaskAddedWithTheSameTimeAndTextTakesThePlaceOfTheFirst() {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      DateTime time = DateTime.Now.Date.AddDays(2).AddHours(9);
      NewTask(model, time, "twice");
      // Same time and text as the first task: the second replaces it, so the model holds just the
      // second, and Remove on it succeeds.
      Task second = NewTask(model, time, "twice");
      Assert.Same(second, Assert.Single(model.View(ViewMode.All)));
      Assert.True(second.Remove());
    }

    [Fact]
    public void TaskRemovedAfterItsFileWasFreedIsRemovedFromTheFile() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      Task t = NewTask(model, DateTime.Now.Date.AddDays(2).AddHours(9), "freed");
      ((TaskPool)model.Tasks).Free();
      // Remove still succeeds after Free, and the flush takes the task out of the file, so a fresh
      // model reads none.
      Assert.True(model.Remove(t));
      model.Flush();
      Assert.Equal("", Texts(Support.TrayModel(folder)));
    }

    [Fact]
    public void KeysAreNeverEqualToNullOrToAnotherType() {
      TaskKey key = new TaskKey();
      // Equals, == and != treat null as unequal on either side, and a clone compares equal.
      Assert.False(key.Equals(null));
      Assert.False(key.Equals("key"));
      Assert.False(key == null);
      Assert.True(null != key);
      Assert.True(key == key.Clone());
    }

    [Fact]
    public void ChangesOfAnotherModelAreMergedFromTheFile() {
      string folder = Support.TempFolder();
      DateTime day = DateTime.Now.Date.AddDays(2);
      TaskModel first = Support.TrayModel(folder);
      Task a = NewTask(first, day.AddHours(9), "a");
      Task b = NewTask(first, day.AddHours(10), "b");
      TaskModel second = Support.TrayModel(folder);
      Assert.Equal("a b", Texts(second));

      a.Done = true;
      b.Remove();
      NewTask(first, day.AddHours(11), "c");
      // Done, the removal and the new task reach the second model through the file, which takes a
      // while, hence the wait.
      Assert.Equal("a+ c", WaitFor(second, "a+ c"));
      second.View(ViewMode.All).Find(t => t.Description == "c").Remove();
      // A reload of the file before the flush keeps the removal to be saved.
      ((TaskPool)second.Tasks).Refresh();
      second.Flush();
      Assert.Equal("a+", WaitFor(first, "a+"));
      first.Dispose();
      second.Dispose();
    }

    [Fact]
    public void RemovedTaskShowsInTheDeletedViewAndItsLinkRestoresIt() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      Task t = NewTask(model, DateTime.Now.Date.AddDays(2).AddHours(9), "gone");
      t.Remove();
      t.Flush();
      // The removed, flushed task is gone from the All view.
      Assert.Equal("", Texts(model));
      TasksForm form = new TasksForm(model);
      // The form's Deleted item puts the removed task in its grid, and column 1 of its row
      // restores it.
      Support.Field<MenuItem>(form, "viewDeleted").PerformClick();
      TasksGrid grid = Support.Field<TasksGrid>(form, "grid");
      Assert.Equal("gone", Assert.Single(grid.VisibleTasks).Description);
      grid.ClickCell(1, 1);
      Assert.Equal("gone", Texts(model));
      TaskModel fresh = Support.TrayModel(folder);
      // The restore is saved: a fresh model shows the task and an empty Deleted view.
      Assert.Equal("gone", Texts(fresh));
      Assert.Empty(fresh.View(ViewMode.Deleted));
    }

    [Fact]
    public void FolderSetInTheOptionsIsKeptAndAMissingOneRefused() {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      string folder = Support.TempFolder();
      OptionsForm form = new OptionsForm(model);
      TextBox path = Support.Field<TextBox>(form, "path");
      path.Text = folder;
      // okClick applies the path to the model's pool and saves it to the personal settings that a
      // new TaskModel reads.
      Support.Call(form, "okClick", null, EventArgs.Empty);
      Assert.Equal(folder, ((TaskPool)model.Tasks).Path);
      Assert.Equal(folder, new TaskModel().Options.Path);

      // In tray mode the refusal goes to a balloon, and the folder stays.
      string missing = Path.Combine(folder, "missing");
      path.Text = missing;
      Support.Call(form, "applyClick", null, EventArgs.Empty);
      Assert.Equal(folder, path.Text);
      Assert.Equal(folder, new TaskModel().Options.Path);
      // Init cleared the dialog texts, so an empty string means no message box came up.
      Assert.Equal("", Support.DialogTexts);
      // Without a tray icon it comes up in a message box.
      form = new OptionsForm(new TaskModel(Path.Combine(folder, "f.jht")));
      Support.Field<TextBox>(form, "path").Text = missing;
      Support.Call(form, "applyClick", null, EventArgs.Empty);
      Assert.Contains(Resources.PathDoesNotExist.Replace("#path", missing), Support.DialogTexts);
      model.Dispose();
    }

    [Fact]
    public void PluginsRunOnceAndBrokenOnesAreReported() {
      string folder = Support.TempFolder();
      // A name of its own keys both the plug-in class and the AppDomain counter it raises, so runs
      // of other tests do not add to it.
      string name = "Plugin" + Guid.NewGuid().ToString("N");
      Directory.CreateDirectory(Path.Combine(folder, "Plugins"));
      CompilerParameters options = new CompilerParameters();
      options.OutputAssembly = Path.Combine(folder, "Plugins", name + ".dll");
      // The compiled Main adds one to the counter each time it runs.
      CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
        "public class " + name + " { public static void Main() { System.AppDomain d = " +
        "System.AppDomain.CurrentDomain; d.SetData(\"" + name + "\", (int)(d.GetData(\"" + name +
        "\") ?? 0) + 1); } }");
      Assert.Empty(compiled.Errors);
      TaskModel model = Support.TrayModel(folder);
      // Opening the model ran the plug-in once, and setting Options.Path to the same folder does
      // not run it again.
      Assert.Equal(1, AppDomain.CurrentDomain.GetData(name));
      model.Options.Path = folder;
      Assert.Equal(1, AppDomain.CurrentDomain.GetData(name));
      model.Dispose();

      string broken = Support.TempFolder();
      Directory.CreateDirectory(Path.Combine(broken, "Plugins"));
      // A text file with the .dll extension cannot load. Setting a file-mode model's path to its
      // folder reports LoadPluginsErr in a message box.
      File.WriteAllText(Path.Combine(broken, "Plugins", name + "x.dll"), "not an assembly");
      new TaskModel(Path.Combine(broken, "f.jht")).Options.Path = broken;
      Assert.Contains(Resources.LoadPluginsErr, Support.DialogTexts);
    }
  }
}
