/*
 * Watches a single file for last-write changes and re-raises them as a Changed event with this
 * object as sender; Dispose detaches the handler and releases the underlying watcher.
 */
using System;
using System.IO;

namespace SeldaVik.Core.IO
{
	public class FileWatcher: IDisposable
	{
        FileSystemWatcher watcher;
        public event EventHandler Changed;
        public object Tag;

        public FileWatcher(string path) {
            // Splitting the path into directory and file name makes the watcher filter match only
            // that file in that folder, not in subfolders.
            watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
            
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.IncludeSubdirectories = false;
            watcher.Changed += Watcher_Changed;

            watcher.EnableRaisingEvents = true;
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            watcher.Changed -= Watcher_Changed;
            watcher.Dispose();
        }
    }
}
