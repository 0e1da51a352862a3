/*
 * Starts the tray program: Main handles a relaunch flag, fixes the trial length and builds a
 * MainThread. Its constructor reads the command line, builds the tray menu and a TaskModel, and
 * only when the model is valid creates the options and task list forms. In tray mode a message
 * loop without a main form runs until Quit calls Application.Exit; given a file, the task list
 * form is the main form and closing it ends the run. Either way the component and its model are
 * disposed after the loop.
 */
using System;

using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Globalization;

using AlmeDor.GroupTasks.Properties;
using AlmeDor.RegistrationTools;

namespace AlmeDor.GroupTasks {
  public class MainThread: Component {
    public bool timeover;
    private ContextMenu menu;
    private MenuItem tasksItem;
    private MenuItem help;
    private MenuItem separator;
    private MenuItem options;
    private MenuItem quit;
    private MenuItem about;
    private Container components = null;
    private OptionsForm optForm;
    private TasksForm taskForm;
    private TaskModel model;
    public bool file;
    public bool showTrayIcon;
    public bool showOptions;
    public bool hasArgs;

    public MainThread(string[] args) {
      InitializeComponent();
      // Flags come only from a first argument that starts with a dash, as single letters found
      // anywhere in it: e and d pick the UI culture, c shows a registration code, and o opens the
      // options. With both e and d, de-CH wins because it is set last.
      hasArgs = args.Length > 0 && args[0].StartsWith("-");
      if(hasArgs && args[0].Contains("e")) {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
      }
      if(hasArgs && args[0].Contains("d")) {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-CH");
      }
      if(hasArgs && args[0].Contains("c")) {
        MessageBox.Show(Resources.RegCode + " " +
          Registration.Generate());
      }
      showOptions = hasArgs && args[0].Contains("o");
      // A file is given either as a lone non-flag argument or after the flag argument, and the
      // path is always taken from the last argument, so "-o tasks.dat" means file mode with the
      // options shown.
      file = (args.Length > 0 && !hasArgs) || (args.Length > 1 && hasArgs);
      // Is the program running in a registered state or still in the valid trial period?
      timeover = !Registration.IsRegistered() && Registration.DaysLeft() <= 0;
      // define the menu for the tray icon
      menu = new ContextMenu();
      tasksItem = new MenuItem();
      help = new MenuItem();
      about = new MenuItem();
      separator = new MenuItem();
      options = new MenuItem();
      quit = new MenuItem();
      tasksItem.Index = 2;
      tasksItem.Text = Resources.Tasks;
      tasksItem.DefaultItem = true;
      tasksItem.Click += new EventHandler(tasksClick);
      help.Index = 3;
      help.Text = Resources.Help;
      help.Click += new EventHandler(helpClick);
      about.Index = 4;
      about.Text = Resources.About;
      about.Click += new EventHandler(aboutClick);
      separator.Index = 5;
      separator.Text = "-";
      options.Index = 6;
      options.Text = Resources.Options;
      options.Click += new EventHandler(optionsClick);
      quit.Index = 7;
      quit.Text = Resources.Quit;
      quit.Click += new EventHandler(quitClick);
      menu.MenuItems.AddRange(new MenuItem[] { tasksItem, help, about, separator, options, quit });
      // An expired trial only disables the Tasks item; help, about, options and quit stay usable.
      tasksItem.Enabled = !timeover;
      TaskModel.NotifyIcon icon = new TaskModel.NotifyIcon();
      icon.Icon.ContextMenu = menu;
      icon.Icon.MouseDoubleClick += new MouseEventHandler(tasksDoubleClick);
      // create the model
      if(file) {
        // In file mode the model is built from the path, and the tray icon is not passed to it.
        model = new TaskModel(args[args.Length - 1]);
      } else {
        model = new TaskModel(icon);
      }
      if(model.valid) {
        // create the viewing forms
        optForm = new OptionsForm(model);
        // only set values from model; need controls to exist to set values in controls
        optForm.Reset();
        taskForm = new TasksForm(model);
        if(file) {
          taskForm.SetView(ViewMode.All, true, TasksGrid.PrivateTasksView.All);
        }
      }
    }

    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
      model.Dispose();
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
    }
    #endregion

    private void tasksClick(object sender, EventArgs e) {
      // Closing a form disposes it, so a fresh one is made here; Reset reloads it from the model
      // each time it is opened.
      if(taskForm.IsDisposed) {
        taskForm = new TasksForm(model);
      }
      taskForm.Reset();
      taskForm.Show();
      if(taskForm.WindowState == FormWindowState.Minimized) {
        taskForm.WindowState = FormWindowState.Normal;
      }
      taskForm.BringToFront();
    }

    private void tasksDoubleClick(object sender, MouseEventArgs e) {
      tasksClick(sender, null);
    }

    private void helpClick(object sender, EventArgs e) {
      // The help window is shown with the options form as its parent while that is open; the file
      // lies beside the program.
      Help.ShowHelp(optForm.IsDisposed ? null : optForm, System.IO.Path.Combine(Application.StartupPath, Resources.HelpFile));
    }

    private void optionsClick(object sender, EventArgs e) {
      if(optForm.IsDisposed) {
        optForm = new OptionsForm(model);
      }
      optForm.Reset();
      optForm.Show();
      if(optForm.WindowState == FormWindowState.Minimized) {
        optForm.WindowState = FormWindowState.Normal;
      }
      optForm.BringToFront();
    }

    private void aboutClick(object sender, EventArgs e) {
      AboutForm frm = new AboutForm();
      frm.Show();
      if(frm.WindowState == FormWindowState.Minimized) {
        frm.WindowState = FormWindowState.Normal;
      }
      frm.BringToFront();
    }

    private void quitClick(object sender, EventArgs e) {
      if(MessageBox.Show(Resources.QuitText, Resources.QuitCaption,
        MessageBoxButtons.YesNo) == DialogResult.Yes) {
        Application.Exit();
      }
    }

    [STAThread]
    public static void Main(string[] args) {
      // The s flag starts a second copy with -o and ends this one before anything else is built;
      // any other arguments are dropped.
      if(args.Length > 0 && args[0].StartsWith("-") && args[0].Contains("s")) {
        System.Diagnostics.Process.Start(
          Application.ExecutablePath, "-o");
        Application.Exit();
        return;
      }
      // This must be set before the MainThread constructor runs, because that constructor computes
      // timeover from DaysLeft.
      Registration.MaxDays = 61;
      MainThread process = new MainThread(args);
      // Show the "about" form as a reminder when the trial period is nearly over.
      if(!Registration.IsRegistered() && Registration.DaysLeft() < 7) {
        AboutForm frm = new AboutForm();
        frm.Show();
      }
      if(process.showOptions && process.model.valid) {
        process.optForm.Show();
      }
      // With an invalid model no message loop runs, and the program goes straight to disposal.
      if(process.model.valid) {
        if(process.file) {
          Application.Run(process.taskForm);
        } else {
          Application.Run();
        }
      }
      process.Dispose();
    }
  }
}
