/*
 * Tests of the task window and its exports: a new task from the menu saved in its year file, a new
 * task of another kind saved in file mode and not kept when cancelled, an exported task file
 * imported on another folder, an Excel export read back, a task ticked after an export, and the
 * view menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  public class TasksFormTests {
    /// <summary>
    /// xUnit builds a new instance for every test, so Support.Init runs before each test method.
    /// </summary>
    public TasksFormTests() { Support.Init(); }

    // A tray model on a new folder with the given tasks, written to the pool.
    static TaskModel ModelWith(params Task[] tasks) {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      foreach(Task t in tasks) {
        model.Add(t);
      }
      model.Flush();
      return model;
    }

    static Task NewTask(Task t, DateTime time, string text) {
      t.Time = time;
      t.Description = text;
      return t;
    }

    /// <summary>
    /// Midnight two days from today plus the given hours, so Soon(9) is 09:00 and Soon(15) is 15:00
    /// on the day after tomorrow.
    /// </summary>
    static DateTime Soon(int hours) { return DateTime.Now.Date.AddDays(2).AddHours(hours); }

    /// <summary>
    /// Each entry is the description and the round-trip ("o") time, e.g. "one " followed by the
    /// time of Soon(9). Sorting makes two models compare equal whatever order they enumerate their
    /// tasks in.
    /// </summary>
    static string Texts(IEnumerable<Task> tasks) {
      List<string> texts = new List<string>();
      foreach(Task t in tasks) {
        texts.Add(t.Description + " " + t.Time.ToString("o"));
      }
      texts.Sort();
      return string.Join(", ", texts);
    }

    [Fact]
    public void NewTaskFromTheMenuIsSavedInItsYearFile() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      // The open forms are noted before the click so the task window the menu opens can be found
      // as the only TaskForm not in this list; if none opens, f stays null.
      List<Form> before = new List<Form>();
      foreach(Form open in Application.OpenForms) {
        before.Add(open);
      }
      Support.Field<MenuItem>(new TasksForm(model), "newTask").PerformClick();
      TaskForm f = null;
      foreach(Form open in Application.OpenForms) {
        f = open is TaskForm && !before.Contains(open) ? (TaskForm)open : f;
      }
      // March 4 of next year, so the expected file name ends in next year's number, not this
      // year's.
      DateTime day = new DateTime(DateTime.Now.Year + 1, 3, 4);
      Support.Field<TextBox>(f, "text").Text = "new task";
      Support.Field<DateTimePicker>(f, "date").Value = day;
      // The handler is called directly with a null sender, as a click would.
      Support.Call(f, "save_Click", null, EventArgs.Empty);
      Assert.True(File.Exists(Path.Combine(folder,
        Resources.TaskFileNamePrefix + " " + day.Year + Resources.FileNameExtension)));
      // A fresh tray model on the same folder reads the tasks back from disk, so this checks what
      // was written and not the first model's memory.
      Task saved = Assert.Single(Support.TrayModel(folder).View(ViewMode.All));
      Assert.Equal("new task", saved.Description);
      Assert.Equal(day, saved.Time.Date);
      f.Dispose();
    }

    [Fact]
    public void NewTaskTakesTheChosenKindOnlyWhenSaved() {
      // Selecting this index picks the daily kind only while the combo box lists kinds in the
      // order of Task.Types.
      int daily = Task.Types.FindIndex(t => t is DailyTask);
      // In file mode it is saved in the file as a task of that kind.
      string file = Path.Combine(Support.TempFolder(), "tasks" + Resources.FileNameExtension);
      TaskForm saved = new TaskForm(new TaskModel(file), new Task());
      Support.Field<ComboBox>(saved, "periodicity").SelectedIndex = daily;
      Support.Call(saved, "save_Click", null, EventArgs.Empty);
      // A new model on the same file proves the saved task has the daily kind.
      Assert.IsType<DailyTask>(Assert.Single(new TaskModel(file).View(ViewMode.All)));
      saved.Dispose();
      // In tray mode a cancelled one is not kept.
      TaskModel model = Support.TrayModel(Support.TempFolder());
      TaskForm cancelled = new TaskForm(model, new Task());
      Support.Field<ComboBox>(cancelled, "periodicity").SelectedIndex = daily;
      Support.Call(cancelled, "cancel_Click", null, EventArgs.Empty);
      // After the cancel, the tray model still holds no task.
      Assert.Empty(model.View(ViewMode.All));
      cancelled.Dispose();
      model.Dispose();
    }

    [Fact]
    public void ExportedTaskFileImportsIntoAnotherFolder() {
      TaskModel model = ModelWith(NewTask(new Task(), Soon(9), "one"),
        NewTask(new Task(), Soon(15), "two"));
      string file = Path.Combine(Support.TempFolder(), "export" + Resources.FileNameExtension);
      // The export takes the tasks the grid of a new task window shows, here both tasks.
      model.Export(file, Support.Field<TasksGrid>(new TasksForm(model), "grid").VisibleTasks);
      TaskModel other = Support.TrayModel(Support.TempFolder());
      other.Import(file);
      // Both the text and time comparison and the count are checked, so a lost or doubled task
      // fails.
      Assert.Equal(Texts(model), Texts(other));
      Assert.Equal(2, other.Count);
    }

    [Fact]
    public void ExcelExportHoldsARowPerTaskAndReportsFailures() {
      Task done = NewTask(new Task(), Soon(9), "done");
      done.Done = true;
      done.Notes = "notes";
      TaskModel model = ModelWith(done, NewTask(new Task(), Soon(15), "open"));
      string file = Path.Combine(Support.TempFolder(), "export.xls");
      model.Export(file, model.View(ViewMode.Current));
      using(FileStream fs = File.OpenRead(file)) {
        ISheet sheet = new HSSFWorkbook(fs).GetSheetAt(0);
        // Row 0 is the header. Data rows follow in the order 09:00 then 15:00, with columns done,
        // time, description, notes and user name.
        Assert.Equal(Resources.TaskDesc, sheet.GetRow(0).GetCell(2).StringCellValue);
        IRow row = sheet.GetRow(1);
        Assert.True(row.GetCell(0).BooleanCellValue);
        Assert.Equal(Soon(9), row.GetCell(1).DateCellValue);
        Assert.Equal("done", row.GetCell(2).StringCellValue);
        Assert.Equal("notes", row.GetCell(3).StringCellValue);
        Assert.Equal(Environment.UserName, row.GetCell(4).StringCellValue);
        Assert.Equal("open", sheet.GetRow(2).GetCell(2).StringCellValue);
        Assert.False(sheet.GetRow(2).GetCell(0).BooleanCellValue);
        // No row 3 means the sheet holds exactly the two tasks.
        Assert.Null(sheet.GetRow(3));
      }

      // Without a tray icon the failure comes up in a message box.
      TaskModel fileModel = new TaskModel(Path.Combine(Support.TempFolder(), "f.jht"));
      // The target folder lies under the .xls file itself, so it cannot be created and the export
      // fails. With no tray icon, the error text is expected among Support.DialogTexts.
      fileModel.Export(Path.Combine(file, "missing", "export.xls"), model.View(ViewMode.All));
      Assert.Contains(Resources.TasksSaveFileErr, Support.DialogTexts);
    }

    [Fact]
    public void TaskTickedAfterAnExportIsSavedInThePool() {
      TaskModel model = ModelWith(NewTask(new Task(), Soon(9), "tick"));
      // The pool folder is kept so the ticked state can be reread from disk.
      string folder = ((TaskPool)model.Tasks).Path;
      TasksGrid grid = Support.Field<TasksGrid>(new TasksForm(model), "grid");
      string file = Path.Combine(Support.TempFolder(), "export" + Resources.FileNameExtension);
      model.Export(file, grid.VisibleTasks);
      // The click is made after the export, so the pool copy gets the tick while the exported file
      // keeps the task open, as the two checks show.
      grid.ClickCell(1, 2);
      Assert.True(Assert.Single(Support.TrayModel(folder).View(ViewMode.All)).Done);
      Assert.False(Assert.Single(new TaskModel(file).View(ViewMode.All)).Done);
    }

    [Fact]
    public void ViewMenuSwitchesTheGridAndChecksItsItems() {
      Task mine = NewTask(new Task(), Soon(11), "private");
      mine.Private = true;
      TasksForm form = new TasksForm(ModelWith(NewTask(new Task(), Soon(9), "plain"),
        NewTask(new DailyTask(), Soon(10), "daily"), mine));
      TasksGrid grid = Support.Field<TasksGrid>(form, "grid");
      // These helpers read a menu item by field name and list the grid's visible descriptions in
      // grid order.
      Func<string, MenuItem> item = name => Support.Field<MenuItem>(form, name);
      Func<string> shown = () => string.Join(" ", grid.VisibleTasks.ConvertAll(t => t.Description));
      // By default the current view, recurring tasks and all private tasks are shown, so all three
      // tasks appear.
      Assert.True(item("viewCurrent").Checked && item("recurring").Checked &&
        item("privateAll").Checked);
      Assert.Equal("plain daily private", shown());

      // Turning recurring off hides the daily task and unchecks its item.
      item("recurring").PerformClick();
      Assert.False(grid.ShowRecurringTasks || item("recurring").Checked);
      Assert.Equal("plain private", shown());
      // The private menu items act as a group: checking one unchecks the one that was checked
      // before.
      item("privateNone").PerformClick();
      Assert.Equal(TasksGrid.PrivateTasksView.None, grid.ShowPrivateTasks);
      Assert.True(item("privateNone").Checked && !item("privateAll").Checked);
      Assert.Equal("plain", shown());
      // The "own" setting brings back the private task created by this test.
      item("privateOwn").PerformClick();
      Assert.Equal("plain private", shown());
      Assert.True(item("privateOwn").Checked && !item("privateNone").Checked);

      // No task was deleted, so the deleted view is empty.
      item("viewDeleted").PerformClick();
      Assert.Equal(ViewMode.Deleted, grid.ViewMode);
      Assert.True(item("viewDeleted").Checked && !item("viewCurrent").Checked);
      Assert.Empty(grid.VisibleTasks);
      item("viewAll").PerformClick();
      Assert.Equal(ViewMode.All, grid.ViewMode);
      Assert.True(item("viewAll").Checked && !item("viewDeleted").Checked);
      // Recurring is still off and "own" is still chosen, so the all view shows the plain and
      // private tasks.
      Assert.Equal(2, grid.VisibleTasks.Count);
    }
  }
}
