/*
 * Example use of the registration library: sets the application name and trial length from the
 * arguments and prints the trial state, and whether a code given as third argument is valid.
 * Usage: RegistrationExample.exe NAME MAXDAYS [CODE]
 */
using System;

namespace AlmeDor.RegistrationTools.Example {
  public static class Program {
    public static int Main(string[] args) {
      if(args.Length < 2) {
        Console.WriteLine("Usage: RegistrationExample.exe NAME MAXDAYS [CODE]");
        return 1;
      }
      Registration.AppName = args[0];
      Registration.MaxDays = int.Parse(args[1]);
      Console.WriteLine("AppName: " + Registration.AppName);
      Console.WriteLine("IsRegistered: " + Registration.IsRegistered());
      Console.WriteLine("DaysLeft: " + Registration.DaysLeft());
      Console.WriteLine("Expired: " + Registration.Expired());
      Console.WriteLine("Warn: " + Registration.Warn());
      if(args.Length > 2) {
        Console.WriteLine("Valid(" + args[2] + "): " + Registration.Valid(args[2]));
      }
      return 0;
    }
  }
}
