namespace AlmeDor.GroupTasks {

partial class TextTaskEditForm {
  System.ComponentModel.IContainer components = null;

  protected override void Dispose(bool disposing) {
    if (disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  void InitializeComponent() {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextTaskEditForm));
    this.text = new System.Windows.Forms.TextBox();
    this.ok = new System.Windows.Forms.Button();
    this.cancel = new System.Windows.Forms.Button();
    this.SuspendLayout();
    // 
    // text
    // 
    this.text.AccessibleDescription = null;
    this.text.AccessibleName = null;
    resources.ApplyResources(this.text, "text");
    this.text.BackgroundImage = null;
    this.text.Name = "text";
    // 
    // ok
    // 
    this.ok.AccessibleDescription = null;
    this.ok.AccessibleName = null;
    resources.ApplyResources(this.ok, "ok");
    this.ok.BackgroundImage = null;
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
    this.cancel.Font = null;
    this.cancel.Name = "cancel";
    this.cancel.UseVisualStyleBackColor = true;
    this.cancel.Click += new System.EventHandler(this.cancel_Click);
    // 
    // TextTaskEditForm
    // 
    this.AccessibleDescription = null;
    this.AccessibleName = null;
    resources.ApplyResources(this, "$this");
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.BackgroundImage = null;
    this.Controls.Add(this.cancel);
    this.Controls.Add(this.ok);
    this.Controls.Add(this.text);
    this.Font = null;
    this.Name = "TextTaskEditForm";
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  System.Windows.Forms.TextBox text;
  System.Windows.Forms.Button ok;
  System.Windows.Forms.Button cancel;
}

}
