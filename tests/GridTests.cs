/*
 * Tests of the task grid on a tray model as the task window uses it: one row per visible task
 * under the recurring and private filters, a due time typed into its cell, the edit link's task form
 * changing the task's kind, the done check box, and the grid saved as HTML with its images.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  /// <summary>
  /// Every test builds its model through Support.TrayModel on a new temporary folder, so no test
  /// reads tasks that another one saved.
  /// </summary>
  public class GridTests {
    /// <summary>
    /// xUnit makes a new instance for each test, so Init runs before each one. It waits out file
    /// events queued by earlier tests and clears the dialog texts they left.
    /// </summary>
    public GridTests() { Support.Init(); }

    /// <summary>
    /// Sets the description and time before the task joins the model, then hands the task back so a
    /// caller can set more on it, as Private on the third task below.
    /// </summary>
    static Task Add(TaskModel model, Task task, string description, DateTime time) {
      task.Description = description;
      task.Time = time;
      model.Add(task);
      return task;
    }

    static string[] Descriptions(TasksGrid grid) {
      // Row 0 holds no task, so with three visible tasks the grid has four rows, and this reads
      // column 4 of rows 1 to 3.
      string[] texts = new string[grid.RowsCount - 1];
      for(int i = 0; i < texts.Length; i++) {
        texts[i] = grid[i + 1, 4].DisplayText;
      }
      return texts;
    }

    // The task of the same key that a fresh tray model reads from the folder.
    static Task Saved(string folder, Task task) {
      TaskModel model = Support.TrayModel(folder);
      // Find gives null when no task has the key, and the model is disposed before the caller uses
      // the task found.
      Task saved = model.View(ViewMode.All).Find(t => t.Key == task.Key);
      model.Dispose();
      return saved;
    }

    [Fact]
    public void GridShowsOneRowPerTaskAndFiltersRecurringAndPrivateTasks() {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      // An hour ahead and a minute apart, the three tasks have distinct future times in the order
      // the rows are expected.
      DateTime soon = DateTime.Now.AddHours(1);
      Add(model, new Task(), "plain", soon);
      Add(model, new DailyTask(), "daily", soon.AddMinutes(1));
      Add(model, new Task(), "mine", soon.AddMinutes(2)).Private = true;
      TasksGrid grid = new TasksGrid(model);
      // Reset fills the rows. The filter properties set below change the rows at once, since
      // Descriptions reads them with no further Reset.
      grid.Reset();
      Assert.Equal(new[] { "plain", "daily", "mine" }, Descriptions(grid));
      Assert.Equal("daily", grid.VisibleTasks[1].Description);

      grid.ShowRecurringTasks = false;
      Assert.Equal(new[] { "plain", "mine" }, Descriptions(grid));
      // With the Private view the plain task still shows beside the private one; only None drops
      // the private task.
      grid.ShowPrivateTasks = TasksGrid.PrivateTasksView.Private;
      Assert.Equal(new[] { "plain", "mine" }, Descriptions(grid));
      grid.ShowPrivateTasks = TasksGrid.PrivateTasksView.None;
      Assert.Equal(new[] { "plain" }, Descriptions(grid));
      // The two filters act apart: recurring tasks come back while private ones stay hidden.
      grid.ShowRecurringTasks = true;
      Assert.Equal(new[] { "plain", "daily" }, Descriptions(grid));
      grid.Dispose();
      model.Dispose();
    }

    [Fact]
    public void DueTimeTypedIntoItsCellIsSavedAndBadTextIsRefused() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      Task task = Add(model, new Task(), "move me", DateTime.Now.AddHours(1));
      task.Flush();
      TasksGrid grid = new TasksGrid(model);
      grid.ViewMode = ViewMode.All;
      // The cell text has no seconds, so a time with zero seconds is needed for the parsed time to
      // equal it; next year keeps it ahead of now.
      DateTime time = new DateTime(DateTime.Now.Year + 1, 3, 4, 10, 30, 0);
      string text = time.ToString("ddd dd.MM.yy, HH:mm", CultureInfo.CurrentCulture);
      Assert.True(grid.EditCell(1, 3, text));
      Assert.Equal(time, task.Time);
      // A fresh model on the folder reads the new time, so the edit is on disk too.
      Assert.Equal(time, Saved(folder, task).Time);

      grid.Reset();
      Assert.Equal(text, grid[1, 3].DisplayText);
      // Free text and an ISO-style date both make EditCell return false and leave the task's time
      // as it was.
      Assert.False(grid.EditCell(1, 3, "tomorrow"));
      Assert.False(grid.EditCell(1, 3, time.ToString("yyyy-MM-dd HH:mm")));
      Assert.Equal(time, task.Time);
      grid.Dispose();
      model.Dispose();
    }

    [Fact]
    public void EditLinkOpensTheTaskFormThatChangesTheTaskKindInPlace() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      Task task = Add(model, new DailyTask(), "daily to plain", DateTime.Now.AddHours(1));
      task.Flush();
      // Opened on the folder before the change, to show that the kind change reaches a model that
      // did not make it.
      TaskModel other = Support.TrayModel(folder);
      TasksGrid grid = new TasksGrid(model);
      grid.Reset();
      // Column 0 is the edit link. The TaskForm it opens is looked up among the open forms by the
      // task it holds, and the last match wins.
      grid.ClickCell(1, 0);
      TaskForm form = null;
      foreach(Form open in Application.OpenForms) {
        form = open is TaskForm && ((TaskForm)open).task == task ? (TaskForm)open : form;
      }
      // The periodicity combo lists Task.Types in order, so the index of the plain Task type
      // selects that kind.
      Support.Field<ComboBox>(form, "periodicity").SelectedIndex =
        Task.Types.FindIndex(t => t.GetType() == typeof(Task));
      Support.Call(form, "save_Click", null, EventArgs.Empty);
      form.Dispose();
      // Once, as a plain task and not deleted: after a reload of the saved file here and in another
      // model on the folder, and in a new one.
      ((TaskPool)model.Tasks).Refresh();
      ((TaskPool)other.Tasks).Refresh();
      foreach(TaskModel m in new[] { model, other, Support.TrayModel(folder) }) {
        Assert.Equal(typeof(Task), Assert.Single(m.View(ViewMode.All)).GetType());
        Assert.Empty(m.View(ViewMode.Deleted));
        m.Dispose();
      }
      grid.Dispose();
    }

    [Fact]
    public void ClickOnTheCheckBoxMarksTheTaskDoneAndSavesIt() {
      string folder = Support.TempFolder();
      TaskModel model = Support.TrayModel(folder);
      Task task = Add(model, new Task(), "tick me", DateTime.Now.AddHours(1));
      task.Flush();
      TasksGrid grid = new TasksGrid(model);
      grid.Reset();
      // Column 2 is the done check box. The click records the user name and saves the task, as the
      // fresh model's copy shows.
      grid.ClickCell(1, 2);
      Assert.True(task.Done);
      Assert.Equal(Environment.UserName, task.User);
      Assert.True(Saved(folder, task).Done);
      grid.Dispose();
      model.Dispose();
    }

    [Fact]
    public void SaveAsHtmlWritesTheTableAndItsImages() {
      TaskModel model = Support.TrayModel(Support.TempFolder());
      Add(model, new Task(), "first <task>", DateTime.Now.AddHours(1));
      Add(model, new Task(), "second task", DateTime.Now.AddHours(2));
      TasksGrid grid = new TasksGrid(model);
      grid.Reset();
      // A separate output folder, so the image folder holds only what this save wrote.
      string folder = Support.TempFolder();
      string file = Path.Combine(folder, "tasks.html");
      Assert.True(grid.SaveAsHTML(file));
      string html = File.ReadAllText(file);
      Assert.Contains("<table", html);
      Assert.Contains("first &lt;task&gt;", html);
      Assert.Contains("second task", html);
      string images = Path.Combine(folder, Resources.ImageFolder);
      // At least two images are written beside the page, and each must be referenced by a path
      // relative to the HTML file.
      string[] png = Directory.GetFiles(images, "*.png");
      Assert.True(png.Length >= 2);
      foreach(string p in png) {
        Assert.Contains("src=\"" + Resources.ImageFolder + "/" + Path.GetFileName(p) + "\"", html);
      }

      // A target in a folder that does not exist makes SaveAsHTML return false rather than throw.
      Assert.False(grid.SaveAsHTML(Path.Combine(folder, "missing", "tasks.html")));
      grid.Dispose();
      model.Dispose();
    }
  }
}
