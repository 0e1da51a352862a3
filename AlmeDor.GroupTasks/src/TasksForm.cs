/*
 * The task list window: a TasksGrid on the model fills it, and its menu opens a new task, imports
 * and exports task files, saves or shows the grid as HTML, and picks the grid's view, recurring
 * and private task filters. Reset rebuilds the grid from the model; SetView sets the three
 * filters and checks the matching menu items.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlmeDor.GroupTasks {
  public class TasksForm: Form {
    private IContainer components = null;
    /// <summary>
    /// Shared with the grid and with every TaskForm opened through New task.
    /// </summary>
    private TaskModel model;
    private TasksGrid grid;
    private MainMenu mainMenu;
    private MenuItem fileMenu;
    private MenuItem newTask;
    private MenuItem import;
    private MenuItem export;
    private MenuItem separator1;
    private MenuItem saveAsHTML;
    private MenuItem showHTML;
    private MenuItem viewMenu;
    private MenuItem viewCurrent;
    private MenuItem viewRecent;
    private MenuItem viewAll;
    private MenuItem viewDeleted;
    private MenuItem separator2;
    private MenuItem recurring;
    private MenuItem privateMenu;
    private MenuItem privateAll;
    private MenuItem privateOwn;
    private MenuItem privateNone;
    private OpenFileDialog importDialog;
    private SaveFileDialog exportDialog;
    private SaveFileDialog htmlDialog;

    /// <summary>
    /// The grid exists only after InitializeComponent, so it gets the model afterwards.
    /// </summary>
    public TasksForm(TaskModel model) {
      InitializeComponent();
      this.model = model;
      grid.Model = model;
      // Checks the menu items for the grid's initial filters.
      SetView(grid.ViewMode, grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    /// <summary>
    /// Disposing components also disposes the main menu, which was created in that container.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Menu and dialog texts come from the form's resources through ApplyResources, and the grid
    /// fills the client area.
    /// </summary>
    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(TasksForm));
      this.components = new Container();
      this.grid = new TasksGrid();
      this.mainMenu = new MainMenu(this.components);
      this.fileMenu = new MenuItem();
      this.newTask = new MenuItem();
      this.import = new MenuItem();
      this.export = new MenuItem();
      this.separator1 = new MenuItem();
      this.saveAsHTML = new MenuItem();
      this.showHTML = new MenuItem();
      this.viewMenu = new MenuItem();
      this.viewCurrent = new MenuItem();
      this.viewRecent = new MenuItem();
      this.viewAll = new MenuItem();
      this.viewDeleted = new MenuItem();
      this.separator2 = new MenuItem();
      this.recurring = new MenuItem();
      this.privateMenu = new MenuItem();
      this.privateAll = new MenuItem();
      this.privateOwn = new MenuItem();
      this.privateNone = new MenuItem();
      this.importDialog = new OpenFileDialog();
      this.exportDialog = new SaveFileDialog();
      this.htmlDialog = new SaveFileDialog();
      this.SuspendLayout();
      // 
      // grid
      // 
      this.grid.Dock = DockStyle.Fill;
      this.grid.Name = "grid";
      // 
      // mainMenu
      // 
      this.mainMenu.MenuItems.AddRange(new MenuItem[] { this.fileMenu, this.viewMenu });
      // 
      // fileMenu
      // 
      resources.ApplyResources(this.fileMenu, "fileMenu");
      this.fileMenu.MenuItems.AddRange(new MenuItem[] {
        this.newTask, this.import, this.export, this.separator1, this.saveAsHTML, this.showHTML });
      resources.ApplyResources(this.newTask, "newTask");
      this.newTask.Click += new EventHandler(this.newTask_Click);
      resources.ApplyResources(this.import, "import");
      this.import.Click += new EventHandler(this.import_Click);
      resources.ApplyResources(this.export, "export");
      this.export.Click += new EventHandler(this.export_Click);
      resources.ApplyResources(this.separator1, "separator1");
      resources.ApplyResources(this.saveAsHTML, "saveAsHTML");
      this.saveAsHTML.Click += new EventHandler(this.saveAsHTML_Click);
      resources.ApplyResources(this.showHTML, "showHTML");
      this.showHTML.Click += new EventHandler(this.showHTML_Click);
      // 
      // viewMenu
      // 
      resources.ApplyResources(this.viewMenu, "viewMenu");
      this.viewMenu.MenuItems.AddRange(new MenuItem[] {
        this.viewCurrent, this.viewRecent, this.viewAll, this.viewDeleted, this.separator2,
        this.recurring, this.privateMenu });
      resources.ApplyResources(this.viewCurrent, "viewCurrent");
      this.viewCurrent.Click += new EventHandler(this.viewCurrent_Click);
      resources.ApplyResources(this.viewRecent, "viewRecent");
      this.viewRecent.Click += new EventHandler(this.viewRecent_Click);
      resources.ApplyResources(this.viewAll, "viewAll");
      this.viewAll.Click += new EventHandler(this.viewAll_Click);
      resources.ApplyResources(this.viewDeleted, "viewDeleted");
      this.viewDeleted.Click += new EventHandler(this.viewDeleted_Click);
      resources.ApplyResources(this.separator2, "separator2");
      resources.ApplyResources(this.recurring, "recurring");
      this.recurring.Click += new EventHandler(this.recurring_Click);
      // 
      // privateMenu
      // 
      resources.ApplyResources(this.privateMenu, "privateMenu");
      this.privateMenu.MenuItems.AddRange(new MenuItem[] {
        this.privateAll, this.privateOwn, this.privateNone });
      resources.ApplyResources(this.privateAll, "privateAll");
      this.privateAll.Click += new EventHandler(this.privateAll_Click);
      resources.ApplyResources(this.privateOwn, "privateOwn");
      this.privateOwn.Click += new EventHandler(this.privateOwn_Click);
      resources.ApplyResources(this.privateNone, "privateNone");
      this.privateNone.Click += new EventHandler(this.privateNone_Click);
      // 
      // dialogs
      // 
      resources.ApplyResources(this.importDialog, "importDialog");
      resources.ApplyResources(this.exportDialog, "exportDialog");
      resources.ApplyResources(this.htmlDialog, "htmlDialog");
      // 
      // TasksForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.grid);
      this.Menu = this.mainMenu;
      this.Name = "TasksForm";
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Rebuilds only the grid; the filters, and so the menu checks, stay as they are.
    /// </summary>
    public void Reset() {
      grid.Reset();
    }

    /// <summary>
    /// The grid's filters are set before the menu items are checked, and each item is checked
    /// exactly when it matches its argument; for example SetView(ViewMode.Recent, false,
    /// PrivateTasksView.None) checks View recent and private none and unchecks recurring.
    /// </summary>
    public void SetView(ViewMode mode, bool showRecurring, TasksGrid.PrivateTasksView showPrivate) {
      grid.ViewMode = mode;
      grid.ShowRecurringTasks = showRecurring;
      grid.ShowPrivateTasks = showPrivate;
      viewCurrent.Checked = mode == ViewMode.Current;
      viewRecent.Checked = mode == ViewMode.Recent;
      viewAll.Checked = mode == ViewMode.All;
      viewDeleted.Checked = mode == ViewMode.Deleted;
      recurring.Checked = showRecurring;
      privateAll.Checked = showPrivate == TasksGrid.PrivateTasksView.All;
      privateOwn.Checked = showPrivate == TasksGrid.PrivateTasksView.Private;
      privateNone.Checked = showPrivate == TasksGrid.PrivateTasksView.None;
    }

    /// <summary>
    /// The window is shown modeless, so the task list stays usable and several new tasks can be
    /// open at once.
    /// </summary>
    private void newTask_Click(object sender, EventArgs e) {
      // TaskForm adds the new task to the model when it is saved.
      TaskForm f = new TaskForm(model, new Task());
      f.Show();
    }

    /// <summary>
    /// A cancelled dialog changes nothing; after an import the grid is rebuilt so the imported
    /// tasks show.
    /// </summary>
    private void import_Click(object sender, EventArgs e) {
      if(importDialog.ShowDialog(this) == DialogResult.OK) {
        model.Import(importDialog.FileName);
        grid.Reset();
      }
    }

    /// <summary>
    /// Only the tasks that grid.VisibleTasks gives are exported, not the model's own list.
    /// </summary>
    private void export_Click(object sender, EventArgs e) {
      // The file name's extension picks a task file or an Excel workbook.
      if(exportDialog.ShowDialog(this) == DialogResult.OK) {
        model.Export(exportDialog.FileName, grid.VisibleTasks);
      }
    }

    /// <summary>
    /// The grid writes the HTML file itself; a cancelled dialog writes nothing.
    /// </summary>
    private void saveAsHTML_Click(object sender, EventArgs e) {
      if(htmlDialog.ShowDialog(this) == DialogResult.OK) {
        grid.SaveAsHTML(htmlDialog.FileName);
      }
    }

    private void showHTML_Click(object sender, EventArgs e) {
      grid.OpenHTML();
    }

    /// <summary>
    /// Each view handler reads the other filters back from the grid, so a click changes only the
    /// view mode.
    /// </summary>
    private void viewCurrent_Click(object sender, EventArgs e) {
      SetView(ViewMode.Current, grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    private void viewRecent_Click(object sender, EventArgs e) {
      SetView(ViewMode.Recent, grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    private void viewAll_Click(object sender, EventArgs e) {
      SetView(ViewMode.All, grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    private void viewDeleted_Click(object sender, EventArgs e) {
      SetView(ViewMode.Deleted, grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    /// <summary>
    /// Flips the recurring filter: when recurring tasks are shown, a click hides them and SetView
    /// unchecks the item.
    /// </summary>
    private void recurring_Click(object sender, EventArgs e) {
      SetView(grid.ViewMode, !grid.ShowRecurringTasks, grid.ShowPrivateTasks);
    }

    /// <summary>
    /// The three private choices set only that filter, so exactly one of their items ends up
    /// checked.
    /// </summary>
    private void privateAll_Click(object sender, EventArgs e) {
      SetView(grid.ViewMode, grid.ShowRecurringTasks, TasksGrid.PrivateTasksView.All);
    }

    private void privateOwn_Click(object sender, EventArgs e) {
      SetView(grid.ViewMode, grid.ShowRecurringTasks, TasksGrid.PrivateTasksView.Private);
    }

    private void privateNone_Click(object sender, EventArgs e) {
      SetView(grid.ViewMode, grid.ShowRecurringTasks, TasksGrid.PrivateTasksView.None);
    }
  }
}
