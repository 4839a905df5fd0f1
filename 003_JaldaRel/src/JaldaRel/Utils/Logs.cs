/*
 * Appends timestamped lines to a single log file in a per-user application data folder, under a
 * lock so callers in this process do not interleave. When the file passes its size limit, it is
 * renamed with a UTC stamp. A background task then deletes all but the newest renamed file. Path
 * and FullName are built lazily and cached, and a failed write is shown in a message box instead
 * of being thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JaldaRel.Utils
{
  static public class Logs
  {
    private static string _rootDirectory = @"braveBex\OutlookFolderBackup";
    static private object _lock = new object();

    static string _logFileFullName = null;
    static string _logFilePath = null;

    static private string _logFileName = "FullLogs.log";
    /// <summary>
    /// 1048576 bytes is 1 MiB. Rotation happens on the first Log after the file exceeds this, so
    /// the file ends a little larger than the limit.
    /// </summary>
    static private readonly long _maxLogFileSize = 1048576;
    static private string Combine(string path1, string path2)
    {
      return System.IO.Path.Combine(path1, path2);
    }

    static public string Path
    {
      get
      {
        // The folder is built, and created if absent, on the first read only; later reads return
        // the cached value.
        if (_logFilePath == null)
        {
          _logFilePath = Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),_rootDirectory);

          if (!System.IO.Directory.Exists(_logFilePath))
          {
            System.IO.Directory.CreateDirectory(_logFilePath);
          }
        }

        return _logFilePath;
      }
      set
      {
        string path = value;
        // An empty value clears both cached values, so the next read rebuilds the default folder.
        if (string.IsNullOrEmpty(path))
        {
          _logFilePath = null;
          _logFileFullName = null;
          return;
        }

        _logFilePath = path;
        if (!System.IO.Directory.Exists(_logFilePath))
        {
          System.IO.Directory.CreateDirectory(_logFilePath);
        }

        // Refreshes the full name only if one is already cached; otherwise FullName builds it from
        // the new path on its next read.
        if (_logFileFullName != null)
        {
          _logFileFullName = Combine(_logFilePath, _logFileName);
        }
      }
    }


    static private string FullName
    {
      get
      {
        if (_logFileFullName == null)
        {
          _logFileFullName = Combine(Path, _logFileName);
        }

        return _logFileFullName;
      }
    }

    /// <summary>
    /// Collects all lines into one string so they share a single timestamp and go in with one
    /// append.
    /// </summary>
    static public void StartupLog()
    {
      StringBuilder startUpLog = new StringBuilder();

      startUpLog.AppendFormat("Startup: {0}",Environment.NewLine);

      Version ver = Assembly.GetExecutingAssembly().GetName().Version;
      startUpLog.AppendFormat("Lib version: {0}{1}", ver.ToString(), Environment.NewLine);

      startUpLog.AppendFormat("OS info: {0}{1}", Environment.OSVersion.ToString(), Environment.NewLine);
      startUpLog.AppendFormat("Outlook x64: {0}{1}", Environment.Is64BitProcess ? "yes" : "no", Environment.NewLine);
      startUpLog.AppendFormat("x64 bit: {0}{1}", Environment.Is64BitOperatingSystem ? "yes" : "no", Environment.NewLine);

      Log(startUpLog.ToString());
    }

    static public void Log(Exception ex)
    {
      Log(ex.ToString());
    }

    /// <summary>
    /// Message is a composite format string, so braces in it are format items.
    /// </summary>
    static public void Log(string Message, params object[] args)
    {
      Log(string.Format(Message, args));
    }

    static public void Log(string Message)
    {
      try
      {
        lock (_lock)
        {
          FileInfo fi = new FileInfo(FullName);
          // Rotation and the append share one lock, so no caller in this process appends while the
          // file is being renamed.
          if (fi.Exists && fi.Length > _maxLogFileSize)
          {
            // The rotated name adds _old_ and a fourteen-digit UTC stamp to the full file name.
            File.Move(FullName, string.Format("{0}_old_{1}", FullName, DateTime.UtcNow.ToString("yyyyMMddHHmmss")));
            // Cleanup runs on a task outside the lock, so logging does not wait for the directory
            // scan.
            Task.Factory.StartNew(() => CheckForOldLogFiles());
          }

          File.AppendAllText(FullName, string.Format("{0} => {1}{2}", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), Message, Environment.NewLine));
        }
      }
      catch (Exception ex)
      {
        // The message that failed to write is shown too, so it is not lost.
        MessageBox.Show(string.Format("Cannot write to log file. Message:{0}{1}{0}{0}{2}", Environment.NewLine, Message, ex.ToString()));
      }
    }

    static private void CheckForOldLogFiles()
    {
      try
      {
        DirectoryInfo di = new DirectoryInfo(Path);
        FileInfo[] files = di.GetFiles(_logFileName + "_old*");

        // Sorts in descending order of full name. The fixed-width yyyyMMddHHmmss stamps sort by
        // time as text, so index 0 is the newest rotated file.
        Array.Sort(files, (FileInfo f1, FileInfo f2) =>
        {
          return f1.FullName.CompareTo(f2.FullName) * -1;
        }
        );

        // Starting at 1 keeps exactly one rotated file; any error, such as a file in use, is
        // swallowed.
        for (int i = 1; i < files.Length; i++)
        {
          files[i].Delete();
        }
      }
      catch
      { }
    }
  }
}
