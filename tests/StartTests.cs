/*
 * Tests of the program's start: the tray menu and its texts in either language, file mode on a
 * task file, and a file of another extension refused.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using AlmeDor.RegistrationTools;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  public class StartTests {
    /// <summary>
    /// MaxDays 61 keeps the trial open. The disposed tray model leaves a new temporary folder in
    /// the personal settings for the MainThread models to read.
    /// </summary>
    public StartTests() {
      Support.Init();
      Registration.MaxDays = 61;
      Support.TrayModel(Support.TempFolder()).Dispose();
    }

    static string[] MenuTexts(MainThread main) {
      // Reads the private menu field through reflection.
      ContextMenu menu = Support.Field<ContextMenu>(main, "menu");
      string[] texts = new string[menu.MenuItems.Count];
      for(int i = 0; i < texts.Length; i++) {
        texts[i] = menu.MenuItems[i].Text;
      }
      return texts;
    }

    [Fact]
    public void TrayStartBuildsTheMenuWithTasksOnlyInsideTheTrial() {
      MainThread main = new MainThread(new string[0]);
      // Without arguments the program starts in tray mode, not file mode.
      Assert.False(main.file);
      Assert.Equal(new[] { Resources.Tasks, Resources.Help, Resources.About, "-", Resources.Options,
        Resources.Quit }, MenuTexts(main));
      // The Tasks item is enabled only while the trial has days left.
      Assert.Equal(Registration.DaysLeft() > 0, Support.Field<MenuItem>(main, "tasksItem").Enabled);
      main.Dispose();
      // An expired trial disables the Tasks item.
      Registration.MaxDays = 0;
      main = new MainThread(new string[0]);
      Assert.False(Support.Field<MenuItem>(main, "tasksItem").Enabled);
      // Restored before Dispose so that later tests start inside the trial.
      Registration.MaxDays = 61;
      main.Dispose();
    }

    [Fact]
    public void FlagsPickTheLanguageOfTheMenu() {
      // The -d and -e flags change the thread's UI culture, so the finally block puts it back.
      CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
      try {
        MainThread main = new MainThread(new[] { "-d" });
        Assert.Equal("de-CH", Thread.CurrentThread.CurrentUICulture.Name);
        // Entry 5 is the Quit item in the menu order checked above.
        string german = MenuTexts(main)[5];
        main.Dispose();
        main = new MainThread(new[] { "-e" });
        Assert.Equal("Quit", MenuTexts(main)[5]);
        Assert.NotEqual("Quit", german);
        main.Dispose();
      }
      finally {
        Thread.CurrentThread.CurrentUICulture = culture;
      }
    }

    [Fact]
    public void FileStartOpensTheFileAndRefusesOtherExtensions() {
      string folder = Support.TempFolder();
      // The .jht file does not exist yet, and file mode still gives a valid model and opens the
      // tasks form.
      MainThread main = new MainThread(new[] { Path.Combine(folder, "tasks.jht") });
      Assert.True(main.file);
      Assert.True(Support.Field<TaskModel>(main, "model").valid);
      Assert.NotNull(Support.Field<TasksForm>(main, "taskForm"));
      main.Dispose();

      main = new MainThread(new[] { Path.Combine(folder, "tasks.txt") });
      Assert.False(Support.Field<TaskModel>(main, "model").valid);
      // The closer thread captured the error message, with #file replaced by the path.
      Assert.Contains(Resources.OpenFileError.Replace("#file", Path.Combine(folder, "tasks.txt")),
        Support.DialogTexts);
      main.Dispose();
      // With the options flag the program also ends after the message.
      MainThread.Main(new[] { "-o", Path.Combine(folder, "tasks.txt") });
    }
  }
}
