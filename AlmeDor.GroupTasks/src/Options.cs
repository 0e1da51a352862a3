using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Security.Cryptography;
using System.Windows.Forms;
using AlmeDor.GroupTasks.Properties;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

namespace AlmeDor.GroupTasks
{
    /// <summary>
    /// Personal settings notebook. Not used for tasks.
    /// </summary>
    [Serializable]
    public class Options
    {
        public Options(TaskModel model)
        {
            this.model = model;
            RSA.FromXmlString(Key);
            Path = Application.StartupPath;
        }

        /// <summary>
        /// The password of the file management folder. Also identical with the
        /// password that is required to create and enter ProtectedTask tasks.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { PasswordInFile = value; }
        }
        private void CopyFrom(Options opt)
        {
            Path = opt.Path;
            exchangeServer = opt.exchangeServer;

        }
        /// <summary>
        /// The password is stored in a file called 'pwd' within the file management folder.
        /// </summary>
        private string PasswordInFile
        {
            get
            {
                string file = System.IO.Path.Combine(path, "pwd");
                if (File.Exists(file))
                {
                    byte[] data = RSA.Decrypt(File.ReadAllBytes(file), false);
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        using (StreamReader sr = new StreamReader(ms))
                        {
                            password = sr.ReadToEnd();
                        }
                    }
                }
                else
                    password = "";
                return password;
            }
            set
            {
                password = value;
                string file = System.IO.Path.Combine(path, "pwd");
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms))
                    {
                        sw.Write(password);
                        sw.Flush();
                        byte[] buf = RSA.Encrypt(ms.ToArray(), false);
                        File.WriteAllBytes(file, buf);
                    }
                }
            }
        }
        /// <summary>
        /// Searches for *.dll in the 'Plugins' subfolder of the file management
        /// folder. 
        /// Each dll in the folder is loaded into the application domain
        /// and will be searched for a class with a function called 'Main'.
        /// If there is such a static function, it will be executed.
        /// </summary>
        public void LoadPlugins()
        {
            try
            {
                string plugins = System.IO.Path.Combine(path, "Plugins");
                DirectoryInfo d = new DirectoryInfo(plugins);
                try
                {
                    if (!d.Exists)
                        d = Directory.CreateDirectory(plugins);
                }
                catch
                {
                }
                if (d.Exists)
                {
                    FileInfo[] files = d.GetFiles();
                    foreach (FileInfo f in files)
                        if (string.Equals(f.Extension, ".dll", StringComparison.OrdinalIgnoreCase) && !Plugins.Contains(f.Name))
                        {
                            Plugins.Add(f.Name);
                            Assembly a = Assembly.LoadFile(f.FullName);
                            foreach (Type t in a.GetTypes())
                                if (t.IsPublic && t.IsClass)
                                {
                                    MethodInfo m = t.GetMethod("Main");
                                    if (m != null && m.IsStatic && m.IsPublic)
                                        m.Invoke(null, null);
                                }
                        }
                }
            }
            catch (Exception ex)
            {
                model.Message(ex.Message, Resources.LoadPluginsErr, ToolTipIcon.Error);
            }
        }
        /// <summary>
        /// Searches for an alert sound file in the following order:
        /// * alert.wav in the management folder
        /// * alert.wav in the application folder
        /// * ringin.wav within the windows media directory
        /// * tada.wav within the windows mdedia directory
        /// </summary>
        /// <returns>the alert sound file or null if none was found</returns>
        public string GetSoundFile()
        {
            string file = System.IO.Path.Combine(path, "alert.wav");
            if (File.Exists(file))
                return file;
            file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alert.wav");
            if (File.Exists(file))
                return file;
            if (Environment.GetFolderPath(Environment.SpecialFolder.System) == "") return null;
            DirectoryInfo d = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
            d = d.Parent;
            file = System.IO.Path.Combine(d.FullName, "Media");
            file = System.IO.Path.Combine(file, "ringin.wav");
            if (File.Exists(file))
                return file;
            file = System.IO.Path.Combine(d.FullName, "Media");
            file = System.IO.Path.Combine(file, "tada.wav");
            if (File.Exists(file))
                return file;
            return null;
        }

        public string Path
        {
            set
            {
                if (Directory.Exists(value))
                {
                    path = value;
                    soundfile = GetSoundFile();
                    password = PasswordInFile;
                    LoadPlugins();
                    if (model.Options == this)
                        model.Refresh();
                }
                else
                    model.Error(Resources.PathDoesNotExist.Replace("#path", value));
            }
            get { return path; }
        }

        /// <summary>
        /// The file containing the alert sound for due tasks, if found.
        /// </summary>
        [NonSerialized]
        public string soundfile;
        /// <summary>
        /// Folder of task files. The single file of personal settings is
        /// located in the application data folder and named "Settings".
        /// </summary>
        private string path;
        /// <summary>
        /// Server name of the Microsoft Exchange server.
        /// </summary>
        [OptionalField(VersionAdded = 112)]
        private string exchangeServer;

        [NonSerialized]
        private string password;

        /// <summary>
        /// Reference to the system model.
        /// </summary>
        [NonSerialized]
        private TaskModel model;

        /// <summary>
        /// Cryptographical key for decrypting the file management password.
        /// The key pair is stored in 'Key'.
        /// </summary>
        [NonSerialized]
        public static RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

        [NonSerialized]
        private string Key = "<RSAKeyValue><Modulus>0VqikRfQLdstcEZGQaCQqAFFchVPqMsCjTXFs4au0J87AAvvv0RmUr0PKoWI9ZwSzevckJqIwZCpdMSxgnmbS7rHmMO83n8KrrHx5s7llYXlrGmTxtt4/3OXQjcY2/Ko6/Oy9EaK6CRwUiBUk68ZyEdfuF9121d00xpDn/izcQU=</Modulus><Exponent>AQAB</Exponent><P>5/PGsd6+xQ0YVRASF2x6dJivNI+5zu9T2EL7YSou3cCxjZm/GoUBnycSjDqs536Q42ZDncE4WeL06oQHpeMxzQ==</P><Q>5w8U9gP/SCx6/QWs8OxNjgoGFGozFJLjZ806rZPhL3kqtOO++c8lWYk8Qsiv9QFv1K8KNuRk9w2tyWElvM3kGQ==</Q><DP>pSjOnU521gaqAb+ssiMa2rTxZGLGslN1hzLCngAUWO/hPWtxSOfWLMX8jf8lqLxVXKYvlT/E6TQSon4amAM7LQ==</DP><DQ>p70aMXM7a1DnRDJPl2Nk9f2u5jkmtgPg1OV3eLWHX6ht6X4AkWfhLHvlZHI+0vXlEpi0KJ9r8LJcfHprJAKwWQ==</DQ><InverseQ>Rg2fgAk8UGtcxv2HAzagbo0L7oIGaTst2U2Zgx/YTJGqjAwyAKqHZk46KEuvoJyl8geD2PstLOpYf1L8Q4/xBw==</InverseQ><D>M+P3L2drnjIZTR7eAx49PKc0A1bs67WF6GJPonPbmLIe+Z/7yLi3dAKQY8W9cMNCle/EN8NV6kRk/CBUrzZdGzFpDkZ9BlWvss1L0EASXk4OpxpZiAFCFdVPv9+wwaEYqhcOXUGM+MxTR388Vg5VN3V4yHenrfgHg8eb2WL9KoE=</D></RSAKeyValue>";
        /// <summary>
        /// list of already loaded plugins, taken to prevent multiple execution of main
        /// when you switch options pages back and forth
        /// </summary>
        [NonSerialized]
        private static List<string> Plugins = new List<string>();

        public string ExchangeServer
        {
            get { return exchangeServer; }
            set { exchangeServer = value; }
        }
        /// <summary>
        /// Returns the personal settings file within the user's application data folder.
        /// </summary>
        /// <returns></returns>
        private string Filename()
        {
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            fname = System.IO.Path.Combine(fname, "AlmeDor's GroupTasks");
            try
            {
                if (!Directory.Exists(fname))
                    Directory.CreateDirectory(fname);
            }
            catch
            {
                // Directory creation failed. The file handling will also fail, but
                // this is handled somewhere else
            }
            fname = System.IO.Path.Combine(fname, "Settings");
            return fname;
        }
        /// <summary>
        /// Only allows the settings type to be read from the settings file.
        /// </summary>
        private sealed class OptionsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Options).FullName)
                    return typeof(Options);
                throw new SerializationException(typeName);
            }
        }
        /// <summary>
        /// Tries to load personal settings from the default file.
        /// On failure, the previous personal settings are kept or filled
        /// with defaults.
        /// </summary>
        public void Load()
        {
            try
            {
                using (FileStream fs = new FileStream(Filename(), FileMode.Open, FileAccess.Read))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    f.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    f.Binder = new OptionsBinder();
                    Options o = (Options)f.Deserialize(fs);
                    CopyFrom(o);
                    Path = path;
                }
            }
            catch
            {
                CopyFrom(new Options(model));
            }
        }
        /// <summary>
        /// Stores the personal settings in the default file.
        /// </summary>
        public void Save()
        {
            string fname = Filename();
            try
            {
                using (FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    f.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    f.Serialize(fs, this);
                }
            }
            catch
            {
                if (model != null)
                    model.Error(Resources.OptSaveErr.Replace("##dir", System.IO.Path.GetDirectoryName(fname)));
            }
        }
    }
}
