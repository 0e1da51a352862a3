using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Eine Liste von <see cref="Task"/>n, automatisch nach Jahren sortiert. Diese Klasse ist an die von 
    /// <see cref="System.Collections.Generic.List{Task}"/> angelehnt, jedoch mit dem Unterschied, dass die <see cref="Task"/>n
    /// nach ihrer Zeit sortiert in mehreren <see cref="TaskFile"/>s gespeichert werden. 
    /// </summary>
    public class TaskPool : ITaskList, ICollection<Task>
    {
        /// <summary>
        /// Eine <see cref="TaskFile"/> die die <see cref="Task"/>n für ein Jahr enthält.
        /// </summary>
        public class File : TaskFile
        {
            /// <summary>
            /// Für welches Jahr diese <see cref="TaskFile"/> ist.
            /// </summary>
            public int Year;

            /// <summary>
            /// Erstellt.
            /// </summary>
            /// <param name="container">der Container der <see cref="TaskPool"/> in der diese <see cref="TaskFile"/> enthalten ist</param>
            /// <param name="filename">der Dateiname von dem die <see cref="TaskFile"/> geladen wird</param>
            /// <param name="year">für welches Jahr</param>
            public File(TaskPool container, string filename, int year)
                : base(container, filename)
            {
                Year = year;
            }

            /// <summary>
            /// Erstellt.
            /// </summary>
            /// <param name="container">der Container der <see cref="TaskPool"/> in der diese <see cref="TaskFile"/> enthalten ist</param>
            /// <param name="year">für welches Jahr</param>
            public File(TaskPool container, int year)
                : base(container, Filename(container, year))
            {
                Year = year;
            }

            /// <summary>
            /// Liefert den Dateinamen für die <see cref="TaskFile"/> des angegebenen Jahres in der angegebenen <see cref="TaskPool"/>.
            /// </summary>
            /// <param name="pool">die <see cref="TaskPool"/></param>
            /// <param name="year">das Jahr</param>
            public static string Filename(TaskPool pool, int year)
            {
                return System.IO.Path.Combine(pool.Path, Resources.TaskFileNamePrefix + " " + year.ToString() + Resources.FileNameExtension);
            }

            /// <summary>
            /// Liefert den Dateinamen dieser <see cref="TaskFile"/>.
            /// </summary>
            /// <returns>der Dateiname</returns>
            public string Filename()
            {
                return base.Filename;
            }

            /// <summary>
            /// Räumt auf, d.h. es werden alle <see cref="Task"/>n die in eine andere <see cref="TaskFile"/>
            /// gehören dorthin verschoben und dort gespeichert.
            /// </summary>
            public void Cleanup()
            {
                while (First != null && Start.Year < Year)
                {
                    if (!Loaded) Load();
                    Task t = First;
                    Remove(t);
                    Container.Add(t);
                    t.Flush();
                }
                while (Last != null && End.Year > Year)
                {
                    if (!Loaded) Load();
                    Task t = Last;
                    Remove(t);
                    Container.Add(t);
                    t.Flush();
                }
            }

            /// <summary>
            /// Speichert die aktuellen <see cref="Task"/>n.
            /// </summary>
            public override void Flush()
            {
                Cleanup();
                base.Flush();
            }
        }

        private ITaskList container;
        private SortedDictionary<int, File> files;
        private Timer DailyRefresh;
        private Timer FreeResources;

        private bool dirty;

        private string path;

        /// <summary>
        /// Initialisiert.
        /// </summary>
        /// <param name="container">der <see cref="ITaskList"/> Container, z.B. die <see cref="TaskModel"/></param>
        /// <param name="path">der Pfad zu den <see cref="TaskFileHeader"/>n die geladen werden.</param>
        public TaskPool(ITaskList container, string path)
        {
            this.container = container;
            Reset(path);
            DailyRefresh = new Timer(new TimerCallback(Refresh), null, Time.OneDay, Time.OneDay);
        }

        /// <summary>
        /// (Neu) Initialisieren.
        /// </summary>
        /// <param name="path">der Pfad zu den <see cref="TaskFileHeader"/>n die geladen werden sollen.</param>
        public void Reset(string path)
        {
            if (this.path != path)
            {
                this.path = path;
                files = new SortedDictionary<int, File>();
            }
            Refresh();
            CreateBackup();
        }

        /// <summary>
        /// Der Pfad zu den zu ladenden <see cref=" TaskFileHeader"/>n.
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                Reset(value);
            }
        }

        /// <summary>
        /// Der <see cref="ITaskList"/> Container.
        /// </summary>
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
        /// Liefert die <see cref="Model"/> an der diese <see cref="TaskPool"/> angeschlössen ist.
        /// </summary>
        public TaskModel Model
        {
            get
            {
                return container != null ? container.Model : null;
            }
        }

        private File CreateFile(string filename)
        {
            string num = System.IO.Path.GetFileNameWithoutExtension(filename);
            if (num.Contains(Resources.TaskFileNamePrefix))
            {
                num = num.Replace(Resources.TaskFileNamePrefix, "").Trim();
                int year;
                if (Int32.TryParse(num, out year))
                {
                    if (!files.ContainsKey(year))
                    {
                        if (filename == File.Filename(this, year))
                        {
                            File file = new File(this, year);
                            files[year] = file;
                            return file;
                        }
                    }                    
                    else 
                        return files[year];
                }
            }
            return null;
        }

        private File CreateFile(int year)
        {
            File file = new File(this, year);
            files[year] = file;
            return file;
        }

        /// <summary>
        /// Liefert die Jahre für die dieser <see cref="TaskPool"/> am Pfad <see cref="Path"/> <see cref="TaskFile"/>s kennt.
        /// </summary>
        public List<int> Years
        {
            get
            {
                return new List<int>(files.Keys);
            }
        }

        /// <summary>
        /// Liefert die <see cref="TaskFile"/>s dieser <see cref="TaskPool"/>.
        /// </summary>
        public SortedDictionary<int, File> Files
        {
            get
            {
                return files;
            }
        }

        /// <summary>
        /// Aktualisiert die <see cref="TaskFile"/>s am Pfad <see cref="Path"/>. Falls sich dazu Jahre in diesem
        /// <see cref="TaskPool"/> hinzufügen/entfernen werden die dementsprechenden 
        /// <see cref="File"/>s erstellt/gelöscht.
        /// </summary>
        public void Refresh()
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo info = new DirectoryInfo(path);
                FileInfo[] infos = info.GetFiles("*" + Resources.FileNameExtension);
                foreach (FileInfo fi in infos)
                {
                    CreateFile(fi.FullName);
                }
                foreach (File file in files.Values)
                {
                    file.Refresh();
                }
                // Cleanup may add the file of a new year, so a copy of the files is walked.
                foreach (File file in new List<File>(files.Values))
                {
                    file.Cleanup();
                }
            }
        }

        private void Refresh(object sender)
        {
            Refresh();
        }

        /// <summary>
        /// Liefert die <see cref="Task"/>n gemäß des angegebenen <see cref="ViewMode"/>.
        /// </summary>
        /// <param name="mode">der <see cref="ViewMode">Modus</see> der die <see cref="Task"/>n einschränkt</param>
        /// <returns>ein <see cref="List{Task}"/> der gefundenen <see cref="Task"/>n</returns>
        public List<Task> View(ViewMode mode)
        {
            List<int> years = new List<int>(files.Keys);
            if (mode == ViewMode.Recent || mode == ViewMode.All)
                years.Reverse();
            List<Task> tasks = new List<Task>();
            foreach (int year in years)
            {
                tasks.AddRange(files[year].View(mode));
            }
            if (mode == ViewMode.All) ScheduleFree();
            return tasks;
        }

        /// <summary>
        /// Liefert den <see cref="TaskPoolEnumerator{T}"/> über alle in den <see cref="Files"/> gespeicherten Tasks.
        /// </summary>
        /// <returns>der <see cref="IEnumerator"/></returns>
        /// <seealso cref="System.Collections.Generic.IEnumerable{Task}"/>
        public IEnumerator<Task> GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }

        /// <summary>
        /// Liefert einen <see cref="TaskPoolEnumerator{T}"/> über alle in den <see cref="Files"/> gespeicherten Tasks.
        /// </summary>
        /// <returns>der <see cref="IEnumerator"/></returns>
        /// <seealso cref="System.Collections.IEnumerable"/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }

        /// <summary>
        /// Speichert alle <see cref="TaskList"/>en am Pfad <see cref="Path"/>.
        /// </summary>
        public void Flush()
        {
            // Years is a copy, as a file's Cleanup may add the file of a new year.
            foreach (int year in Years)
            {
                files[year].Flush();
            }
        }

        /// <summary>
        /// Erstellt eine tägliche Sicherungskopie der <see cref="TaskFile"/>en einem Unterverzeichnis des Hauptverzeichnisses.
        /// </summary>
        public void CreateBackup()
        {
            try
            {
                string bakpath = System.IO.Path.Combine(path, Resources.BackupFolder);
                DirectoryInfo bakinfo = new DirectoryInfo(bakpath);
                bool created = bakinfo.Exists == false;
                if (created)
                {
                    Directory.CreateDirectory(bakpath);
                    bakinfo = new DirectoryInfo(bakpath);
                }
                if (created || DateTime.Now - bakinfo.LastWriteTime > Time.OneDay)
                {
                    DirectoryInfo info = new DirectoryInfo(path);
                    FileInfo[] infos = info.GetFiles("*" + Resources.FileNameExtension);
                    foreach (FileInfo fi in infos)
                    {
                        System.IO.File.Copy(fi.FullName, System.IO.Path.Combine(bakpath, fi.Name), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Model.Error(Resources.BackupError + " " + ex.Message);
            }
        }

        private void ScheduleFree()
        {
            if (FreeResources != null) FreeResources.Dispose();
            FreeResources = new Timer(new TimerCallback(Free), null, new TimeSpan(0, 5, 0), Time.Infinite);
        }

        /// <summary>
        /// Speichert die aktuellen <see cref="Task"/>n.
        /// </summary>
        public void Free()
        {
            // Years is a copy, as a file's Cleanup may add the file of a new year.
            foreach (int year in Years)
            {
                files[year].Free();
            }
        }

        /// <summary>
        /// Speichert die aktuellen <see cref="Task"/>n.
        /// </summary>
        public void Free(object sender)
        {
            Free();
        }

        /// <summary>
        /// Wenn <code>true</code> gibt es ungespeicherte Änderungen.
        /// Wenn false muss nichts gespeichert werden.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
                if (Container != null) container.Dirty = value;
            }
        }

        /// <summary>
        /// Liefert den Wert der angibt ob eine <see cref="TaskFile"/> in diese Liste korrupt ist.
        /// </summary>
        /// <value><c>true</c> wenn mindestens eine korrupt ist, <c>false</c> sonst</value>
        public bool Corrupt
        {
            get
            {
                bool corrupt = false;
                foreach (File file in files.Values)
                {
                    corrupt |= file.Corrupt;
                }
                return corrupt;
            }
        }

        /// <summary>
        /// Liefert die Anzahl der <see cref="TaskFile"/>n in dieser <see cref="TaskPool"/>.
        /// </summary>
        /// <value>die Anzahl</value>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (int year in files.Keys)
                    count += files[year].Count;
                return count;
            }
        }

        /// <summary>
        /// Testet ob die angegebene <see cref="Task"/> seinem Eintrag in <see cref="TaskList.ByTime"/> ein Schlüßel
        /// und <see cref="TaskList.ByKey"/> als Schlüßel zugeordnet ist.
        /// </summary>
        /// <param name="t">die zu testende Task</param>
        /// <returns>true wenn beide Einträge existiere</returns>
        public bool Contains(Task t)
        {
            if (!files.ContainsKey(t.Time.Year)) return false;
            return files[t.Time.Year].Contains(t);
        }

        /// <summary>
        /// Testet ob ein Eintrag für eine <see cref="Task"/> mit dieser Zeit und Beschreibung in <see cref="TaskList.ByTime"/> existiert.
        /// </summary>
        /// <param name="time">Zeit der Task</param>
        /// <param name="description">Beschreibung der Task</param>
        /// <returns>true wenn der Eintrag in <see cref="TaskList.ByTime"/> existiert</returns>
        public bool Contains(DateTime time, string description)
        {
            if (!files.ContainsKey(time.Year)) return false;
            return files[time.Year].Contains(time, description);
        }

        /// <summary>
        /// Diese Methode liefert immer <c>false</c>.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Kopiert die <see cref="Task"/>n aller <see cref="TaskFile"/>en dieser <see cref="TaskPool"/> 
        /// in <see cref="TaskList.ByTime"/> in einen untyisierten Array.
        /// </summary>
        /// <param name="array">der Array in den die <see cref="Task"/>n kopiert werden sollen</param>
        /// <param name="index">die Stelle im Array</param>
        public void CopyTo(Task[] array, int index)
        {
            View(ViewMode.All).CopyTo(array, index);
        }

        /// <summary>
        /// Entfernt alle Einträge aus der <see cref="TaskFile"/>.
        /// </summary>
        public void Clear()
        {
            foreach (int year in files.Keys)
            {
                files[year].Clear();
            }
            dirty = true;
        }

        /// <summary>
        /// Fügt die angegebene <see cref="Task"/> in die korrekte <see cref="TaskFile"/> ein.
        /// Die <see cref="TaskFile"/> wird erstellt wenn sie noch nicht existieren sollte.
        /// </summary>
        /// <param name="t">die einzufügende <see cref="Task"/></param>
        /// <seealso cref="System.Collections.Generic.ICollection{Task}"/>
        public void Add(Task t)
        {
            int year = t.Time.Year;
            if (!files.ContainsKey(year))
                CreateFile(year);
            files[year].Add(t);
        }

        /// <summary>
        /// Fügt die in diese angege <see cref="Task"/> ein die in dieser Sammlung enthalten sind.
        /// </summary>
        /// <param name="collection">die Sammlung</param>
        public void AddRange(IEnumerable<Task> collection)
        {
            foreach (Task task in collection)
                Add(task);
        }

        /// <summary>
        /// Sucht die <see cref="Task"/> und entfernt sie.
        /// </summary>
        /// <param name="t">die zu Task</param>
        /// <returns><c>true</c> wenn die <see cref="Task"/> erfolgreich entfernt wurde</returns>
        public bool Remove(Task t)
        {
            if (!files.ContainsKey(t.Time.Year))
                return false;
            ITaskList parent = t.Container;
            if (parent == null)
                return false;
            parent = parent.Container;
            if (parent == null || !files.ContainsValue(parent as TaskPool.File))
                return false;
            return files[t.Time.Year].Remove(t);
        }

        /// <summary>
        /// Löscht alle Elemente, die mit den Vorgaben der angegebenen Prognosefunktion übereinstimmen.
        /// </summary>
        /// <param name="match">die Prognosefunktion</param>
        public void RemoveAll(Predicate<Task> match)
        {
            List<Task> tasks = View(ViewMode.All);
            foreach (Task t in tasks)
            {
                if (match(t))
                    Remove(t);
            }
        }

        /// <summary>
        /// Entfernt alle <see cref="Task"/>n dieser Sammlung, die in der angeggebene Sammlung enthalten sind.
        /// </summary>
        /// <param name="collection">die Sammlung</param>
        public void RemoveRange(ICollection<Task> collection)
        {
            foreach (Task t in collection)
                Remove(t);
        }

        /// <summary>
        /// Fügt die angegebene <see cref="Task"/> wieder ein, d.h. entfernt das <see cref="Task.Deleted"/> Flag dieser
        /// und im Original (falls es existiert) von der Originalen <see cref="TaskList"/>. Beide <see cref="Task"/>s
        /// werden im Original und diesem <see cref="TaskList"/> entfernt und die Kopie von diesem hinzugefügt.
        /// </summary>
        /// <param name="t">die zu restored <see cref="Task"/></param>
        public void Restore(Task t)
        {
            if (t.Container != null && t.Container is TaskList) // Markierung im Original entfernen
            (t.Container as TaskList).Undelete(t);
            Add(t);
        }

        /// <summary>
        /// Führt die angegebene Aktion für jedes Element in dieser Sammlung aus.
        /// </summary>
        /// <param name="action">die auszuführende Aktion</param>
        public void ForEach(Action<Task> action)
        {
            foreach (int year in files.Keys)
            {
                files[year].ForEach(action);
            }
        }

        /// <summary>
        /// Ersetzt die Task a im der korrekten <see cref="TaskFile"/> mit der Task b.
        /// Dies ist nötig wenn sie das Jahr geändert wurde.
        /// </summary>
        /// <param name="a">die alte Task</param>
        /// <param name="b">die neue Task</param>
        public void Replace(Task a, Task b)
        {
            // In a's place in its file, so that its key is not recorded as deleted.
            if (files.ContainsKey(a.Time.Year))
                files[a.Time.Year].Replace(a, b);
        }

        /// <summary>
        /// Informiert über eine Veränderung an der angegebene <see cref="Task"/>. Sollte dies ein verschobens der 
        /// <see cref="Task"/> in eine andere <see cref="TaskFile"/> (dieser gleichen <see cref="TaskFile"/>) nach sich 
        /// ziehen wird das ausgeführt.
        /// </summary>
        /// <param name="t">die <see cref="Task"/></param>
        public void NotifyChange(Task t)
        {
            if (container != null) container.NotifyChange(t);
            ITaskList parent = t.Container;
            while (parent != null && !(parent is File))
                parent = parent.Container;
            if (parent == null) return;
            File file = parent as File;
            if (files.ContainsValue(file) &&
                (!files.ContainsKey(t.Time.Year) || files[t.Time.Year] != file))
            {
                file.Remove(t);
                file.Flush();
                Add(t);
            }
        }
    }
}
