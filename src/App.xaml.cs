/*
 * Holds application-wide lookup tables and a queue of files waiting to be deleted. A timer drains
 * that queue every ten seconds, and it is drained once more on exit. LoadResources fills the
 * routing-number table from an embedded tab-separated resource, and StartHelp opens the help page
 * in the default browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace JaltaZo
{
    public partial class App : Application
    {
        /// <summary>
        /// Maps the first tab-separated column to the second. Only LoadResources fills it, so it
        /// stays empty until that method is called.
        /// </summary>
        internal static readonly Dictionary<string, string> RoutingNumbers = new Dictionary<string, string>();
        internal static readonly List<string[]> CheckPatterns = new List<string[]>();
        /// <summary>
        /// Paths queued by DeleteFile and removed from the front by DeleteCacheFiles.
        /// </summary>
        internal static readonly List<string> CacheFiles = new List<string>();
        internal Timer Timer;

        public App()
        {
            // The first run comes ten seconds after start, then every ten seconds on a thread-pool
            // thread.
            Timer = new Timer(DeleteCacheFilesCallback, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Timer = null;
            DeleteCacheFiles();
            base.OnExit(e);
        }

        private static void DeleteCacheFilesCallback(object? state = null)
        {
            DeleteCacheFiles();
        }

        private static void DeleteCacheFiles()
        {
            int failures = 0;
            // A pass ends when the queue is empty or after ten failures. A file that keeps failing
            // stays at the head, so later files wait for the next pass.
            while (CacheFiles.Count > 0 && failures < 10)
            {
                try
                {
                    // The lock keeps DeleteFile and a second pass (the timer during the exit
                    // drain) from changing the list under this one.
                    lock (CacheFiles)
                    {
                        if (File.Exists(CacheFiles[0]))
                            File.Delete(CacheFiles[0]);
                        CacheFiles.RemoveAt(0);
                    }
                }
                catch
                {
                    failures++;
                    // Waits one second before retrying the same head file, so one stubborn file
                    // can hold a pass for about ten seconds.
                    Task.Delay(1000).Wait();
                }
            }
        }
        /// <summary>
        /// The path is only queued here; the file is removed by the next timer pass or on exit.
        /// </summary>
        internal static void DeleteFile(string path)
        {
            lock (CacheFiles)
            {
                CacheFiles.Add(path);
            }
        }

        internal static void StartHelp()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://docs.vendor.example/Finance/CheckImageImport.html",
                UseShellExecute = true
            });
        }

        internal static void LoadResources()
        {
            using (Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("JaltaZo.Resources.RoutingNumbers.txt"))
            using (StreamReader reader = new StreamReader(stream))
                while (!reader.EndOfStream)
                {
                    var values = reader.ReadLine().Split("\t");
                    // Each line needs at least two tab-separated fields, and a repeated first
                    // field makes Add throw.
                    RoutingNumbers.Add(values[0], values[1]);
                }
        }
    }
}
