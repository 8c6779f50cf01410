using System;
using System.IO;
using PhoneHost;
using Xunit;

// The phone is one per process: tests take it in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the app on a phone whose storage and SD card are folders of this test, removed after.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        protected readonly Phone Phone;

        protected PhoneTest() : this(() => new Phone())
        {
        }

        protected PhoneTest(Func<Phone> start)
        {
            Directory.CreateDirectory(Storage);
            Directory.CreateDirectory(Card);
            Environment.SetEnvironmentVariable("PHONE_STORAGE", Storage);
            Environment.SetEnvironmentVariable("PHONE_SDCARD", Card);
            Phone = start();
        }

        protected string Storage
        {
            get { return Path.Combine(Folder, "store"); }
        }

        protected string Card
        {
            get { return Path.Combine(Folder, "sd"); }
        }

        /// <summary>
        /// Writes a ROM file of the given size at a path under this test's folder.
        /// </summary>
        protected string Rom(string path, int size)
        {
            string full = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            byte[] bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(full, bytes);
            return full;
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("PHONE_SDCARD", null);
            Environment.SetEnvironmentVariable("PHONE_STORAGE", null);
            Directory.Delete(Folder, true);
        }
    }
}
