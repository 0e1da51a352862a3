/*
 * Tests of the dialogs: every form takes its texts from its .resx, the group password is kept
 * encrypted with the fixed key, the alert sound is found, a wrong registration code is refused,
 * the about box shows the trial days, and the password is set only after logging in.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using AlmeDor.RegistrationTools;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  /// <summary>
  /// Each fact runs on a fresh instance, so the constructor and Dispose bracket every test.
  /// LoginForm.loggedIn is static and shared by all tests, so both reset it to false; otherwise one
  /// test's login would leak into the next.
  /// </summary>
  public class FormTests: IDisposable {
    /// <summary>
    /// Each test instance gets its own temporary folder, and the model stores its files there; the
    /// password file is read from folder/pwd below.
    /// </summary>
    readonly string folder = Support.TempFolder();
    readonly TaskModel model;

    public FormTests() {
      Support.Init();
      // The trial length of 61 days is the same number the about-box test puts in place of "#1".
      Registration.MaxDays = 61;
      LoginForm.loggedIn = false;
      model = Support.TrayModel(folder);
    }

    public void Dispose() {
      LoginForm.loggedIn = false;
      model.Dispose();
    }

    // The open form of type T, if any.
    static T Open<T>() where T: Form {
      // Returns the first open form of type T, or null. Tests use it to check whether a click
      // opened a dialog.
      foreach(Form f in Application.OpenForms) {
        if(f is T) {
          return (T)f;
        }
      }
      return null;
    }

    // The password a fresh Options on the folder reads.
    string ReadPassword() {
      // The password comes from a separate Options pointed at the folder, not from model.Options.
      // The asserts therefore check what was stored, not what is held in memory.
      Options options = new Options(model);
      options.Path = folder;
      return options.Password;
    }

    [Fact]
    public void FormsApplyTheirResources() {
      LoginForm.loggedIn = true;
      using(LoginForm login = new LoginForm(model)) {
        // Each control is reached by its field name. A '*' password char and non-empty texts show
        // that the form's resource values were applied.
        Assert.Equal('*', Support.Field<TextBox>(login, "pwd").PasswordChar);
        Assert.NotEqual("", login.Text);
      }
      using(RegisterForm register = new RegisterForm()) {
        Assert.NotEqual("", Support.Field<Button>(register, "RegButton").Text);
        Assert.NotEqual("", register.Text);
      }
      using(OptionsForm options = new OptionsForm(model)) {
        Assert.NotEqual("", Support.Field<Button>(options, "password").Text);
        Assert.NotEqual("", options.Text);
      }
      using(TaskForm task = new TaskForm(model, new Task())) {
        Assert.NotEqual("", Support.Field<CheckBox>(task, "sound").Text);
        Assert.NotEqual("", task.Text);
      }
      using(Form edit = new WeekTimeTask().GetEditForm()) {
        Assert.IsType<TextTaskEditForm>(edit);
        Assert.Equal(Resources.EditWeekTimeTableTitle, edit.Text);
        Assert.NotEqual("", Support.Field<Button>(edit, "ok").Text);
      }
    }

    [Fact]
    public void PasswordFileIsEncryptedWithTheFixedKey() {
      model.Options.Password = "secret";
      // The file written for the password must not hold the plain text.
      byte[] data = File.ReadAllBytes(Path.Combine(folder, "pwd"));
      Assert.DoesNotContain("secret", Encoding.UTF8.GetString(data));
      // A new process starts with a key of its own until Options loads the fixed one.
      Options.RSA = new RSACryptoServiceProvider();
      // The clipboard is filled before the read, so the next assert can tell whether making the
      // settings changed it.
      Clipboard.SetText("clipboard");
      Assert.Equal("secret", ReadPassword());
      // Making the settings leaves the clipboard alone.
      Assert.Equal("clipboard", Clipboard.GetText());
    }

    [Fact]
    public void AlertSoundIsTheFoldersOrTheProgramsOwn() {
      // The current directory is process-wide, so it is saved and restored in finally. Otherwise
      // later tests would run from the temporary folder.
      string cwd = Environment.CurrentDirectory;
      try {
        // The program may be started from any directory.
        Environment.CurrentDirectory = Support.TempFolder();
        // With no alert.wav in the folder, the sound resolves beside the program's base directory,
        // not the current directory. After a file is written there, Path is assigned again so the
        // folder's copy is picked up.
        model.Options.Path = folder;
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alert.wav"),
          model.Options.soundfile);
        File.WriteAllText(Path.Combine(folder, "alert.wav"), "");
        model.Options.Path = folder;
        Assert.Equal(Path.Combine(folder, "alert.wav"), model.Options.soundfile);
      }
      finally {
        Environment.CurrentDirectory = cwd;
      }
    }

    [Fact]
    public void WrongCodeLeavesTheProgramUnregistered() {
      using(RegisterForm form = new RegisterForm()) {
        form.Reset();
        // The private click handler is invoked directly by name. The asserts after the using block
        // check that the code was refused and the failure text was collected.
        Support.Field<TextBox>(form, "regcode").Text = "12345";
        Support.Call(form, "RegisterClick", null, EventArgs.Empty);
      }
      Assert.False(Registration.IsRegistered());
      Assert.Contains(Resources.RegFail, Support.DialogTexts);
    }

    [Fact]
    public void AboutShowsTheTrialDaysAndOpensRegistration() {
      using(AboutForm about = new AboutForm()) {
        // Worked example: if DaysLeft returns 58, used is "3", and the expected label is the
        // resource text with "#0" replaced by 3 and "#1" by 61.
        string used = (61 - Registration.DaysLeft()).ToString();
        Assert.Equal(Resources.AboutFormRegDays.Replace("#0", used).Replace("#1", "61"),
          Support.Field<Label>(about, "state").Text);
        Support.Call(about, "register_Click", null, EventArgs.Empty);
        RegisterForm register = Open<RegisterForm>();
        Assert.NotNull(register);
        // The opened form is closed so no window stays open into later tests.
        register.Close();
      }
    }

    [Fact]
    public void SetPasswordStoresOnlyMatchingEntries() {
      using(SetPasswordForm form = new SetPasswordForm(model.Options)) {
        // Matching entries store the password. The second form's differing entries must leave
        // "secret" in place and report PasswordsDontMatch.
        Support.Field<TextBox>(form, "pwd1").Text = "secret";
        Support.Field<TextBox>(form, "pwd2").Text = "secret";
        Support.Call(form, "ok_Click", null, EventArgs.Empty);
      }
      Assert.Equal("secret", ReadPassword());
      using(SetPasswordForm form = new SetPasswordForm(model.Options)) {
        Support.Field<TextBox>(form, "pwd1").Text = "other";
        Support.Field<TextBox>(form, "pwd2").Text = "another";
        Support.Call(form, "ok_Click", null, EventArgs.Empty);
      }
      Assert.Equal("secret", ReadPassword());
      Assert.Contains(Resources.PasswordsDontMatch, Support.DialogTexts);
    }

    [Fact]
    public void LoginAcceptsOnlyTheSetPassword() {
      model.Options.Password = "secret";
      using(LoginForm login = new LoginForm(model)) {
        // The wrong password keeps loggedIn false. The same form then accepts the right one, so a
        // failed attempt leaves the form usable.
        Support.Field<TextBox>(login, "pwd").Text = "wrong";
        Support.Call(login, "ok_Click", null, EventArgs.Empty);
        Assert.False(LoginForm.loggedIn);
        Assert.Contains(Resources.WrongPassword, Support.DialogTexts);
        Support.Field<TextBox>(login, "pwd").Text = "secret";
        Support.Call(login, "ok_Click", null, EventArgs.Empty);
        Assert.True(LoginForm.loggedIn);
      }
    }

    [Fact]
    public void PasswordButtonOpensSetPasswordOnlyAfterLogin() {
      model.Options.Password = "secret";
      using(OptionsForm options = new OptionsForm(model)) {
        // Clicking while logged out must not log in or open SetPasswordForm. After loggedIn is
        // set, the same click opens it.
        Support.Call(options, "password_Click", null, EventArgs.Empty);
        Assert.False(LoginForm.loggedIn);
        Assert.Null(Open<SetPasswordForm>());
        LoginForm.loggedIn = true;
        Support.Call(options, "password_Click", null, EventArgs.Empty);
        SetPasswordForm form = Open<SetPasswordForm>();
        Assert.NotNull(form);
        form.Close();
      }
    }
  }
}
