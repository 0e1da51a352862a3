/*
 * Lets the user enter a registration code and hands it to the Registration class from the
 * registration tools. Register shows a localized success or failure message and returns the
 * result. RegisterClick calls Register with the box's text and, on success, hides the dialog and
 * calls Reset. Reset sets the box and the button from the current registration state, showing the
 * stored code read-only once registered, so it should run before the dialog is shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlmeDor.RegistrationTools;
using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks
{
	/// <summary>
	/// Dialogfenster für die Eingabe des Registrierungscodes.
	/// </summary>
	public class RegisterForm : System.Windows.Forms.Form
	{
		#region Vom Designer generierter Quelltext
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox regcode;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Button RegButton;
		
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent ()
		{
			// The resource manager reads the localized text, sizes and positions for each control
			// and for the form from the resources tied to RegisterForm.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterForm));
			this.label1 = new System.Windows.Forms.Label();
			this.regcode = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.RegButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			// A null Font makes the label take the form's font instead of a fixed one.
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// regcode
			// 
			this.regcode.AccessibleDescription = null;
			this.regcode.AccessibleName = null;
			resources.ApplyResources(this.regcode, "regcode");
			this.regcode.BackgroundImage = null;
			this.regcode.Font = null;
			this.regcode.Name = "regcode";
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// linkLabel1
			// 
			this.linkLabel1.AccessibleDescription = null;
			this.linkLabel1.AccessibleName = null;
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Font = null;
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			// The link runs linkClick; TabStop lets it be reached with the keyboard.
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkClick);
			// 
			// RegButton
			// 
			this.RegButton.AccessibleDescription = null;
			this.RegButton.AccessibleName = null;
			resources.ApplyResources(this.RegButton, "RegButton");
			this.RegButton.BackgroundImage = null;
			this.RegButton.Font = null;
			this.RegButton.Name = "RegButton";
			this.RegButton.UseVisualStyleBackColor = true;
			this.RegButton.Click += new System.EventHandler(this.RegisterClick);
			// 
			// RegisterForm
			// 
			this.AcceptButton = this.RegButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.RegButton);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.regcode);
			this.Controls.Add(this.label1);
			this.Font = null;
			// A fixed dialog border without minimize, maximize, icon or taskbar entry, kept above
			// other windows by TopMost.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
		public RegisterForm()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}

        /// <summary>
        /// Registriert das Programm.
        /// </summary>
        /// <param name="registrationcode">der Registrierungscode zur Freischaltung</param>
        /// <returns>True wenn das Programm erfolgreich registriert wurde.</returns>
        public static bool Register(string registrationcode)
        {
            // The result comes only from Registration.Register; this method adds the message box,
            // which blocks until the user closes it, and returns that result unchanged.
            if (Registration.Register(registrationcode))
            {
                MessageBox.Show(Resources.RegSuccess);
                return true;
            }
            else
            {
                MessageBox.Show(Resources.RegFail);
                return false;
            }
        }

        /// <summary>
        /// Setzt das Dialog in den Anfangszustand zurück.
        /// Enabled die Eingabe wenn das Programm noch nicht freigeschaltet ist.
        /// Disabled die Eingabe und zeight den Registrierungscode wenn das Prgoramm bereits freigeschaltet ist.
        /// </summary>
        public void Reset()
        {
            // When registered, the stored code replaces whatever was typed and both box and button
            // are disabled, so the code cannot be sent again; otherwise both are enabled and the
            // typed text is kept.
            if (Registration.IsRegistered())
            {
                regcode.Text = Registration.Code;
                regcode.Enabled = RegButton.Enabled = false;
            }
            else
            {
                regcode.Enabled = RegButton.Enabled = true;
            }
        }

        private void RegisterClick(object sender, EventArgs e)
        {
            // On failure the dialog stays open with the code still in the box for correction; on
            // success it is hidden first, then Reset shows the stored code disabled if the
            // registration now reports registered.
            if (Register(regcode.Text))
            {
                Hide();
                Reset();
            }
        }

        private void linkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start with an address hands it to the shell, which opens it in the default
            // browser.
            System.Diagnostics.Process.Start("http://www.vendor.example/grouptasks/registration");
        }
    }
}
