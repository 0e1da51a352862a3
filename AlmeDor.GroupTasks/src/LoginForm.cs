/*
 * Asks for the group password in a modal dialog and records success in a process-wide static flag.
 * The constructor itself shows the dialog, so creating a LoginForm blocks until the user answers,
 * and once loggedIn is true every later LoginForm skips the dialog.
 */
using System;

using System.Windows.Forms;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {

  public class LoginForm: Form {
    public static bool loggedIn = false;
    private System.ComponentModel.IContainer components;
    private TextBox pwd;
    private Label label1;
    private Label label2;
    private Button ok;
    private Button cancel;
    private TaskModel model;

    public LoginForm(TaskModel model) {
      InitializeComponent();
      this.model = model;
      if(!loggedIn) {
        ShowDialog();
      }
    }

    private void ok_Click(object sender, EventArgs e) {
      // The OR-assignment means a success is never undone by a later wrong entry.
      loggedIn |= pwd.Text == model.Options.Password;
      if(!loggedIn) {
        MessageBox.Show(Resources.WrongPassword);
      } else {
        Hide();
      }
    }

    private void cancel_Click(object sender, EventArgs e) {
      this.Hide();
    }

    protected override void Dispose( bool disposing ) {
      if(disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
      this.pwd = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.ok = new System.Windows.Forms.Button();
      this.cancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // pwd
      // 
      this.pwd.AccessibleDescription = null;
      this.pwd.AccessibleName = null;
      this.pwd.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
      resources.ApplyResources(this.pwd, "pwd");
      this.pwd.BackgroundImage = null;
      this.pwd.Font = null;
      this.pwd.Name = "pwd";
      // 
      // label1
      // 
      this.label1.AccessibleDescription = null;
      this.label1.AccessibleName = null;
      resources.ApplyResources(this.label1, "label1");
      this.label1.Font = null;
      this.label1.Name = "label1";
      // 
      // label2
      // 
      this.label2.AccessibleDescription = null;
      this.label2.AccessibleName = null;
      resources.ApplyResources(this.label2, "label2");
      this.label2.Font = null;
      this.label2.Name = "label2";
      // 
      // ok
      // 
      this.ok.AccessibleDescription = null;
      this.ok.AccessibleName = null;
      resources.ApplyResources(this.ok, "ok");
      this.ok.BackgroundImage = null;
      this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.ok.Font = null;
      this.ok.Name = "ok";
      this.ok.UseVisualStyleBackColor = true;
      this.ok.Click += new System.EventHandler(this.ok_Click);
      // 
      // cancel
      // 
      this.cancel.AccessibleDescription = null;
      this.cancel.AccessibleName = null;
      resources.ApplyResources(this.cancel, "cancel");
      this.cancel.BackgroundImage = null;
      this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancel.Font = null;
      this.cancel.Name = "cancel";
      this.cancel.UseVisualStyleBackColor = true;
      this.cancel.Click += new System.EventHandler(this.cancel_Click);
      // 
      // LoginForm
      // 
      this.AcceptButton = this.ok;
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.CancelButton = this.cancel;
      this.Controls.Add(this.cancel);
      this.Controls.Add(this.ok);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.pwd);
      this.Font = null;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "LoginForm";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
