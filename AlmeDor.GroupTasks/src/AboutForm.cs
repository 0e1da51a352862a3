/*
 * Shows the logo, the program's name and version and the trial state: the registration code when
 * the program is registered, otherwise how many of the trial days are used. Register... opens the
 * registration dialog, and OK closes the form.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;

using AlmeDor.GroupTasks.Properties;
using AlmeDor.RegistrationTools;

namespace AlmeDor.GroupTasks {

  public class AboutForm: Form {
    private IContainer components;
    private PictureBox logo;
    private Label product;
    private Label version;
    private Label state;
    private Button register;
    private Button ok;

    /// <summary>
    /// InitializeComponent has to run first, since it creates the labels the next lines fill; the
    /// product name and version come from the application's assembly attributes.
    /// </summary>
    public AboutForm() {
      InitializeComponent();
      product.Text = Application.ProductName;
      version.Text = Application.ProductVersion;
      // Registration decides which text the state label gets; for example a 30-day trial with 12
      // days left shows 18 days used of 30.
      if(Registration.IsRegistered()) {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
        state.Text = resources.GetString("registered").Replace("#code", Registration.Code);
      } else {
        // #0 is the number of days used, #1 the length of the trial.
        state.Text = Resources.AboutFormRegDays.
          Replace("#0", (Registration.MaxDays - Registration.DaysLeft()).ToString()).
          Replace("#1", Registration.MaxDays.ToString());
      }
    }

    /// <summary>
    /// Each click opens a new, modeless RegisterForm, reset before it is shown, while the about
    /// form stays open.
    /// </summary>
    private void register_Click(object sender, EventArgs e) {
      RegisterForm form = new RegisterForm();
      form.Reset();
      form.Show();
    }

    private void ok_Click(object sender, EventArgs e) {
      Close();
    }

    protected override void Dispose(bool disposing) {
      if(disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// OK is both the accept and the cancel button, so Enter and Escape each close the form.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
      this.logo = new System.Windows.Forms.PictureBox();
      this.product = new System.Windows.Forms.Label();
      this.version = new System.Windows.Forms.Label();
      this.state = new System.Windows.Forms.Label();
      this.register = new System.Windows.Forms.Button();
      this.ok = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.logo)).BeginInit();
      this.SuspendLayout();
      // 
      // logo
      // 
      this.logo.Image = global::AlmeDor.GroupTasks.Properties.Resources.AlmeDorLogo;
      resources.ApplyResources(this.logo, "logo");
      this.logo.Name = "logo";
      this.logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.logo.TabStop = false;
      // 
      // product
      // 
      resources.ApplyResources(this.product, "product");
      this.product.Name = "product";
      // 
      // version
      // 
      resources.ApplyResources(this.version, "version");
      this.version.Name = "version";
      // 
      // state
      // 
      resources.ApplyResources(this.state, "state");
      this.state.Name = "state";
      // 
      // register
      // 
      resources.ApplyResources(this.register, "register");
      this.register.Name = "register";
      this.register.UseVisualStyleBackColor = true;
      this.register.Click += new System.EventHandler(this.register_Click);
      // 
      // ok
      // 
      resources.ApplyResources(this.ok, "ok");
      this.ok.Name = "ok";
      this.ok.UseVisualStyleBackColor = true;
      this.ok.Click += new System.EventHandler(this.ok_Click);
      // 
      // AboutForm
      // 
      this.AcceptButton = this.ok;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.ok;
      this.Controls.Add(this.ok);
      this.Controls.Add(this.register);
      this.Controls.Add(this.state);
      this.Controls.Add(this.version);
      this.Controls.Add(this.product);
      this.Controls.Add(this.logo);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AboutForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      ((System.ComponentModel.ISupportInitialize)(this.logo)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
