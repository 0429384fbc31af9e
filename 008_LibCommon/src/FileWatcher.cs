/*
 * Creates the file's directory if needed and returns a watcher that calls the callback on each
 * last-write change to that one file; the caller must keep the watcher.
 */
namespace LibCommon
{
    public static class FileWatcher
    {
        public static FileSystemWatcher WatchFile(string filePath, Action onChangedCallback)
        {
            var dirName = Path.GetDirectoryName(filePath) ?? "";
            Directory.CreateDirectory(dirName);
            var watcher = new FileSystemWatcher(dirName)
            {
                Filter = Path.GetFileName(filePath),
                NotifyFilter = NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            watcher.Changed += (o, e) => onChangedCallback();
            return watcher;
        }
    }
}
