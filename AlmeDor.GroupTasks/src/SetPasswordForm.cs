/*
 * Sets the group password: the new password is typed twice into boxes that hide and lower it, as
 * LoginForm's box does. OK stores it in the options when both entries match and closes; otherwise
 * it says so and changes nothing. Cancel closes.
 */
using System;

using System.Windows.Forms;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {

  public class SetPasswordForm: Form {
    private System.ComponentModel.IContainer components;
    private Label label1;
    private Label label2;
    private TextBox pwd1;
    private TextBox pwd2;
    private Button ok;
    private Button cancel;
    private Options options;

    public SetPasswordForm(Options options) {
      InitializeComponent();
      this.options = options;
    }

    /// <summary>
    /// The boxes lower typed letters, so entries that differ only in case match; two empty boxes
    /// match as well and store an empty password.
    /// </summary>
    private void ok_Click(object sender, EventArgs e) {
      if(pwd1.Text == pwd2.Text) {
        options.Password = pwd1.Text;
        Close();
      } else {
        // The message is modal and the form stays open with both entries, so the user can correct
        // them.
        MessageBox.Show(Resources.PasswordsDontMatch);
      }
    }

    private void cancel_Click(object sender, EventArgs e) {
      Close();
    }

    protected override void Dispose(bool disposing) {
      if(disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Enter presses OK and Escape presses Cancel, through AcceptButton and CancelButton.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetPasswordForm));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.pwd1 = new System.Windows.Forms.TextBox();
      this.pwd2 = new System.Windows.Forms.TextBox();
      this.ok = new System.Windows.Forms.Button();
      this.cancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // pwd1
      // 
      this.pwd1.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
      resources.ApplyResources(this.pwd1, "pwd1");
      this.pwd1.Name = "pwd1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // pwd2
      // 
      this.pwd2.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
      resources.ApplyResources(this.pwd2, "pwd2");
      this.pwd2.Name = "pwd2";
      // 
      // ok
      // 
      resources.ApplyResources(this.ok, "ok");
      this.ok.Name = "ok";
      this.ok.UseVisualStyleBackColor = true;
      this.ok.Click += new System.EventHandler(this.ok_Click);
      // 
      // cancel
      // 
      resources.ApplyResources(this.cancel, "cancel");
      this.cancel.Name = "cancel";
      this.cancel.UseVisualStyleBackColor = true;
      this.cancel.Click += new System.EventHandler(this.cancel_Click);
      // 
      // SetPasswordForm
      // 
      this.AcceptButton = this.ok;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancel;
      this.Controls.Add(this.cancel);
      this.Controls.Add(this.ok);
      this.Controls.Add(this.pwd2);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.pwd1);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SetPasswordForm";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
