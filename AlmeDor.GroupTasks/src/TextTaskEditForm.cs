/*
 * Dialog showing a text task's schedule text: OK writes it back through Text, which parses it, and
 * then hides; Cancel just hides.
 */
using System;
using System.Windows.Forms;

namespace AlmeDor.GroupTasks {

using Properties;

public partial 
class TextTaskEditForm: Task.EditForm {
  public TextTaskEditForm(string title, Task task) {
    InitializeComponent();

    Text = title;
    // Any task that is not a TextTask makes this cast throw.
    this.task = (TextTask)task;
    Reset();
  }

  TextTask task;


  public void Reset() {
    text.Text = task.Text;
  }

  public void Apply() {
    task.Text = text.Text;
  }

  void ok_Click(object sender, EventArgs e) {
    Apply();
    Hide();
  }

  void cancel_Click(object sender, EventArgs e) {
    Hide();
  }
  
}

}
