// Stand-in for the Windows Phone 8 SDK: the app's isolated storage, its settings, the SD card and
// files shared by other apps. App storage is the folder PHONE_STORAGE names (else one under the
// user's local data); the SD card is the folder PHONE_SDCARD names: no setting, no card.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Windows.Storage;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile : IDisposable
    {
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PHONE_STORAGE") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneHost", "IsolatedStore");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        internal string FullPath(string path)
        {
            return Path.Combine(Root, path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, this);
        }

        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : base(isf.FullPath(path), mode)
        {
        }
    }

    /// <summary>
    /// The app's settings, kept in the file __ApplicationSettings of its store.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        internal static IsolatedStorageSettings applicationSettings;
        private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly string path = Path.Combine(IsolatedStorageFile.Root, "__ApplicationSettings");

        private IsolatedStorageSettings()
        {
            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    values = (Dictionary<string, object>)serializer.ReadObject(stream);
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// Only Save writes the file. The phone also saves these settings when the app closes, so
        /// values set without Save last across runs there but are lost here.
        /// </summary>
        public void Save()
        {
            using (FileStream stream = File.Create(path))
            {
                serializer.WriteObject(stream, values);
            }
        }
    }
}

namespace Windows.Storage
{
    /// <summary>
    /// Files are always created anew: the app asks for nothing else.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting
    }

    public enum NameCollisionOption
    {
        ReplaceExisting
    }

    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// The root of the app's isolated storage.
        /// </summary>
        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(IsolatedStorageFile.Root); }
        }
    }

    public class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }
    }

    public class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.Create(path).Dispose();
            return Task.FromResult(new StorageFile(path));
        }

        /// <summary>
        /// Returns an already completed task, as every asynchronous call in this stub does. Code
        /// after await runs at once on the calling thread, where on the phone it usually resumes
        /// later.
        /// </summary>
        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return Task.FromResult<IReadOnlyList<StorageFile>>(Directory.GetFiles(Path).OrderBy(f => f).Select(f => new StorageFile(f)).ToList());
        }

        public Task<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            return Task.FromResult<IReadOnlyList<StorageFolder>>(Directory.GetDirectories(Path).OrderBy(f => f).Select(f => new StorageFolder(f)).ToList());
        }

        /// <summary>
        /// A missing folder throws from the call itself rather than from the returned task, as the
        /// phone's asynchronous call does. Code that awaits at once sees the same
        /// FileNotFoundException, but code that keeps the task sees it earlier.
        /// </summary>
        public Task<StorageFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException(name);
            }
            return Task.FromResult(new StorageFolder(path));
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(File.OpenRead(windowsRuntimeFile.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(new FileStream(windowsRuntimeFile.Path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
        }
    }
}

namespace Windows.Phone.Storage.SharedAccess
{
    /// <summary>
    /// Files another app shares with this one, each known by a token.
    /// </summary>
    public static class SharedStorageAccessManager
    {
        private static readonly Dictionary<string, string> shared = new Dictionary<string, string>();

        /// <summary>
        /// What another app does when it opens a file with this app: the host shares a file and
        /// gets its token.
        /// </summary>
        internal static string Share(string path)
        {
            string token = Guid.NewGuid().ToString("N");
            shared[token] = System.IO.Path.GetFullPath(path);
            return token;
        }

        private static string SharedPath(string fileToken)
        {
            string path;
            if (fileToken == null || !shared.TryGetValue(fileToken, out path) || !File.Exists(path))
            {
                throw new IOException("The file token " + fileToken + " is not valid.");
            }
            return path;
        }

        public static string GetSharedFileName(string fileToken)
        {
            return System.IO.Path.GetFileName(SharedPath(fileToken));
        }

        public static Task<StorageFile> CopySharedFileAsync(StorageFolder destinationFolder, string desiredName, NameCollisionOption option, string fileToken)
        {
            string target = System.IO.Path.Combine(destinationFolder.Path, desiredName);
            File.Copy(SharedPath(fileToken), target, true);
            return Task.FromResult(new StorageFile(target));
        }
    }
}

namespace Microsoft.Phone.Storage
{
    public static class ExternalStorage
    {
        public static Task<IEnumerable<ExternalStorageDevice>> GetExternalStorageDevicesAsync()
        {
            string card = Environment.GetEnvironmentVariable("PHONE_SDCARD");
            IEnumerable<ExternalStorageDevice> devices = string.IsNullOrEmpty(card) || !Directory.Exists(card) ? new ExternalStorageDevice[0] : new[] { new ExternalStorageDevice(card) };
            return Task.FromResult(devices);
        }
    }

    public sealed class ExternalStorageDevice
    {
        private readonly string root;

        internal ExternalStorageDevice(string root)
        {
            this.root = root;
        }

        public ExternalStorageFolder RootFolder
        {
            get { return new ExternalStorageFolder(root, ""); }
        }

        /// <summary>
        /// Opens a file by its path on the card.
        /// </summary>
        public Task<ExternalStorageFile> GetFileAsync(string filePath)
        {
            string relative = filePath.TrimStart('/', '\\');
            if (!File.Exists(Path.Combine(root, relative)))
            {
                throw new FileNotFoundException(filePath);
            }
            return Task.FromResult(new ExternalStorageFile(root, relative));
        }
    }

    public sealed class ExternalStorageFile
    {
        private readonly string root;

        internal ExternalStorageFile(string root, string path)
        {
            this.root = root;
            Path = path;
        }

        /// <summary>
        /// The file's path on the card.
        /// </summary>
        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public Task<Stream> OpenForReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(System.IO.Path.Combine(root, Path)));
        }
    }

    public sealed class ExternalStorageFolder
    {
        private readonly string root;

        internal ExternalStorageFolder(string root, string path)
        {
            this.root = root;
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public Task<ExternalStorageFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name.TrimStart('/'));
            if (!Directory.Exists(System.IO.Path.Combine(root, path)))
            {
                throw new FileNotFoundException(name);
            }
            return Task.FromResult(new ExternalStorageFolder(root, path));
        }

        public Task<IEnumerable<ExternalStorageFile>> GetFilesAsync()
        {
            return Task.FromResult(Directory.GetFiles(System.IO.Path.Combine(root, Path)).OrderBy(f => f).Select(f => new ExternalStorageFile(root, System.IO.Path.GetRelativePath(root, f))));
        }

        public Task<IEnumerable<ExternalStorageFolder>> GetFoldersAsync()
        {
            return Task.FromResult(Directory.GetDirectories(System.IO.Path.Combine(root, Path)).OrderBy(f => f).Select(f => new ExternalStorageFolder(root, System.IO.Path.GetRelativePath(root, f))));
        }
    }
}
