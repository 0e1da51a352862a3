/*
 * Holds the due times of a week timetable: for each weekday its times of day in ascending order,
 * and an empty list for a day without times. Parse builds it from typed text, one line per weekday
 * with the day's name followed by its times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {

  [Serializable]
  public class TimeTable: Dictionary<DayOfWeek, List<DateTime>> {
    public TimeTable() {
      Reset();
    }

    /// <summary>
    /// Dictionary deserializes through this constructor signature, so the serializable subclass has
    /// to pass it on.
    /// </summary>
    protected TimeTable(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }

    private void Reset() {
      Clear();
      for(int d = 0; d < 7; d++) {
        this[(DayOfWeek)d] = new List<DateTime>();
      }
    }

    public TimeTable Clone() {
      TimeTable result = new TimeTable();
      foreach(DayOfWeek d in Keys) {
        result[d] = new List<DateTime>(this[d]);
      }
      return result;
    }

    // Finds the weekday whose full or abbreviated name in the current culture is name.
    private static bool ParseDay(string name, out DayOfWeek day) {
      DateTimeFormatInfo f = CultureInfo.CurrentCulture.DateTimeFormat;
      for(int d = 0; d < 7; d++) {
        if(string.Equals(name, f.DayNames[d], StringComparison.CurrentCultureIgnoreCase) ||
          string.Equals(name, f.AbbreviatedDayNames[d], StringComparison.CurrentCultureIgnoreCase)) {
          day = (DayOfWeek)d;
          return true;
        }
      }
      day = DayOfWeek.Sunday;
      return false;
    }

    public void Parse(string text) {
      Reset();
      string[] lines = text.Split('\n');
      for(int n = 0; n < lines.Length; n++) {
        string[] words = lines[n].Split(new char[] { ' ', '\t', '\r', ',', ';' },
          StringSplitOptions.RemoveEmptyEntries);
        if(words.Length == 0) {
          continue;
        }
        DayOfWeek day = DayOfWeek.Sunday;
        bool ok = words.Length > 1 && ParseDay(words[0].TrimEnd(':'), out day);
        List<DateTime> times = new List<DateTime>();
        for(int i = 1; ok && i < words.Length; i++) {
          DateTime t;
          ok = DateTime.TryParse(words[i], out t);
          times.Add(DateTime.MinValue.Add(t.TimeOfDay));
        }
        if(!ok) {
          throw new ArgumentException(Resources.DateTimeExpected.
            Replace("#line", (n + 1).ToString()));
        }
        this[day].AddRange(times);
        this[day].Sort();
      }
    }

    public override string ToString() {
      StringBuilder s = new StringBuilder();
      DateTimeFormatInfo f = CultureInfo.CurrentCulture.DateTimeFormat;
      // Monday first, Sunday last.
      for(int i = 1; i <= 7; i++) {
        DayOfWeek d = (DayOfWeek)(i % 7);
        if(this[d].Count > 0) {
          s.Append(f.DayNames[(int)d]);
          foreach(DateTime t in this[d]) {
            s.Append(" " + t.ToShortTimeString());
          }
          s.AppendLine();
        }
      }
      return s.ToString();
    }
  }
}
