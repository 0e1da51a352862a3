/*
 * Contract shared by single tasks and task lists so that they can nest: each element has a
 * Container and a Model, a Dirty flag and Flush, and can give a flattened View filtered by a
 * ViewMode.
 */
using System;
using System.Collections.Generic;

namespace AlmeDor.GroupTasks {
  // interface that defines common behaviour for Task and TaskList
  public interface ITaskList: ICollection<Task> {
    TaskModel Model {
      get;

    }
    ITaskList Container {
      get;
      set;
    }
    bool Dirty {
      get;
      set;
    }
    void Flush();
    void Replace(Task a, Task b);
    // retrieve a flattened list of tasks
    List<Task> View(ViewMode mode);
    // implementation must override, as Add must take account of whether
    // list has been loaded yet
    void AddRange(IEnumerable<Task> collection);

    void Restore(Task t);
    bool Corrupt {
      get;
    }
    void NotifyChange(Task t);
    bool Contains(DateTime time, string description);
  }

  public enum ViewMode {
    Current, Recent, All, Deleted
  }
}
