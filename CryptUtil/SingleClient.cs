using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CryptUtil
{
    /// <summary>
    /// Keeps one instance of a program running: the first instance that asks for a name holds it
    /// until <see cref="releaseMutex"/> or its end; every later one sees <see cref="existingClient"/>.
    /// On Windows the name is a named mutex. Mono's named mutexes are seen only inside the process
    /// that made them, so on Unix the name is an exclusive flock on a file in the temp folder,
    /// which the system drops when the holder ends.
    /// </summary>
    public class SingleClient
    {
        private const int LOCK_EX = 2;
        private const int LOCK_NB = 4;

        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int fd, int operation);

        private Mutex mutex;
        private FileStream lockFile;

        public readonly bool existingClient;

        public SingleClient(string name)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                bool createdNew;
                mutex = new Mutex(true, name, out createdNew);
                existingClient = !createdNew;
                return;
            }

            lockFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            existingClient = flock(lockFile.SafeFileHandle.DangerousGetHandle().ToInt32(), LOCK_EX | LOCK_NB) != 0;
        }

        /// <summary>Gives the name up; does nothing for a client that found another one, or when called again.</summary>
        public void releaseMutex()
        {
            if (!existingClient && mutex != null)
                mutex.ReleaseMutex();
            mutex = null;
            lockFile?.Dispose();
            lockFile = null;
        }
    }
}
