/*
 * Identifies a task by its creation moment: tick count, wall time, counter, machine and user.
 * CompareTo gives a total order over these, and Equals and the operators build on it. The hash
 * uses only ticks, which fits equality because equal keys always share ticks. CopyFrom and Clone
 * copy the identity exactly.
 */
using System;

namespace AlmeDor.GroupTasks {

using Properties;

[Serializable()]
public class TaskKey: IComparable<TaskKey>  {
  DateTime time;
  string pc;
  string user;
  int ticks;

  long n;
  /// <summary>
  /// A per-process counter, taken and incremented by each new key.
  /// </summary>
  public static long N;

  public TaskKey() {
    time = Now.Time;
    pc = Environment.MachineName;
    user = Environment.UserName;
    ticks = Environment.TickCount;
    n = N++; // Not always unique for an instance generator
  }

  public TaskKey(TaskKey key) { CopyFrom(key); }

  public void CopyFrom(TaskKey key) {
    time = key.time;
    pc = key.pc;
    user = key.user;
    ticks = key.ticks;
    n = key.n;
  }

  public TaskKey Clone() { return new TaskKey(this); }

  // Total order.
  public int CompareTo(TaskKey key) {
    // The same instance compares equal without reading its fields.
    if ((object)this == (object)key) return 0;
    // Any key follows null.
    if ((object)key == null) return 1;
    // Ticks come first because they are the fastest-changing part; machine and user separate keys
    // made at the same moment on different PCs.
    int i = ticks.CompareTo(key.ticks);
    if (i == 0) i = time.CompareTo(key.time);  // Not strictly needed.
    if (i == 0) i = n.CompareTo(key.n);        // Not strictly needed.
    if (i == 0) i = pc.CompareTo(key.pc);
    if (i == 0) i = user.CompareTo(key.user);
    return i;
  }

  public override bool Equals(object obj) { return CompareTo(obj as TaskKey) == 0; }
  public override int GetHashCode() { return ticks; }

  public static bool operator==(TaskKey a, TaskKey b) { return (object)a == null ? (object)b == null : a.CompareTo(b) == 0; }
  public static bool operator!=(TaskKey a, TaskKey b) { return !(a == b); }
  public static bool operator< (TaskKey a, TaskKey b) { return a.CompareTo(b) == -1; }
  public static bool operator> (TaskKey a, TaskKey b) { return a.CompareTo(b) == 1; }
  public static bool operator<=(TaskKey a, TaskKey b) { return a.CompareTo(b) <= 0; }
  public static bool operator>=(TaskKey a, TaskKey b) { return a.CompareTo(b) >= 0; }

  public override string ToString() {
    return ticks + "." + time.ToShortDateString() + "." + time.ToShortTimeString() +
    "." + n + "." + pc + "." + user;
  }
}
}
