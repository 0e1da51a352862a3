/*
 * Shows the tasks of an ITaskList in a six-column SourceGrid2 grid: an edit link, a delete,
 * restore or import link, a done check box, the due time, the description with the notes as its
 * tool tip, and the user. Reset rebuilds every row from the list's View for the current view mode,
 * then hides recurring and private tasks according to the filter properties. Changing TaskList,
 * ViewMode, ShowRecurringTasks or ShowPrivateTasks calls Reset. Setting Model subscribes to its
 * TasksChanged event, so a change in the model also rebuilds the grid, switching to the UI thread
 * when needed. Each cell keeps its task and writes edits back to it, usually followed by Flush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.VisualModels;
using SourceGrid2.DataModels;
using SourceLibrary.ComponentModel.Converter;
using SourceLibrary.ComponentModel.Validator;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using SourceLibrary.Drawing;
using AutoSizeMode = SourceGrid2.AutoSizeMode;
using CheckBox = SourceGrid2.Cells.Real.CheckBox;
using ColumnHeader = SourceGrid2.Cells.Real.ColumnHeader;
using ContentAlignment = SourceLibrary.Drawing.ContentAlignment;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Row 0 is the header; grid row i + 1 shows visible[i].
    /// </summary>
    public class TasksGrid : Grid
    {
        /// <summary>
        /// Filter used by Reset: All keeps private tasks, subject to the visible-to-all rule;
        /// Private keeps only the current user's; None hides every private task.
        /// </summary>
        public enum PrivateTasksView
        {
            All,Private,None
        }
        private TaskModel model;
        private ITaskList list;
        /// <summary>
        /// Tasks in row order, replaced on every Reset.
        /// </summary>
        private List<Task> visible;
        /// <summary>
        /// Kept in a field so that the Model setter can remove this same delegate instance from the
        /// old model's event.
        /// </summary>
        private EventHandler TasksChangedHandler;
        private ViewMode viewMode;
        private PrivateTasksView showPrivateTasks;
        /// <summary>
        /// Builds the header row and the column layout: three fixed 20-pixel icon columns, a
        /// 120-pixel date column, a stretching description column and an 85-pixel user column. It
        /// also creates the date editor with a converter for DateFormatString.
        /// </summary>
        public TasksGrid()
        {
            TasksChangedHandler = new EventHandler(TasksChanged);
            this.visible = new List<Task>();
            this.viewMode = ViewMode.Current;
            this.ColumnsCount = 6;
            this.RowsCount = 1;
            this[0, 0] = new ColumnHeader("");
            ((ColumnHeader)this[0, 0]).EnableSort = false;
            this[0, 1] = new ColumnHeader(""); ((ColumnHeader)this[0, 1]).EnableSort = false;
            this[0, 2] = new ColumnHeader("");
            this[0, 3] = new ColumnHeader(Properties.Resources.TaskDate);
            this[0, 4] = new ColumnHeader(Properties.Resources.TaskDesc);
            this[0, 5] = new ColumnHeader(Properties.Resources.DoneBy2);
            this.Columns[0].AutoSizeMode = AutoSizeMode.MinimumSize;
            this.Columns[0].Width = 20;
            this.Columns[1].AutoSizeMode = AutoSizeMode.MinimumSize;
            this.Columns[1].Width = 20;
            this.Columns[2].AutoSizeMode = AutoSizeMode.MinimumSize;
            this.Columns[2].Width = 20;
            this.Columns[3].AutoSizeMode = AutoSizeMode.MinimumSize;
            this.Columns[3].Width = 120;
            this.Columns[4].AutoSizeMode = AutoSizeMode.EnableStretch;
            this.Columns[5].AutoSizeMode = AutoSizeMode.None;
            this.Columns[5].Width = 85;
            this.FixedRows = 1;
            // The edit and delete columns stay in place when the grid scrolls horizontally.
            this.FixedColumns = 2;
            this.AutoSize();
            this.AutoStretchColumnsToFitWidth = true;
            this.StretchColumnsToFitWidth();
            this.CustomSort = false;
            DateFormat = DateFormatString;
            // DateEditor is static, so each new grid replaces the editor that DueCell uses in
            // every grid.
            DateEditor = new EditorUITypeEditor(typeof(DateTime));
            string[] formats = { DateFormat };
            DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
            // Parses and formats due times with this single format only, allowing surrounding
            // white space.
            TypeConverter converter = new DateTimeTypeConverter(DateFormat, formats, styles);
            DateEditor.TypeConverter = converter;
        }

        public TasksGrid(TaskModel model)
            : this()
        {
            this.Model = model;
        }

        public ITaskList TaskList
        {
            get
            {
                return list;
            }
            set
            {
                // Assigning a list rebuilds all rows at once.
                list = value;
                Reset();
            }
        }

        public TaskModel Model
        {
            get
            {
                return model;
            }
            // Moves the TasksChanged subscription from the old model to the new one, then uses the
            // new model as the TaskList. Setting null unsubscribes and leaves only the header row.
            set
            {
                if (model != null)
                {
                    model.TasksChanged -= TasksChangedHandler;
                }
                model = value;
                if (model != null)
                {
                    model.TasksChanged += TasksChangedHandler;
                }
                TaskList = model;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            visible = null;
            // Setting Model to null removes this grid's handler from the model's TasksChanged
            // event.
            Model = null;
        }

        /// <summary>
        /// Fills grid row i + 1 with new cells for visible[i]. The import flag at this moment fixes
        /// the tool tips and click behaviour of the first three cells. RowsCount must already
        /// exceed i + 1.
        /// </summary>
        public void SetRow(int i)
        {
            Task task = visible[i];
            this[i + 1, 0] = new GlassCell(task, import);
            this[i + 1, 1] = new DeleteCell(task, viewMode, import);
            this[i + 1, 2] = new CheckCell(task, import);
            this[i + 1, 3] = new DueCell(task);
            this[i + 1, 4] = new DescriptionCell(task);
            this[i + 1, 5] = new UserCell(task);
            this.Rows[i + 1].AutoSizeMode = AutoSizeMode.EnableAutoSize;
        }

        public void Reset()
        {
            // Input is blocked while the rows are rebuilt, and enabled again at the end.
            this.Enabled = false;
            this.FixedRows = 1;
            this.FixedColumns = 2;
            this.AutoStretchColumnsToFitWidth = true;
            this.CustomSort = false;

            if (list != null)
            {
                // TaskList.View returns a new list for each known mode, so the removals below do
                // not change the task list itself.
                visible = list.View(viewMode);
                if (!showRecurringTasks)
                {
                    // The index steps back after each removal, so the task that slid into position
                    // i is checked as well.
                    for (int i = 0; i < visible.Count; i++)
                    {
                        if (visible[i] is RecurringTask)
                        {
                            visible.RemoveAt(i);
                            i--;
                        }
                    }
                }
                if (showPrivateTasks!=PrivateTasksView.All)
                {
                    for (int i = 0; i < visible.Count; i++)
                    {
                        if (visible[i].Private)
                        {
                            // In the Private view, a private task stays only if the current
                            // Windows user owns it; in the None view every private task goes. A
                            // private task of another user is removed in both views.
                            if (visible[i].User != Environment.UserName || showPrivateTasks == PrivateTasksView.None)
                            {
                                visible.RemoveAt(i);
                                i--;
                            }
                        }
                        
                    }
                }

                // This applies whatever the filter is: another user's private task that is not
                // VisibleToAll is always hidden, so even All shows only the user's own private
                // tasks and shared ones.
                for (int i = 0; i < visible.Count; i++)
                {
                    if (visible[i].Private && !visible[i].VisibleToAll && visible[i].User != Environment.UserName)
                    {
                        visible.RemoveAt(i);
                        i--;
                    }
                }

                // One header row plus one row per visible task.
                RowsCount = visible.Count + 1;
                for (int i = 0; i < visible.Count; i++)
                {
                    SetRow(i);
                }
                Rows.AutoSize(true);
            }
            else
            {
                RowsCount = 1;
            }
            this.Enabled = true;
        }

        /// <summary>
        /// Overload with the EventHandler signature, so that TasksChanged can pass Reset to Invoke.
        /// </summary>
        private void Reset(object sender, EventArgs e)
        {
            Reset();
        }


        /// <summary>
        /// Writes the grid as HTML to filename, and its images to an ImageFolder directory beside
        /// the file, which is created if it is missing. Any exception is caught, reported through
        /// model.Error with #files replaced by the file name, and returned as false.
        /// </summary>
        public bool SaveAsHTML(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    string path = Path.GetDirectoryName(filename);
                    path = Path.Combine(path, Properties.Resources.ImageFolder);
                    Directory.CreateDirectory(path);

                    HTMLExport exporter = new HTMLExport(
                        ExportHTMLMode.Default,
                        path,
                        Properties.Resources.ImageFolder,
                        fs);
                    this.ExportHTML(exporter);
                }
                return true;
            }
            catch
            {
                model.Error(Properties.Resources.HTMLExportError.Replace("#files", filename));
                return false;
            }
        }

        /// <summary>
        /// Exports to a new temporary path ending in .html and opens it with the shell's default
        /// program for that extension. Nothing is opened when the export fails.
        /// </summary>
        public bool OpenHTML()
        {
            string tempFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + ".html";
            bool success = this.SaveAsHTML(tempFileName);
            if (success)
            {
                Process.Start(tempFileName);
            }
            return success;
        }

        public ViewMode ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                // The grid is rebuilt only when the value actually changes.
                if (viewMode != value)
                {
                    viewMode = value;
                    Reset();
                }
            }
        }
        /// <summary>
        /// Recurring tasks are shown unless this is turned off.
        /// </summary>
        private bool showRecurringTasks = true;
        public bool ShowRecurringTasks
        {
            get
            {
                return showRecurringTasks;
            }
            set
            {
                if (showRecurringTasks != value)
                {
                    showRecurringTasks = value;
                    Reset();
                }
            }
        }

        /// <summary>
        /// Edit link showing the glass image. The import flag changes only its tool tip.
        /// </summary>
        private class GlassCell : Link
        {
            private Task task;
            public GlassCell(Task task, bool import) : base(null)
            {
                SourceGrid2.VisualModels.Common t = new SourceGrid2.VisualModels.Common();
                t.Image = Properties.Resources.glass;
                t.ImageAlignment = ContentAlignment.MiddleCenter;
                VisualModel = t;
                if (import)
                {
                    this.ToolTipText = Properties.Resources.EditAndImportToolTip;
                }
                else
                {
                    this.ToolTipText = Properties.Resources.EditToolTip;
                }
                this.task = task;
            }

            public override void OnClick(PositionEventArgs e)
            {
                base.OnClick(e);
                // The model is reached through the owning grid, so the cell must sit in a
                // TasksGrid. The form opens modeless.
                TaskForm f = new TaskForm(((TasksGrid)Grid).model, task);
                f.Show();
            }
        }

        /// <summary>
        /// Action link whose meaning is fixed when the row is built: in import mode it moves the
        /// task into the model, in the Deleted view it restores the task, and otherwise it deletes
        /// the task after confirmation.
        /// </summary>
        private class DeleteCell : Link
        {
            private Task task;
            private ViewMode mode;
            private bool import;
            public DeleteCell(Task task, ViewMode mode, bool import)
                : base(null)
            {
                this.mode = mode;
                this.import = import;
                SourceGrid2.VisualModels.Common t = new SourceGrid2.VisualModels.Common();
                if (mode == ViewMode.Deleted || import)
                {
                    t.Image = Properties.Resources.recycle;
                    if (import)
                    {
                        this.ToolTipText = Properties.Resources.ImportToolTip;
                    }
                    else
                    {
                        this.ToolTipText = Properties.Resources.RestoreToolTip;
                    }
                }
                else
                {
                    t.Image = Properties.Resources.delete;
                    this.ToolTipText = Properties.Resources.DeleteToolTip;
                }
                t.ImageAlignment = ContentAlignment.MiddleCenter;
                VisualModel = t;
                this.task = task;
            }
            public override void OnClick(PositionEventArgs e)
            {
                base.OnClick(e);
                TasksGrid g = (TasksGrid)this.Grid;
                // Read at click time. Shift with no other modifier key selects RemoveAll instead
                // of Remove in the delete branch.
                bool shift = Control.ModifierKeys == Keys.Shift;
                if (import)
                {
                    // Import takes the task out of its current list, adds it to the model,
                    // rebuilds this grid and then writes the model.
                    task.Remove();
                    g.model.Add(task);
                    g.Reset();
                    g.model.Flush();
                }
                else if (mode == ViewMode.Deleted)
                {
                    // No Reset happens here; the row changes only when the model raises
                    // TasksChanged.
                    task.Restore();
                    task.Flush();
                }
                else
                {
                    // The #task placeholder in the resource text is replaced by the task
                    // description.
                    string s = Properties.Resources.DeleteTaskText.Replace(
                        "#task", task.Description);
                    if (MessageBox.Show(g, s, Properties.Resources.DeleteTaskTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        if (!shift)
                        {
                            task.Remove();
                        }
                        else
                        {
                            task.RemoveAll();
                        }
                        task.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Done check box whose initial state is task.Done.
        /// </summary>
        private class CheckCell : CheckBox
        {
            private Task task;
            private bool import;
            public CheckCell(Task task, bool import)
                : base(task.Done)
            {
                this.import = import;
                this.ToolTipText = Properties.Resources.DoneToolTip;
                this.task = task;
            }
            public override void OnValueChanged(PositionEventArgs e)
            {
                base.OnValueChanged(e);
                if (task != null)
                {
                    // A plain click sets Done; with Shift alone it sets DoneLast instead.
                    bool done = (bool)this.Value;
                    if (Control.ModifierKeys != Keys.Shift)
                    {
                        task.Done = done;
                    }
                    else
                    {
                        task.DoneLast = done;
                    }
                    // In import mode the change is not flushed; only the grid is rebuilt.
                    // Otherwise the task is written.
                    if (import)
                    {
                        ((TasksGrid)Grid).Reset();
                    }
                    else
                    {
                        task.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Base of the text cells: it remembers the task and draws the text in task.Color. Every
        /// constructor calls Reset after the base constructor has run.
        /// </summary>
        private class ColoredCell : Cell
        {
            /// <summary>
            /// Public so that the subclasses can write edits back to the task.
            /// </summary>
            public Task task;
            private void Reset(Task task)
            {
                this.task = task;
                this.ForeColor = task.Color;
            }
            public ColoredCell(Task task)
            {
                Reset(task);
            }
            public ColoredCell(Task task, object value)
                : base(value)
            {
                Reset(task);
            }
            public ColoredCell(Task task, object value, Type type)
                : base(value, type)
            {
                Reset(task);
            }
            public ColoredCell(Task task, object value, IDataModel dataModel)
                : base(value, dataModel)
            {
                Reset(task);
            }
        }

        public static EditorUITypeEditor DateEditor;

        private string DateFormat;
        /// <summary>
        /// The ddd specifier gives the abbreviated weekday name of the current culture.
        /// </summary>
        private string DateFormatString = "ddd dd.MM.yy, HH:mm";
        private class DueCell : ColoredCell
        {
            public DueCell(Task task)
                : base(task, task.Time, DateEditor)
            {
            }

            /// <summary>
            /// The edited value is taken as the new due time and written, even when it has not
            /// changed. The cast relies on DateEditor producing a DateTime.
            /// </summary>
            public override void OnEditEnded(PositionCancelEventArgs e)
            {
                base.OnEditEnded(e);
                task.Time = (DateTime)base.Value;
                task.Flush();
            }
        }

        /// <summary>
        /// Shows the description as its text and the notes as a tool tip, with long note lines
        /// wrapped.
        /// </summary>
        private class DescriptionCell : ColoredCell
        {
            /// <summary>
            /// column in text on which to wrap lines
            /// </summary>
            const int WrapColumn = 120;

            public DescriptionCell(Task task)
                : base(task, task.Description, typeof(string))
            {
                if (!string.IsNullOrEmpty(task.Notes))
                {
                    // Splits the notes at '\n'; Split always returns at least one element, so the
                    // do-while below can read l[0]. A line longer than WrapColumn is broken at the
                    // last space at or before index 120. If there is none, it is broken at the
                    // first space after that index. If no space remains, the line is left whole.
                    // The space itself is dropped, and the rest is inserted as the next line and
                    // checked in turn. Example: a 200-character line with a space at index 100
                    // becomes 100 characters plus a 99-character line.
                    string n = task.Notes;
                    List<string> l = new List<string>(n.Split('\n'));
                    StringBuilder b = new StringBuilder();
                    int i = 0;
                    do
                    {
                        bool split = false;
                        while (l[i].Length > WrapColumn && !split)
                        {
                            split = false;
                            string s = l[i];
                            int j = WrapColumn;
                            // A space at index 0 counts as not found, and the forward search is
                            // used instead.
                            for (; (j > 0) && s[j] != ' '; j--) ;
                            if (j > 0)
                            {
                                l[i++] = s.Substring(0, j);
                                l.Insert(i, s.Substring(j + 1, s.Length - j - 1));
                            }
                            else
                            {
                                j = WrapColumn;
                                for (; (j < s.Length) && s[j] != ' '; j++) ;
                                if (j < s.Length)
                                {
                                    l[i++] = s.Substring(0, j);
                                    l.Insert(i, s.Substring(j + 1, s.Length - j - 1));
                                }
                                else
                                {
                                    split = true;
                                }
                            }
                        }

                        i++;
                    } while (i < l.Count);
                    // Joins the lines again with '\n', with no newline after the last one.
                    i = 0;
                    for (; i < l.Count - 1; i++)
                    {
                        b.Append(l[i] + "\n");
                    }
                    if (i < l.Count)
                    {
                        b.Append(l[i]);
                    }
                    this.ToolTipText = b.ToString();
                }
                // Lets a long description wrap inside its cell.
                this.WordWrap = true;
            }
            /// <summary>
            /// Writes back only when the text differs, so ending an edit without a change does not
            /// flush.
            /// </summary>
            public override void OnEditEnded(PositionCancelEventArgs e)
            {
                base.OnEditEnded(e);
                string desc = (string)Value;
                if (task.Description != desc)
                {
                    task.Description = desc;
                    task.Flush();
                }
            }
        }

        /// <summary>
        /// Shows the owner of the task in the task's colour; it has no edit handling.
        /// </summary>
        private class UserCell : ColoredCell
        {
            public UserCell(Task task)
                : base(task, task.User)
            {
            }
        }

        /// <summary>
        /// The model may call this from another thread. Invoke runs Reset on the UI thread and
        /// blocks the caller until the rebuild is done; its two null arguments fill the (sender, e)
        /// overload.
        /// </summary>
        private void TasksChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                if (!IsDisposed)
                {
                    Invoke(new EventHandler(Reset), new object[2]);
                }
            }
            else
            {
                if (!IsDisposed)
                {
                    Reset();
                }
            }
        }

        /// <summary>
        /// Returns the list the grid displays, not a copy. Reset replaces it with a new one.
        /// </summary>
        public List<Task> VisibleTasks
        {
            get
            {
                return visible;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The setter does not rebuild, so rows already built keep their old cells until the next
        /// Reset.
        /// </summary>
        private bool import;

        public bool Import
        {
            get
            {
                return import;
            }
            set
            {
                import = value;
            }
        }

        /// <summary>
        /// The default is All. A change rebuilds the grid.
        /// </summary>
        public PrivateTasksView ShowPrivateTasks
        {
            get
            {
                return showPrivateTasks;
            }
            set
            {
                if (showPrivateTasks != value)
                {
                    showPrivateTasks = value;
                    Reset();
                }
            }
        }
    }
}
