/*
 * Helpers for the tests: temporary folders, a tray-mode model on a folder as the program makes it,
 * and a background closer that shuts every modal dialog (message boxes, LoginForm) so that no test
 * hangs under Xvfb, keeping the texts it saw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmeDor.GroupTasks.Tests {
  public static class Support {
    static Thread closer;
    static readonly List<string> texts = new List<string>();

    // Waits until the file events that earlier tests left queued on the thread pool have started,
    // since each holds a pool thread for about 1.9 s (the reload's pause and the alert reset's) and
    // the pool adds threads slowly, so a test's own events would wait behind them. Then it starts
    // the dialog closer once and forgets the texts seen so far.
    public static void Init() {
      ManualResetEvent started = new ManualResetEvent(false);
      ThreadPool.QueueUserWorkItem(state => started.Set());
      started.WaitOne(60000);
      lock(texts) {
        texts.Clear();
        if(closer == null) {
          closer = new Thread(CloseDialogs);
          closer.IsBackground = true;
          closer.Start();
        }
      }
    }

    // The texts of the dialogs closed since Init, joined.
    public static string DialogTexts {
      get { lock(texts) { return string.Join("\n", texts); } }
    }

    static void CloseDialogs() {
      while(true) {
        Thread.Sleep(200);
        Form[] forms;
        try {
          forms = new Form[Application.OpenForms.Count];
          ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
        }
        catch(Exception) {
          continue;
        }
        foreach(Form f in forms) {
          if(f == null || !f.Modal || !f.IsHandleCreated) {
            continue;
          }
          lock(texts) {
            texts.Add(f.Text);
            for(Type t = f.GetType(); t != typeof(Form); t = t.BaseType) {
              foreach(FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic |
                BindingFlags.Public | BindingFlags.DeclaredOnly)) {
                if(fi.FieldType == typeof(string)) {
                  texts.Add((string)fi.GetValue(f));
                }
              }
            }
          }
          try {
            f.BeginInvoke(new MethodInvoker(f.Close));
          }
          catch(Exception) {
          }
        }
      }
    }

    public static string TempFolder() {
      string path = Path.Combine(Path.GetTempPath(), "grouptasks-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(path);
      return path;
    }

    // Saves the folder in the personal settings, then makes the tray-mode model that reads them.
    public static TaskModel TrayModel(string folder) {
      TaskModel settings = new TaskModel();
      settings.Options.Path = folder;
      settings.Options.Save();
      return new TaskModel(new TaskModel.NotifyIcon());
    }

    public static T Field<T>(object o, string name) {
      return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic |
        BindingFlags.Public).GetValue(o);
    }

    public static void Call(object o, string name, params object[] args) {
      o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic |
        BindingFlags.Public).Invoke(o, args);
    }
  }
}
