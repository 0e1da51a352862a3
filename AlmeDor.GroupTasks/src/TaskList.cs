/*
 * Keeps tasks in a List sorted in reverse Task.CompareTo order, plus a list of deleted tasks, and
 * guards both with lock(this). Add, AddRange, ForEach and Replace all run Format, which re-sorts,
 * keeps one task of each equal run, points tasks at this list as Container and marks the list
 * dirty. Removals move tasks to the deleted list by key, and Restore moves them back. Combine
 * merges another TaskList by key and Modified time and applies deletions in both directions. Flush
 * and Dirty pass upward to the optional container, and View hands out copies filtered by view
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Container, dirty and the comparison delegate are not serialized, so after deserialization
    /// the container must be set again; Deserialize rebuilds the delegate.
    /// </summary>
    [Serializable]
    public class TaskList : ITaskList, ICollection<Task>
    {
        /// <summary>
        /// After each Format this is sorted descending by CompareTo, so index 0 holds the greatest
        /// task, and no two tasks compare equal.
        /// </summary>
        private List<Task> tasks;
        [NonSerialized]
        private bool dirty;
        [NonSerialized]
        private ITaskList container;

        /// <summary>
        /// Remove records a key only once here, whereas Clear appends without checking. This list
        /// is serialized with the tasks.
        /// </summary>
        private List<Task> deleted;

        public TaskList()
        {
            this.tasks = new List<Task>();
            deleted = new List<Task>();
            this.InverseOrder = new Comparison<Task>(this.InverseOrderComparer);
        }

        public TaskList(ITaskList container) : this()
        {
            this.container = container;
        }

        /// <summary>
        /// Swaps in new lists rather than clearing the old ones, so lists handed out earlier are
        /// left as they were. Dirty is not changed.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                this.tasks = new List<Task>();
                deleted = new List<Task>();
            }
        }


        [OnDeserialized]
        public void Deserialize(System.Runtime.Serialization.StreamingContext c)
        {
            InverseOrder = new Comparison<Task>(InverseOrderComparer);
        }

        /// <summary>
        /// Each call returns a new list, so callers may change it. Current and Recent take the
        /// leading run of tasks whose IsCurrent or IsRecent is true and stop at the first false
        /// one: flags true, true, false, true return the first two. Current is reversed to
        /// ascending order, while Recent stays descending. Deleted is sorted descending like the
        /// tasks. An unknown mode returns null.
        /// </summary>
        public List<Task> View(ViewMode Mode)
        {
            switch (Mode)
            {
                case ViewMode.Current:
                    lock (this)
                    {
                        int i = 0;
                        for (; i < tasks.Count && tasks[i].IsCurrent; i++) ;
                        if (i > 0)
                        {
                            List<Task> l = tasks.GetRange(0, i);
                            l.Reverse();
                            return l;
                        }
                        else
                        {
                            return new List<Task>();
                        }
                    }
                case ViewMode.Recent:
                    lock (this)
                    {
                        int i = 0;
                        for (; i < tasks.Count && tasks[i].IsRecent; i++) ;
                        if (i > 0)
                        {
                            return tasks.GetRange(0, i);
                        }
                        else
                        {
                            return new List<Task>();
                        }
                    }
                case ViewMode.All:
                    lock (this)
                    {
                        return tasks.GetRange(0, tasks.Count);
                    }
                case ViewMode.Deleted:
                    lock (this)
                    {
                        List<Task> l = deleted.GetRange(0, deleted.Count);
                        l.Sort(InverseOrder);
                        return l;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Enumerates a snapshot, so the list may change during enumeration.
        /// </summary>
        public IEnumerator<Task> GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }

        /// <summary>
        /// Formats under the lock, then asks the container to flush outside it. Without a container
        /// only Format runs.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                Format();
            }
            if (container != null)
            {
                container.Flush();
            }
        }


        public ITaskList Container
        {
            get
            {
                return container;
            }
            set
            {
                container = value;
            }
        }

        /// <summary>
        /// Taken from the container; null when there is none.
        /// </summary>
        public TaskModel Model
        {
            get
            {
                if (container != null)
                {
                    return container.Model;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only a change is passed on, and only upward. Setting true also makes the container
        /// dirty. Setting false leaves the container as it is, because |= false changes nothing.
        /// Without a container only the field is set.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return dirty;
            }
            set
            {
                if (dirty != value && Container!=null)
                {
                    dirty = value;

                    Container.Dirty |= value;
                }
                dirty = value;
            }
        }

        [NonSerialized]
        private Comparison<Task> InverseOrder;

        /// <summary>
        /// Swapping the arguments makes the sort descending.
        /// </summary>
        private int InverseOrderComparer(Task a, Task b)
        {
            return b.CompareTo(a);
        }

        /// <summary>
        /// Sorts, then collapses each run of tasks that compare equal into one. A recurring task
        /// wins over a plain one. Between two recurring tasks or two plain tasks, the earlier one
        /// survives only if it is Done; otherwise the later one does.
        /// </summary>
        private void Format(List<Task> tasks)
        {
            tasks.Sort(InverseOrder);
            for (int i = 0; i < this.Count; i++)
            {
                while ((i + 1) < this.Count && tasks[i].CompareTo(tasks[i + 1]) == 0)
                {
                    if (tasks[i] is RecurringTask)
                    {
                        if (tasks[i + 1] is RecurringTask && !tasks[i].Done)
                        {
                            tasks.RemoveAt(i);
                        }
                        else
                        {
                            tasks.RemoveAt(i + 1);
                        }
                    }
                    else if (tasks[i + 1] is RecurringTask)
                    {
                        tasks.RemoveAt(i);
                    }
                    else if (tasks[i].Done)
                    {
                        tasks.RemoveAt(i + 1);
                    }
                    else
                    {
                        tasks.RemoveAt(i);
                    }
                }
                // Set after the run is collapsed, as the survivor may have moved into slot i.
                tasks[i].Container = this;
            }

            // Deleted tasks also get this list as their Container.
            foreach (Task d in deleted)
            {
                d.Container = this;
            }

            // Set on every Format, even when nothing changed.
            this.dirty = true;
        }

        public void Format()
        {
            Format(tasks);
        }

        public bool Corrupt
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Read without taking the lock.
        /// </summary>
        public int Count
        {
            get
            {
                return this.tasks.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void CopyTo(Task[] array, int index)
        {
            lock (this)
            {
                this.tasks.CopyTo(array, index);
            }
        }

        /// <summary>
        /// Matches by Key, not by reference.
        /// </summary>
        public bool Contains(Task t)
        {
            lock (this)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].Key == t.Key)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Needs an exact time and a case-sensitive ordinal match of the description.
        /// </summary>
        public bool Contains(DateTime time, string description)
        {
            lock (this)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].Time == time && tasks[i].Description == description)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Moves all tasks to the deleted list. The field is set directly, so the container's Dirty
        /// is not touched.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                deleted.AddRange(tasks);
                this.tasks.Clear();
                dirty=true;
            }
        }

        /// <summary>
        /// Format may drop the new task when it compares equal to an existing one and loses under
        /// the Format rules.
        /// </summary>
        public void Add(Task t)
        {
            lock (this)
            {
                tasks.Add(t);
                Format();
            }
        }

        public void AddRange(IEnumerable<Task> collection)
        {
            lock (this)
            {
                tasks.AddRange(collection);
                Format();
            }
        }

        /// <summary>
        /// Records tasks[i] in deleted unless that key is already there, marks the task dirty and
        /// removes it. Removing keeps the order, so no Format is needed.
        /// </summary>
        private void Remove(int i)
        {
            int j = 0;
            for (; j < deleted.Count && deleted[j].Key != tasks[i].Key; j++) ;
            if (j >= deleted.Count)
            {
                deleted.Add(tasks[i]);
            }

            tasks[i].Dirty = true;

            tasks.RemoveAt(i);
            dirty = true;
        }

        public bool Remove(Task t)
        {
            lock (this)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].Key == t.Key)
                    {
                        Remove(i--);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The index steps back after each removal, so the shifted task is tested too.
        /// </summary>
        public void RemoveAll(Predicate<Task> match)
        {
            lock (this)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (match(tasks[i]))
                    {
                        Remove(i--);
                    }
                }
            }
        }

        /// <summary>
        /// Sorted keys allow a binary search per task. A null or empty collection does nothing.
        /// </summary>
        public void RemoveRange(ICollection<Task> collection)
        {
            if (collection != null && collection.Count > 0)
            {
                List<TaskKey> keys = new List<TaskKey>(collection.Count);
                foreach (Task t in collection)
                {
                    keys.Add(t.Key);
                }
                keys.Sort();
                lock (this)
                {
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        int s = keys.BinarySearch(tasks[i].Key);
                        if (s >= 0)
                        {
                            Remove(i--);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Format runs afterwards because the action may change what the sort compares.
        /// </summary>
        public void ForEach(Action<Task> action)
        {
            lock (this)
            {
                tasks.ForEach(action);
                Format();
            }
        }

        /// <summary>
        /// Puts b into a's slot: b takes a's Container and Key, the old entry gets b as Current,
        /// and Format re-sorts. Throws when both tasks have the same container. Nothing happens
        /// when a is found neither by reference nor by Key.
        /// </summary>
        public void Replace(Task a, Task b)
        {
            lock (this)
            {
                if (a.Container == b.Container)
                {
                    throw new NotSupportedException("The two tasks to replace are in the same container");
                }

                int i = tasks.IndexOf(a);
                if (i == -1)
                {
                    i = 0;
                    for (; i < tasks.Count && tasks[i].Key != a.Key; i++) ;
                }
                if (i >= 0 && i < tasks.Count)
                {
                    b.Container = a.Container;
                    b.Key = a.Key;
                    tasks[i].Current = b;
                    tasks[i] = b;
                    Format();
                }
            }
        }

        /// <summary>
        /// Removes the first deleted entry with t's key and reports whether one was found.
        /// </summary>
        public bool Undelete(Task t)
        {
            lock (this)
            {
                int i = 0;
                for (; i < deleted.Count && deleted[i].Key != t.Key; i++) ;
                if (i < deleted.Count)
                {
                    t = deleted[i];
                    deleted.RemoveAt(i);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void Restore(Task t)
        {
            if (Undelete(t))
            {
                // Add takes the same lock again; Monitor locks are reentrant.
                lock (this)
                {
                    Add(t);
                }
            }
        }


        /// <summary>
        /// Passes the change upward; without a container nothing happens.
        /// </summary>
        public void NotifyChange(Task t)
        {
            if (container != null)
            {
                container.NotifyChange(t);
            }
        }

        /// <summary>
        /// The last element, which is the smallest by CompareTo; Last is tasks[0], the greatest. On
        /// an empty list Start and End fall back to Now.Time.
        /// </summary>
        public Task First
        {
            get
            {
                if (tasks.Count > 0)
                {
                    return tasks[tasks.Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        public Task Last
        {
            get
            {
                if (tasks.Count > 0)
                {
                    return tasks[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public DateTime Start
        {
            get
            {
                if (tasks.Count > 0)
                {
                    return First.Time;
                }
                else
                {
                    return Now.Time;
                }
            }
        }

        public DateTime End
        {
            get
            {
                if (tasks.Count > 0)
                {
                    return Last.Time;
                }
                else
                {
                    return Now.Time;
                }
            }
        }

        /// <summary>
        /// Returns the internal list, not a copy.
        /// </summary>
        public ICollection<Task> DeletedTasks
        {
            get
            {
                return deleted;
            }
        }

        /// <summary>
        /// Merges other into this list under this list's lock. It first deletes in other every task
        /// this list has deleted, which changes other. It then adds tasks with new keys and
        /// replaces a local task only when other's copy has a strictly later Modified; on equal
        /// times the local task stays. Finally it deletes here whatever other has deleted. Two
        /// local tasks with the same key make SortedList.Add throw ArgumentException.
        /// </summary>
        public void Combine(TaskList other)
        {
            lock (this)
            {
                other.RemoveRange(deleted);
                SortedList<TaskKey, Task> localSorted = new SortedList<TaskKey, Task>();
                foreach (Task t in this.tasks)
                {
                    localSorted.Add(t.Key, t);
                }
                foreach (Task t in other.tasks)
                {
                    if (!localSorted.ContainsKey(t.Key))
                    {
                        this.Add(t);
                    }
                    else
                    {
                        Task old = localSorted[t.Key];
                        if (old.Modified < t.Modified)
                        {
                            Replace(old, t);
                        }
                    }
                }
                RemoveRange(other.deleted);
            }
        }
    }
}
