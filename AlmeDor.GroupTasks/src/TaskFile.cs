using System;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.IO.Compression;
using AlmeDor.GroupTasks.Properties;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Verwaltet die <see cref="Task"/>s die in einer *.jht-Datei gespeichert sind.
    /// </summary>
    public class TaskFile : ITaskList, IDisposable
    {
        /// <summary>
        /// Anzahl der Versuche die Datei zu laden oder speichern
        /// </summary>
        public const int LoadRetries = 3, SaveRetries = 3;

        /// <summary>
        /// Zeit zwischen zwei Iterationen bevor die <see cref="TaskFile"/> geladen oder gespeichert erneut versucht wird.
        /// </summary>
        public const int SleepTime = 250;

        /// <summary>
        /// Wartezeit bevor eine von außen geänderte Datei neu geladen wird.
        /// </summary>
        public const int LoadWaitTime = 500;

        /// <summary>
        /// Stellt einen dem <see cref="FileStream"/> ähnlichen Stream dar, der serialisierbare Objekte liest und schreibt
        /// und diese Serialierung mit gzip (de-)komprimiert.
        /// </summary>
        private class Stream : IDisposable
        {
            private BinaryFormatter formatter;
            private FileStream file;
            private GZipStream zipstream;
            private Mode mode;

            /// <summary>
            /// Modus des <see cref="Stream"/>s.
            /// </summary>
            public enum Mode { Read, Write }

            /// <summary>
            /// Erstellt.
            /// </summary>
            /// <param name="filename">der Datenstrom zu dieser Datei</param>
            /// <param name="mode">der <see cref="Mode">Modus</see></param>
            public Stream(string filename, Mode mode)
            {
                this.mode = mode;
                if (mode == Mode.Read)
                    file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                else
                    file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                if (file != null)
                {
                    formatter = new BinaryFormatter();
                    formatter.Binder = new TaskBinder();
                }
            }

            /// <summary>
            /// Säubert auf.
            /// </summary>
            public void Dispose()
            {
                if (zipstream != null) zipstream.Dispose();
                if (file != null) file.Dispose();
                file = null;
                zipstream = null;
                formatter = null;
            }

            /// <summary>
            /// Entpacken und Packen fals auf ein <see cref="ZipStream"/> gelesen oder geschrieben wird.
            /// </summary>
            public bool Zip
            {
                get
                {
                    return zipstream != null;
                }
                set
                {
                    if (value == true)
                    {
                        CompressionMode compressionmode;
                        if (mode == Mode.Read)
                            compressionmode = CompressionMode.Decompress;
                        else
                            compressionmode = CompressionMode.Compress;
                        zipstream = new GZipStream(file, compressionmode);
                    }
                    else
                    {
                        if (zipstream != null) zipstream.Dispose();
                        zipstream = null;
                    }
                }
            }

            /// <summary>
            /// Gibt an ob die Datei existiert.
            /// </summary>
            public bool Exists
            {
                get
                {
                    return file != null;
                }
            }

            /// <summary>
            /// Serialisiert das angegebene Objekt.
            /// </summary>
            /// <param name="obj">das zu serialisierende Objekt</param>
            public void Serialize(object obj)
            {
                if (zipstream != null)
                    formatter.Serialize(zipstream, obj);
                else
                    formatter.Serialize(file, obj);
            }

            /// <summary>
            /// Deserialisiert ein Objekt.
            /// </summary>
            /// <returns>das deserialisierte obejkt</returns>
            public object Deserialize()
            {
                if (zipstream != null)
                    return formatter.Deserialize(zipstream);
                else
                    return formatter.Deserialize(file);
            }
        }

        /// <summary>
        /// Only allows the program's own types to be read from a task file, with the generic
        /// collections, enums and values that they hold.
        /// </summary>
        private sealed class TaskBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !Allowed(type))
                    throw new SerializationException(typeName);
                return type;
            }

            private static bool Allowed(Type type)
            {
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                foreach (Type argument in type.GetGenericArguments())
                    if (!Allowed(argument))
                        return false;
                return type.Assembly == typeof(Task).Assembly || type.Assembly == typeof(object).Assembly
                    && (type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime)
                        || type.Namespace == "System.Collections.Generic");
            }
        }

        /// <summary>
        /// Der Header einer <see cref="TaskFile"/> der Informationen über die Projekte in der Datei enthält.
        /// </summary>
        [Serializable]
        public class FileHeader : TaskList
        {
            private int count;
            [OptionalField(VersionAdded=107)]
            private int delcount;

            /// <summary>
            /// Initialisiert.
            /// </summary>
            public FileHeader() : base() { }

            /// <summary>
            /// Initialisiert.
            /// </summary>
            /// <param name="file">die <see cref="TaskFile"/>, die der Header beschreibt</param>
            public FileHeader(TaskFile file) : base(file) {  }

            /// <summary>
            /// Liefert die Anzahl der <see cref="Task"/>n in der <see cref="TaskFile"/>.
            /// </summary>
            public int Count
            {
                get { return count; }
            }

            /// <summary>
            /// Liefert Anzahl der gelöschten Tasks in der <see cref="TaskFile"/>.
            /// </summary>
            public int Deleted
            {
                get { return delcount; }
            }

            /// <summary>
            /// Wertet alle <see cref="Task"/>s der <see cref="TaskFile"/> aus und aktualisiert seine Eigenschaften auf dieser Basis.
            /// </summary>
            public void Flush()
            {
                count = Container.Count;
                Reset();
                TaskFile file = (TaskFile)Container;
                delcount = file.Deleted;
                if (count > 0)
                {
                    Task min = file.First.Clone();
                    Task max = file.Last.Clone();
                    min.Key = file.First.Key;
                    max.Key = file.Last.Key;
                    Add(min);
                    Add(max);
                }
            }
        }

        private TaskList tasks;
        private bool loaded;
        private string filename;
        private FileHeader Header;
        private ITaskList container;
        private bool corrupt;
        private FileSystemWatcher watcher;

        /// <summary>
        /// Initialisiert.
        /// </summary>
        /// <param name="container">der <see cref="ITaskList">Container</see></param>
        /// <param name="filename">der Dateiname von dem die <see cref="Task"/>s geladen werden</param>
        /// <exception cref="NotSupportedException">falls der angegebene Dateiname eine falsche Erweiterung hat</exception>
        public TaskFile(ITaskList container, string filename)
        {
            if (Path.GetExtension(filename) != Resources.FileNameExtension)
                throw new NotSupportedException("wrong filename extension");
            this.container = container;
            corrupt = false;
            tasks = new TaskList(this);
            this.filename = filename;
            Header = new FileHeader(this);
            LoadHeader();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(filename),
                Path.GetFileName(filename));
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += new FileSystemEventHandler(FileChanged);
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Räumt auf.
        /// </summary>
        public void Dispose()
        {
            Free();
            watcher.Dispose();
        }

        /// <summary>
        /// Wenn der Wert <see langword="true"/> ist existiert die Datei.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(filename);
            }
        }

        /// <summary>
        /// Wenn der Wert <see langword="true"/> ist wurde die Datei geladen.
        /// </summary>
        public bool Loaded
        {
            get
            {
                return loaded;
            }
        }

        /// <summary>
        /// Wenn der Wert <see langword="true"/> ist war die letzte Operation auf die Datei (laden oder speichern) nicht erfolgreich.
        /// </summary>
        public bool Corrupt
        {
            get
            {
                return corrupt;
            }
        }

        /// <summary>
        /// Der Dateiname.
        /// </summary>
        public virtual string Filename
        {
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Der Container.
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

        private void LoadHeader(Stream f)
        {
            f.Zip = false;
            Header = (FileHeader)f.Deserialize();
            Header.Container = this;
        }

        private void LoadHeader(string filename)
        {
            lock (this)
            {
                using (Stream f = new Stream(filename, Stream.Mode.Read))
                {
                    LoadHeader(f);
                }
            }
        }

        private void LoadHeader()
        {
            if (Exists)
            {
                if (!loaded)
                {
                    int retry;
                    for (retry = 0; retry < LoadRetries; ++retry)
                    {
                        try
                        {
                            LoadHeader(filename);
                        }
                        catch
                        {
                            Thread.Sleep(SleepTime);
                            continue;
                        }
                        break;
                    }
                    if (retry == LoadRetries)
                    {
                        Model.Error(Resources.LoadTasksErr.Replace("#file", filename));
                        corrupt = true;
                    }
                    else
                        corrupt = false;
                    tasks.Clear();
                    tasks.AddRange(Header);                    
                }
            }
            else Header = new FileHeader(this);
        }

        private void LoadBody(Stream f)
        {
            f.Zip = true;
            TaskList list = (TaskList)f.Deserialize();
            list.Container = this;
            // Under the list's lock, so that a change made meanwhile waits for the merge; a change
            // not yet saved stays dirty, so that the next Flush saves it.
            lock (tasks)
            {
                bool dirty = loaded && Dirty;
                if (!loaded)
                {
                    tasks = list;
                    tasks.Format();
                }
                else
                    tasks.Combine(list);
                loaded = true;
                Dirty = dirty;
            }
        }

        private void LoadBody(string filename)
        {
            lock (this)
            {
                using (Stream f = new Stream(filename, Stream.Mode.Read))
                {
                    LoadHeader(f);
                    LoadBody(f);
                }
            }
        }

        /// <summary>
        /// Lädt die <see cref="Task"/>s der Datei.
        /// </summary>
        public void Load()
        {
            if (Exists)
            {
                int retry;
                for (retry = 0; retry < LoadRetries; ++retry)
                {
                    try
                    {
                        LoadBody(filename);
                    }
                    catch
                    {
                        Thread.Sleep(SleepTime);
                        continue;
                    }
                    break;
                }
                if (retry == LoadRetries)
                {
                    corrupt = true;
                    Model.Error(Resources.LoadTasksErr.Replace("#file", filename));
                }
                else
                    corrupt = false;
            }
            else
                loaded = true;
        }


        private void FirstLoad()
        {
            if (!loaded) Load(); 
        }

        private void Save()
        {
            if (Dirty && loaded)
            {
                int retry;
                for (retry = 0; retry < SaveRetries; ++retry)
                {
                    try
                    {
                        lock (this)
                        {
                            Header.Flush();
                            using (Stream f = new Stream(filename, Stream.Mode.Write))
                            {
                                f.Serialize(Header);
                                f.Zip = true;
                                f.Serialize(tasks);
                            }
                            Dirty = false;
                        }
                    }
                    catch
                    {
                        Thread.Sleep(SleepTime);
                        continue;
                    }
                    break;
                }
                if (retry == SaveRetries)
                {
                    corrupt = true;
                    Model.Error(Resources.TasksSaveErr.Replace("##dir", Path.GetDirectoryName(filename)));
                }
                else
                    corrupt = false;
            }
        }

		/// <summary>
		/// Sichert die Daten in der korrespondierenden Datei.
		/// </summary>
		public virtual void Flush()
		{
			Save();
		}
		
		/// <summary>
		/// Zuweißt die Hauptspeicher des unnötigen Ressourcen frei.
		/// </summary>
		public void Free()
        {
            Flush();
            if (loaded)
            {
                loaded = false;
                tasks = new TaskList(this);
                Header = new FileHeader(this);
                LoadHeader();
            }
        }

        /// <summary>
        /// Aktualisiert die <see cref="TaskFile"/> und ihren <see cref="FileHeader">Header</see>.
        /// </summary>
        public void Refresh()
        {
            // Under the file's lock, as a load on demand is, so that a reload on a file-watcher or timer
            // thread does not swap or clear the list between the test of loaded and the reload.
            lock (this)
            {
                if (loaded)
                    Load();
                else
                    LoadHeader();
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn die Datei von außen geändert wird. 
        /// </summary>
        public void FileChanged(object sender, FileSystemEventArgs e)
        {
            Thread.Sleep(LoadWaitTime);
            Refresh();
            if (Model != null)
                Model.FireTasksChanged(this, e);
        }

       
        /// <summary>
        /// Das <see cref="TaskModel"/>, zu dem die aktuelle <see cref="TaskFile"/> gehört.
        /// </summary>
        public TaskModel Model
        {
            get
            {
                return container != null ? container.Model : null;
            }
        }

        /// <summary>
        /// Indiziert ob die Datei geändert wurde und ob sie deshalb gespeichert werden soll.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return tasks.Dirty;
            }
            set
            {
                tasks.Dirty = value;
            }
        }

        /// <summary>
        /// Liefert die Anzahl der <see cref="Task"/>n dieser <see cref="TaskFile">Datei</see> ohne laden.
        /// </summary>
        public int Count
        {
            get
            {
                if (!loaded)
                    return Header.Count;
                return tasks.Count;
            }
        }

        /// <summary>
        /// Liefert die Anzahl der gelöschten <see cref="Task"/>n ohne laden.
        /// </summary>
        public int Deleted
        {
            get
            {
                if (!loaded)
                    return Header.Deleted;
                return tasks.DeletedTasks.Count;
            }
        }

        /// <summary>
        /// Liefert die <see cref="Task"/>n gemäß des angegebenen <see cref="ViewMode">Modus</see>.
        /// </summary>
        /// <param name="mode">der <see cref="ViewMode">Modus</see> der die <see cref="Task"/>n einschränkt</param>
        /// <returns>ein <see cref="List{Task}"/> der gefundenen <see cref="Task"/>n</returns>
        public List<Task> View(ViewMode mode)
        {
            if (!loaded)
            {
                if (mode == ViewMode.Deleted || Header.View(mode).Count > 0)
                    Load();
            }
            return tasks.View(mode);
        }

        /// <summary>
        /// Benachrichtigt den Container der <see cref="TaskList"/> über Änderungen.
        /// </summary>
        /// <param name="t">die Task die geändert wird</param>
        public void NotifyChange(Task t)
        {
            if (container != null)
                container.NotifyChange(t);
        }

        #region ICollection<Task> Implementation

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
        /// Kopiert die Tasks aus der <see cref="TaskList.ByTime"/> Tabelle in einen untypisierten Array.
        /// </summary>
        /// <param name="array">der Array in den die Tasks kopiert werden sollen</param>
        /// <param name="index">die Stelle im Array</param>
        public void CopyTo(Task[] array, int index)
        {
            FirstLoad();
            tasks.CopyTo(array, index);
        }

        /// <summary>
        /// Schließt die Datei und löscht die Daten, so dass die Datei das nächste Mal neu geladen wird.
        /// </summary>
        public void Reset()
        {
            tasks.Reset();
            Header = new FileHeader(this);
            loaded = true;
        }

        /// <summary>
        /// Entfernt alle Einträge aus der <see cref="TaskFile"/>.
        /// </summary>
        public void Clear()
        {
            FirstLoad();
            tasks.Clear();
        }

        /// <summary>
        /// Testet ob die angegebene <see cref="Task"/> seinem Eintrag in <see cref="TaskList.ByTime"/> ein Schlüßel
        /// und <see cref="TaskList.ByKey"/> als Schlüßel zugeordnet ist.
        /// </summary>
        /// <param name="t">die zu testende Task</param>
        /// <returns>true wenn beide Einträge existiere</returns>
        public bool Contains(Task t)
        {
            FirstLoad();
            return tasks.Contains(t);
        }

        /// <summary>
        /// Testet ob ein Eintrag für eine <see cref="Task"/> mit dieser Zeit und Beschreibung in <see cref="TaskList.ByTime"/> existiert.
        /// </summary>
        /// <param name="time">Zeit der Task</param>
        /// <param name="description">Beschreibung der Task</param>
        /// <returns>true wenn der Eintrag in <see cref="TaskList.ByTime"/> existiert</returns>
        public bool Contains(DateTime time, string description)
        {
            FirstLoad();
            return tasks.Contains(time, description);
        }

        /// <summary>
        /// Fügt die angegebene <see cref="Task"/> in die <see cref="TaskList.ByTime"/> Tabelle mit dem Schlüssel <see cref="Task.Time"/>
        /// und die <see cref="TaskList.ByKey"/> Tabelle mit dem Schlüssel <see cref="Task.Key"/> und <see cref="Task.Description"/>.
        /// Die <see cref="Task"/> muss noch nicht in einer der beiden Tabellen eingetragen sein.
        /// </summary>
        /// <param name="t">die einzufügende <see cref="Task"/></param>
        public void Add(Task t)
        {
            FirstLoad();
            tasks.Add(t);
        }

        /// <summary>
        /// Fügt die in diese <see cref="TaskList"/> ein die in dieser Sammlung enthalten sind.
        /// </summary>
        /// <param name="collection">die Sammlung</param>
        public void AddRange(IEnumerable<Task> collection)
        {
            FirstLoad();
            tasks.AddRange(collection);
        }

        /// <summary>
        /// Sucht die <see cref="Task"/> und entfernt sie durch den Aufruf von <see cref="TaskList.Remove(Task)"/>.
        /// </summary>
        /// <param name="t">die zu Task</param>
        /// <returns><c>true</c> wenn die <see cref="Task"/> erfolgreich entfernt wurde</returns>
        /// <seealso cref="TaskList.Remove(Task)"/>
        public bool Remove(Task t)
        {
            FirstLoad();
            return tasks.Remove(t);
        }

        /// <summary>
        /// Löscht alle Elemente, die mit den Vorgaben der angegebenen Prognosefunktion übereinstimmen.
        /// </summary>
        /// <param name="match">die Prognosefunktion</param>
        public void RemoveAll(Predicate<Task> match)
        {
            FirstLoad();
            tasks.RemoveAll(match);
        }

        /// <summary>
        /// Entfernt alle Tasks dieser Sammlung, die in der angeggebene Sammlung enthalten sind.
        /// </summary>
        /// <param name="collection">die Sammlung</param>
        public void RemoveRange(ICollection<Task> collection)
        {
            FirstLoad();
            tasks.RemoveRange(collection);
        }

        /// <summary>
        /// Ersetzt die angegebene <see cref="Task"/> a durch eine andere Task b.
        /// Dazu wird a in dieser Datei durch b ersetzt und in der aktuellen (evtl. andere) Datei entfernt.
        /// </summary>
        /// <param name="a">die alte Task</param>
        /// <param name="b">die neue Task</param>
        /// <see cref="Task.Current"/>
        public void Replace(Task a, Task b)
        {
            FirstLoad();
            tasks.Replace(a, b);
        }

        /// <summary>
        /// Fügt die angegebene <see cref="Task"/> wieder ein, d.h. entfernt das <see cref="Task.Deleted"/> Flag dieser
        /// und im Original (falls es existiert) von der Originalen <see cref="TaskList"/>. Beide <see cref="Task"/>s
        /// werden im Original und diesem <see cref="TaskList"/> entfernt und die Kopie von diesem hinzugefügt.
        /// </summary>
        /// <param name="a">die zu restored <see cref="Task"/></param>
        public void Restore(Task a)
        {
            FirstLoad();
            tasks.Restore(a);
        }

        /// <summary>
        /// Führt die angegebene Aktion für jedes Element in dieser Sammlung aus.
        /// </summary>
        /// <param name="action">die auszuführende Aktion</param>
        public void ForEach(Action<Task> action)
        {
            lock (this)
            {
                FirstLoad();
                tasks.ForEach(action);
            }
        }

        /// <summary>
        /// Liefert einen <see cref="TaskEnumerator{T}"/> über die <see cref="View(ViewMode)">angezeigten Tasks</see>.
        /// </summary>
        /// <returns>der Enumerator</returns>
        /// <seealso cref="System.Collections.Generic.IEnumerable{Task}"/>
        public IEnumerator<Task> GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }

        /// <summary>
        /// Liefert einen <see cref="TaskEnumerator{T}"/> über die <see cref="View(ViewMode)">angezeigten Tasks</see>.
        /// </summary>
        /// <returns>der Enumerator</returns>
        /// <seealso cref="System.Collections.IEnumerable"/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return View(ViewMode.All).GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Die erste <see cref="Task"/> dieser <see cref="TaskFile"/>.
        /// </summary>
        public Task First
        {
            get
            {
                return loaded ? tasks.First : Header.First;
            }
        }

        /// <summary>
        /// Die letzte<see cref="Task"/> dieser <see cref="TaskFile"/>.
        /// </summary>
        public Task Last
        {
            get
            {
                return loaded ? tasks.Last : Header.Last;
            }
        }

        /// <summary>
        /// Der Start dieser <see cref="TaskFile"/> d.h. die Zeit der Task deren Zeit <see cref="Task.Begin"/> ist, mit dem
        /// kleinsten Wert.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return loaded ? tasks.Start : Header.Start;
            }
        }

        /// <summary>
        /// Das Ende dieser <see cref="TaskFile"/> d.h. die Zeit der Task deren Zeit <see cref="Task.End"/> ist, mit dem
        /// kleinsten Wert.
        /// </summary>
        public DateTime End
        {
            get
            {
                return loaded ? tasks.End : Header.End;
            }
        }
    }
}
