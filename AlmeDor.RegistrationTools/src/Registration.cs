using System;
using System.Windows.Forms;
using System.IO;

namespace AlmeDor.RegistrationTools
{
    public class Registration
    {
        private static string appName = SetAppName(Application.ProductName);
        private static string regpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appName);
        private static string regfile = Path.Combine(regpath, "registration");
        private static string agefile = Path.Combine(regpath, "age");
        private static int appCode;
        private static int maxDays = 31;
        private static string code = "";
        private static int idum = System.Environment.TickCount;

        private static void SetAppCode()
        {
            appCode = 777;
            char[] cs = appName.ToCharArray();
            for (int i = 0; i < cs.Length; i++)
            {
                appCode += cs[i];
            }
            appCode *= 2;
        }

        private static string SetAppName(String name)
        {
            name = name.Trim();
            int i = name.Length - 1;
            for (; i > 0 && (Char.IsDigit(name[i]) || name[i] == '.'); i--)
                ;
            if (i > 0 && i < name.Length - 1)
            {
                name = name.Substring(0,i+1).Trim();
            }
            return appName = name;
        }

        /// <summary>
        /// The name of the application.  If Application.ProductName is not what you want, then set this.
        /// </summary>
        public static String AppName
        {
            get { return appName; }
            set
            {
                SetAppName(value);
                regpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appName);
                regfile = Path.Combine(regpath, "registration");
                agefile = Path.Combine(regpath, "age");
                SetAppCode();
            }
        }

        /// <summary>
        /// The magical verification number associated with the application.
        /// </summary>
        public static int AppCode
        {
            get { return appCode; }
        }

        /// <summary>
        /// The number of days for which an unregisted copy of the application can run.
        /// </summary>
        public static int MaxDays
        {
            get { return maxDays; }
            set { maxDays = value; }
        }

        /// <summary>
        /// If gettings, returns a valid registration code, if there is one.
        /// If setting, sets the code to be checked.
        /// </summary>
        public static string Code
        {
            get
            {
                IsRegistered();
                return code;
            }
            set { code = value; }
        }
        
        /// <summary>
        /// Returns whether the string is a valid registration code.
        /// </summary>
        public static bool Valid(string registrationcode)
        {
            SetAppCode();
            int regnum = 0;
            try
            {
                regnum = int.Parse(registrationcode);
            }
            catch { return false; }
            return (regnum + 4597) % 147073 == appCode;
        }

        /// <summary>
        /// Tries to register a program.
        /// </summary>
        public static bool Register(string registrationcode)
        {
            if (Valid(registrationcode))
            {
                Directory.CreateDirectory(regpath);
                File.WriteAllText(regfile, registrationcode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether or not the program is registered.
        /// </summary>
        public static bool IsRegistered()
        {
            if (Valid(code))
            {
                return true;
            }
            if (File.Exists(regfile))
            {
                string test = File.ReadAllText(regfile);
                if (Valid(test))
                {
                    code = test;
                    return true;
                }
            }
            return false;
        }

        private static int Day(DateTime t)
        {
            return t.DayOfYear + t.Year * 365;
        }

        /// <summary>
        /// Gets the number of days left for unregistered use.
        /// </summary>
        public static int DaysLeft()
        {
            if (File.Exists(agefile))
            {
                int daysLeft = Day(File.GetCreationTime(agefile)) + MaxDays - Day(DateTime.Now);
                if (daysLeft < 0)
                {
                    daysLeft = 0;
                }
                return daysLeft;
            }
            Directory.CreateDirectory(regpath);
            File.Create(agefile);
            return MaxDays;
        }

        /// <summary>
        /// Returns whether or not the unregistered use period has ended.
        /// </summary>
        public static bool Expired()
        {
            return (!IsRegistered() && ((DaysLeft() == 0)));
        }

        /// <summary>
        /// Returns whether or not a warning should be displayed.
        /// </summary>
        public static bool Warn()
        {
            return (!IsRegistered() && (DaysLeft() <= 7));
        }
        
/* Randon number generation */

        private static float ran0()
        {
            idum = idum ^ 123459876;
            int k = idum / 127773;
            idum = 16807 * (idum - k * 127773) - 2836 * k;
            if (idum < 0)
            {
                idum += Int32.MaxValue;
            }
            float ans = 4.656613e-10f * idum;
            idum = idum ^ 123459876;
            return ans;
        }

        /// <summary>
        /// Generates a registration code.  Mainly for testing purposes.
        /// </summary>
        public static String Generate()
        {
            SetAppCode(); // just for safety's sake
            int regnum = ((int)(ran0() * 777f) + 1) * 147073 + appCode - 4597;
            if (!Valid(regnum.ToString()))
            {
                throw new Exception("Generate produced an invalid code.");
            }
            return regnum.ToString();
        }
        
    }
}
