/*
 * Tests of the registration library's trial rules, under an application name of the tests' own.
 * Register is never called with a valid code.
 */
using System;
using System.IO;
using AlmeDor.RegistrationTools;
using Xunit;

namespace AlmeDor.GroupTasks.Tests {
  /// <summary>
  /// xUnit calls Dispose after each test, which deletes the age folder and restores the library's
  /// name and trial length.
  /// </summary>
  public class RegistrationTests: IDisposable {
    readonly string oldName = Registration.AppName;
    readonly int oldMaxDays = Registration.MaxDays;
    /// <summary>
    /// The Guid gives each instance a name, and so an age folder, of its own.
    /// </summary>
    readonly string name = "GroupTasks Tests " + Guid.NewGuid().ToString("N") + " x";

    public RegistrationTests() { Registration.AppName = name; }

    public void Dispose() {
      // AgeFolder reads AppName, so the folder must be deleted before the old name is put back.
      if(Directory.Exists(AgeFolder())) {
        Directory.Delete(AgeFolder(), true);
      }
      Registration.AppName = oldName;
      Registration.MaxDays = oldMaxDays;
    }

    static string AgeFolder() {
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        Registration.AppName);
    }

    [Fact]
    public void ValidRefusesNonNumbersAndWrongNumbers() {
      Assert.False(Registration.Valid("not a number"));
      Assert.False(Registration.Valid(""));
      Assert.False(Registration.Valid("12345"));
      Assert.False(Registration.Register("12345"));
      Assert.False(Registration.IsRegistered());
    }

    [Fact]
    public void DaysLeftStartsAtMaxDaysAndMakesTheAgeFile() {
      // The first DaysLeft call writes the age file. The second reads it and, on the same day,
      // gives the same count.
      Registration.MaxDays = 61;
      Assert.Equal(61, Registration.DaysLeft());
      Assert.True(File.Exists(Path.Combine(AgeFolder(), "age")));
      Assert.Equal(61, Registration.DaysLeft());
      Assert.False(Registration.Expired());
      Assert.False(Registration.Warn());
    }

    [Fact]
    public void ExpiredAndWarnFollowDaysLeft() {
      Registration.DaysLeft();
      // With the age file written today, MaxDays 5 leaves 5 days: enough to warn but not expired.
      // MaxDays 0 then leaves 0 and expires.
      Registration.MaxDays = 5;
      Assert.True(Registration.Warn());
      Assert.False(Registration.Expired());
      Registration.MaxDays = 0;
      Assert.Equal(0, Registration.DaysLeft());
      Assert.True(Registration.Expired());
    }

    [Fact]
    public void AppNameDropsATrailingVersion() {
      Registration.AppName = "Tool 2.1";
      Assert.Equal("Tool", Registration.AppName);
      // Restores the test's name so that Dispose deletes the right folder.
      Registration.AppName = name;
    }
  }
}
