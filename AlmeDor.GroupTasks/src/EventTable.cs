/*
 * Holds a timetable of due times mapped to descriptions and builds it from typed text: a date-time
 * line, then description lines up to a blank line, with any run of blank lines separating the
 * entries.
 */
using System;

using System.Windows.Forms;

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks {

  [Serializable]
  public class EventTable: Dictionary<DateTime, string> {
    public EventTable() {
    }

    /// <summary>
    /// Dictionary deserializes through this constructor signature, so the serializable subclass has
    /// to pass it on.
    /// </summary>
    protected EventTable(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }

    public EventTable Clone() {
      EventTable result = new EventTable();
      foreach(DateTime dt in this.Keys) {
        result[dt] = this[dt];
      }
      return result;
    }

    public void Parse(string text) {
      Clear();
      string[] lines = text.Split('\n');
      // Tracing "10:00\nCall\nPay\n\n14:00\nMeet" gives 10:00 mapped to Call and Pay joined by a
      // line break, and 14:00 mapped to Meet. The bound skips a final line with nothing after it,
      // and a repeated date replaces the earlier entry.
      for(int n = 0; n < lines.Length - 1; ) {
        DateTime dt;
        if(!DateTime.TryParse(lines[n], out dt)) {
          throw new ArgumentException(Resources.DateTimeExpected.
            Replace("#line", (n + 1).ToString()));
        }
        StringBuilder s = new StringBuilder();
        for(n++; n < lines.Length; n++) {
          s.Append(lines[n]);
          if(n < lines.Length - 1 && lines[n + 1].Trim() != "") {
            s.AppendLine();
          } else {
            break;
          }
        }
        while(++n < lines.Length && lines[n].Trim() == "") ;
        this[dt] = s.ToString();
      }
    }

    public override string ToString() {
      StringBuilder s = new StringBuilder();
      foreach(DateTime dt in Keys) {
        // A blank line ends the previous entry, as Parse expects.
        if(s.Length > 0) {
          s.AppendLine();
          s.AppendLine();
        }
        s.AppendLine(dt.ToLongDateString() + " " + dt.ToShortTimeString());
        s.Append(this[dt]);
      }
      return s.ToString();
    }
  }
}
