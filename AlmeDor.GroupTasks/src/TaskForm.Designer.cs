using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {
  public partial class TaskForm {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;
    private Button save;
    private DateTimePicker time;
    private DateTimePicker date;
    private Label label2;
    private TextBox text;
    private Button cancel;
    private TabControl tabControl;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private Button options;
    private CheckBox checker;
    private CheckBox mark;
    private ComboBox periodicity;
    private Label label1;
    private CheckBox sound;
    private TabPage tabPage3;
    private TextBox notes;
    private CheckBox privateTask;
    private CheckBox visible;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing ) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskForm));
      this.save = new System.Windows.Forms.Button();
      this.time = new System.Windows.Forms.DateTimePicker();
      this.date = new System.Windows.Forms.DateTimePicker();
      this.label2 = new System.Windows.Forms.Label();
      this.text = new System.Windows.Forms.TextBox();
      this.cancel = new System.Windows.Forms.Button();
      this.tabControl = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.visible = new System.Windows.Forms.CheckBox();
      this.privateTask = new System.Windows.Forms.CheckBox();
      this.sound = new System.Windows.Forms.CheckBox();
      this.checker = new System.Windows.Forms.CheckBox();
      this.mark = new System.Windows.Forms.CheckBox();
      this.periodicity = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.options = new System.Windows.Forms.Button();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.notes = new System.Windows.Forms.TextBox();
      this.tabControl.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.tabPage3.SuspendLayout();
      this.SuspendLayout();
      // 
      // save
      // 
      resources.ApplyResources(this.save, "save");
      this.save.Name = "save";
      this.save.Click += new System.EventHandler(this.save_Click);
      // 
      // time
      // 
      resources.ApplyResources(this.time, "time");
      this.time.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.time.Name = "time";
      this.time.ShowUpDown = true;
      this.time.Value = new System.DateTime(2005, 11, 24, 0, 0, 0, 0);
      // 
      // date
      // 
      resources.ApplyResources(this.date, "date");
      this.date.Name = "date";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // text
      // 
      resources.ApplyResources(this.text, "text");
      this.text.Name = "text";
      // 
      // cancel
      // 
      resources.ApplyResources(this.cancel, "cancel");
      this.cancel.Name = "cancel";
      this.cancel.Click += new System.EventHandler(this.cancel_Click);
      // 
      // tabControl
      // 
      resources.ApplyResources(this.tabControl, "tabControl");
      this.tabControl.Controls.Add(this.tabPage1);
      this.tabControl.Controls.Add(this.tabPage2);
      this.tabControl.Controls.Add(this.tabPage3);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.date);
      this.tabPage1.Controls.Add(this.label2);
      this.tabPage1.Controls.Add(this.time);
      this.tabPage1.Controls.Add(this.text);
      resources.ApplyResources(this.tabPage1, "tabPage1");
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.visible);
      this.tabPage2.Controls.Add(this.privateTask);
      this.tabPage2.Controls.Add(this.sound);
      this.tabPage2.Controls.Add(this.checker);
      this.tabPage2.Controls.Add(this.mark);
      this.tabPage2.Controls.Add(this.periodicity);
      this.tabPage2.Controls.Add(this.label1);
      this.tabPage2.Controls.Add(this.options);
      resources.ApplyResources(this.tabPage2, "tabPage2");
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // visible
      // 
      resources.ApplyResources(this.visible, "visible");
      this.visible.Name = "visible";
      this.visible.UseVisualStyleBackColor = true;
      // 
      // privateTask
      // 
      resources.ApplyResources(this.privateTask, "privateTask");
      this.privateTask.Name = "privateTask";
      this.privateTask.UseVisualStyleBackColor = true;
      this.privateTask.CheckedChanged += new System.EventHandler(this.PrivateCheckedChanged);
      // 
      // sound
      // 
      resources.ApplyResources(this.sound, "sound");
      this.sound.Name = "sound";
      this.sound.UseVisualStyleBackColor = true;
      // 
      // checker
      // 
      resources.ApplyResources(this.checker, "checker");
      this.checker.Name = "checker";
      this.checker.UseVisualStyleBackColor = true;
      // 
      // mark
      // 
      resources.ApplyResources(this.mark, "mark");
      this.mark.Name = "mark";
      this.mark.UseVisualStyleBackColor = true;
      // 
      // periodicity
      // 
      this.periodicity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.periodicity.FormattingEnabled = true;
      resources.ApplyResources(this.periodicity, "periodicity");
      this.periodicity.Name = "periodicity";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // options
      // 
      resources.ApplyResources(this.options, "options");
      this.options.Name = "options";
      this.options.UseVisualStyleBackColor = true;
      this.options.Click += new System.EventHandler(this.options_Click);
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add(this.notes);
      resources.ApplyResources(this.tabPage3, "tabPage3");
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // notes
      // 
      resources.ApplyResources(this.notes, "notes");
      this.notes.Name = "notes";
      // 
      // TaskForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tabControl);
      this.Controls.Add(this.cancel);
      this.Controls.Add(this.save);
      this.Name = "TaskForm";
      this.tabControl.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.tabPage1.PerformLayout();
      this.tabPage2.ResumeLayout(false);
      this.tabPage2.PerformLayout();
      this.tabPage3.ResumeLayout(false);
      this.tabPage3.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
