/*
 * Edits one task in a dialog: Reset copies the task into the controls, and Apply writes them back,
 * adds the task to the model if it was new and flushes it. Choosing another entry in the
 * periodicity list swaps the task for a new instance of that type with the fields copied over, and
 * keeps the model, if it holds the task, pointing at the replacement.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {
  public partial class TaskForm: Form {
    TaskModel model;
    public Task task;
    Task.EditForm optionsForm;
    bool newTask;

    public TaskForm(TaskModel model, Task task) {
      InitializeComponent();
      this.model = model;
      // A task the model does not hold yet gets a fresh key here and is only added to the model on
      // save.
      newTask = !model.Contains(task);
      if(newTask) {
        task.Key = new TaskKey();
      }
      this.task = task;
      periodicity.SelectedIndexChanged += new EventHandler(ApplyType);
      Reset();
    }

    public void Reset() {
      date.Value = task.Time.Date;
      // Only the time of day is taken from the task; the date part is today's and is dropped again
      // by Apply.
      time.Value = DateTime.Now.Date.Add(task.Time.TimeOfDay);
      text.Text = task.Description;
      mark.Checked = task.ShowDue;
      checker.Checked = task.ShowAllDone;
      sound.Checked = task.PlaySound;
      notes.Text = task.Notes;
      privateTask.Checked = task.Private;
      visible.Checked = task.VisibleToAll;
      visible.Enabled = task.Private;
      periodicity.Items.Clear();
      int i = 0;
      foreach(Task template in Task.Types) {
        periodicity.Items.Add(template.TypeName);
        if(template.TypeName == task.TypeName) {
          periodicity.SelectedIndex = i;
        }
        i++;
      }
      optionsForm = task.GetEditForm();
      ApplyType(null, null);
    }

    public void Apply() {
      // The date comes from one picker and the time of day from the other, so day D with 14:30
      // gives D at 14:30.
      task.Time = date.Value.Date.Add(time.Value.TimeOfDay);
      task.Description = text.Text;
      task.ShowDue = mark.Checked;
      task.ShowAllDone = checker.Checked;
      task.PlaySound = sound.Checked;
      task.Notes = notes.Text;
      task.Private = privateTask.Checked;
      task.VisibleToAll = visible.Checked;
      if(newTask) {
        model.Add(task);
      }
      task.Flush();
    }

    public void ApplyType(object sender, EventArgs e) {
      Task newTask = Task.Types[periodicity.SelectedIndex].New();
      newTask.CopyFrom(task);
      // When the same type is chosen again, the new instance is discarded and both the task and
      // its options form are kept.
      if(newTask.GetType() != task.GetType()) {
        // A new task is not in the model yet, so only the form takes the replacement.
        if(!this.newTask) {
          model.Replace(task, newTask);
        }
        task = newTask;
        optionsForm = task.GetEditForm();
      }
      options.Enabled = optionsForm != null;
    }

    private void save_Click(object sender, EventArgs e) {
      Apply();
      Hide();
    }

    private void cancel_Click(object sender, EventArgs e) {
      this.Hide();
    }

    private void options_Click(object sender, EventArgs e) {
      if(optionsForm.IsDisposed) {
        optionsForm = task.GetEditForm();
      }
      optionsForm.Show();
      if(optionsForm.WindowState == FormWindowState.Minimized) {
        optionsForm.WindowState = FormWindowState.Normal;
      }
      optionsForm.BringToFront();
    }

    private void PrivateCheckedChanged(object sender, EventArgs e) {
      visible.Enabled = privateTask.Checked;
    }
  }
}
