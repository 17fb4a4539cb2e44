/*
 * Connects the current logon session to a remote disk share through WNetAddConnection2 in mpr.dll,
 * passing a NETRESOURCE that names only the remote path, and reports any failure as text.
 */
using System.Runtime.InteropServices;

namespace NovaPDFUtils.PInvokeNetworking
{
    /// <summary>Connects to a network share with given credentials (Windows networking, mpr.dll).</summary>
    public static class PinvokeWindowsNetworking
    {
        private const int RESOURCETYPE_DISK = 1;

        /// <summary>
        /// Because it is passed as a class, it is marshaled by reference as a pointer to the native
        /// structure. Sequential layout copies the fields in declared order, so their order and
        /// types must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType = RESOURCETYPE_DISK;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        /// <summary>Returns null when connected, else the Windows error code as text.</summary>
        public static string connectToRemote(string remoteUNC, string username, string password)
        {
            // No local name is set, so no drive letter is mapped, and flags 0 adds no options. The
            // native call takes the password before the user name.
            int result = WNetAddConnection2(new NETRESOURCE { lpRemoteName = remoteUNC }, password, username, 0);
            // Any nonzero code becomes text, e.g. 5 gives "Error 5".
            return result == 0 ? null : "Error " + result;
        }
    }
}
