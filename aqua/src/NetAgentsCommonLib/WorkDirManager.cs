using System;
using log4net;

using System.IO;
using aqua.Utils;

namespace NetAgentsCommonLib
{
    /// <summary>
    /// Това е помощен клас за управляване на работна директопия. В тази директория (в отделни папки)
    /// агентите изпълняват задачите си. Класа помага да се изтриват работните папки след зададено време
    /// </summary>
    public class WorkDirManager
    {
        /// <summary>
        /// Това е първоначалната работна директория
        /// </summary>
        private String _TempDir;

        private String _CacheDir;

        /// <summary>
        /// Това е максималният възраст на работната папка - след това време папката ще бъде изтрита
        /// </summary>
        private TimeSpan _MaxWorkDirAge;

        public event EventHandler<ShouldDeleteFolderEventArgs> ShouldDeleteFolder;

        /// <summary>
        /// Помним кога за последен път сме проверили директориите, за да не го правим много често
        /// </summary>
        private DateTime _LastDirectoryCheck = DateTime.MinValue;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_tempDir">Името на първоначалната работна директория</param>
        /// <param name="_maxWorkDirAge">Това е максималния възраст на работните папки през който могар да съществуват. 
        /// Ако искаме да не трият изобщо работините папки трябвые да е TimeSpan.Zero</param>
        public WorkDirManager(string _tempDir, TimeSpan _maxWorkDirAge)
        {
            _TempDir = _tempDir;
            _MaxWorkDirAge = _maxWorkDirAge;
            // The cache folder path is built by plain concatenation, so TryMaintenance skips it
            // only when GetDirectories returns the same exact string; a trailing separator on
            // _tempDir would make the two differ.
            _CacheDir = _TempDir + Path.DirectorySeparatorChar + "cache";
        }

        public string CacheDir
        {
            get
            {
                return _CacheDir;
            }
        }

        /// <summary>
        /// Тази функция се извиква постоянно. Веднъж на 5 минути тази метод претърсва съдържанието на работната директория и изтрива папкие, 
        /// чиято възраст е над максималната възраст, която позволяваме
        /// </summary>
        public void TryMaintenance()
        {
            /// Проверяваме всеки 5 минути
            TimeSpan _interval = new TimeSpan(0, 5, 0);
            // A zero or negative maximum age turns maintenance off completely, so no folder is
            // ever deleted.
            if (_MaxWorkDirAge > TimeSpan.Zero)
            {
                // _LastDirectoryCheck starts at DateTime.MinValue, so the first call always scans;
                // later calls scan at most once every 5 minutes.
                if (DateTime.Now.Subtract(_LastDirectoryCheck) > _interval)
                {
                    // The time is stamped before the scan, so a scan that throws, for example
                    // because _TempDir is missing, is not retried until the interval has passed
                    // again.
                    _LastDirectoryCheck = DateTime.Now;
                    foreach (String _folderPath in Directory.GetDirectories(_TempDir))
                    {
                        if (_folderPath != _CacheDir)
                        {
                            DirectoryInfo _di = new DirectoryInfo(_folderPath);
                            // Age is measured from the folder's last write time, so a folder still
                            // being written to keeps getting younger.
                            if (DateTime.Now.Subtract(_di.LastWriteTime) > _MaxWorkDirAge)
                            {
                                // Handlers can veto the deletion; with no handlers the default of
                                // true deletes the folder.
                                if (OnShouldDeleteFolder(_folderPath))
                                {
                                    try
                                    {
                                        _di.Delete(true);
                                        // The logged age is taken from the creation time, not from
                                        // the last write time the check used, so it can be larger
                                        // than _MaxWorkDirAge.
                                        _Log.InfoFormat("Deleting directory \"{0}\", aged {1}", _folderPath, DateTimeUtils.FormatAsDuration(DateTime.Now.Subtract(_di.CreationTime)));
                                    }
                                    catch (Exception __ex)
                                    {
                                        // A failure on one folder is logged and the loop goes on
                                        // with the rest; the folder is tried again on a later
                                        // scan.
                                        _Log.InfoFormat("Could not delete directory \"{0}\", possibly is is still locked by other process ({1})", _folderPath, __ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every subscriber gets the same args object, so the last handler to set ShouldDelete
        /// decides.
        /// </summary>
        private bool OnShouldDeleteFolder(String _folderPath)
        {
            ShouldDeleteFolderEventArgs _args = new ShouldDeleteFolderEventArgs(_folderPath);
            if (ShouldDeleteFolder != null)
            {
                ShouldDeleteFolder(this, _args);
            }
            return _args.ShouldDelete;
        }

        private static readonly ILog _Log = LogManager.GetLogger(typeof(WorkDirManager));

    }
}
