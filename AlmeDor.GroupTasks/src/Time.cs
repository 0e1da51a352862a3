/*
 * Time helpers for the task kinds and the alert timers: Now is the current moment, Abs turns a
 * moment into absolute counts of days, weeks (starting on Monday), months and years, and Time
 * holds the timer spans and joins a day with a time of day.
 */
using System;
using System.Threading;

namespace AlmeDor.GroupTasks {

  public static class Now {
    public static DateTime Time { get { return DateTime.Now; } }
    public static int Day { get { return Abs.Day(Time); } }
    public static int Week { get { return Abs.Week(Time); } }
    public static int Month { get { return Abs.Month(Time); } }
    public static int Year { get { return Abs.Year(Time); } }
  }

  public static class Abs {
    // Days since 1 January of year 1, which was a Monday.
    public static int Day(DateTime t) { return (int)(t.Ticks / TimeSpan.TicksPerDay); }
    public static int Week(DateTime t) { return Day(t) / 7; }
    public static int Month(DateTime t) { return t.Year * 12 + t.Month - 1; }
    public static int Year(DateTime t) { return t.Year; }
  }

  public static class Time {
    public static readonly TimeSpan OneDay = TimeSpan.FromDays(1);
    // As a timer's period it makes the timer fire only once.
    public static readonly TimeSpan Infinite = Timeout.InfiniteTimeSpan;

    // The day of date at the time of day of time.
    public static System.DateTime DateTime(System.DateTime date, System.DateTime time) {
      return date.Date.Add(time.TimeOfDay);
    }
  }
}
