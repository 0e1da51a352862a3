/*
 * Edits the task folder kept in the model's options and opens a password change behind a login
 * check. Reset fills the text box from the options. Apply writes the box back, saves and calls
 * Reset, so the box ends up showing what the options hold. The form is hidden rather than closed,
 * so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Zusammenfassung für OptionsForm.
    /// </summary>
    public class OptionsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.TextBox path;
        private System.Windows.Forms.Button choosePath;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button button1;
        private TaskModel model;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button password;

        public OptionsForm(TaskModel model)
        {
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();
            this.model = model;
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Designer generierter Quelltext
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.label2 = new System.Windows.Forms.Label();
            this.path = new System.Windows.Forms.TextBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.choosePath = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.password = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // path
            // 
            resources.ApplyResources(this.path, "path");
            this.path.Name = "path";
            this.path.DoubleClick += new System.EventHandler(this.pathClick);
            // 
            // ok
            // 
            resources.ApplyResources(this.ok, "ok");
            this.ok.Name = "ok";
            this.ok.Click += new System.EventHandler(this.okClick);
            // 
            // cancel
            // 
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Name = "cancel";
            this.cancel.Click += new System.EventHandler(this.cancelClick);
            // 
            // choosePath
            // 
            resources.ApplyResources(this.choosePath, "choosePath");
            this.choosePath.Name = "choosePath";
            this.choosePath.Click += new System.EventHandler(this.pathClick);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Name = "button1";
            this.button1.Click += new System.EventHandler(this.applyClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // password
            // 
            resources.ApplyResources(this.password, "password");
            this.password.Name = "password";
            this.password.UseVisualStyleBackColor = true;
            this.password.Click += new System.EventHandler(this.password_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.Controls.Add(this.password);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.choosePath);
            this.Controls.Add(this.path);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "OptionsForm";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		
		public void Reset()
		{
            path.Text = model.Options.Path;
        }
        
        private void Apply()
        {
            model.Options.Path = path.Text;
            model.Options.Save();
            Reset();
        }

        private void okClick(object sender, System.EventArgs e)
        {
            Apply();
            // Hide keeps the form and its controls for the next Show; the text box is refilled
            // only by a later Reset.
            Hide();
        }

        private void cancelClick(object sender, System.EventArgs e)
        {
            // Cancel stores nothing, but a typed path stays in the box until Reset refills it from
            // the options.
            Hide();
        }

        private void applyClick(object sender, System.EventArgs e)
        {
            Apply();
        }

        /// <summary>
        /// Shared by the browse button and a double-click in the box; if the folder dialog is
        /// cancelled, the text is left as it was.
        /// </summary>
        private void pathClick(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                path.Text = folderBrowserDialog.SelectedPath;
        }

        private void password_Click(object sender, EventArgs e)
        {
            // The group password is asked first; with none set, the empty entry logs in.
            new LoginForm(model).Dispose();
            // The flag is static and is read after the login form is disposed, so only a login
            // that set it opens the password form on the model's options.
            if (LoginForm.loggedIn)
            {
                SetPasswordForm form = new SetPasswordForm(model.Options);
                form.Show();
            }
        }
    }
}
