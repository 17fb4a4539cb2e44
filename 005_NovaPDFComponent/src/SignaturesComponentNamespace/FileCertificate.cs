/*
 * Loads a signing certificate from a PFX file and keeps two display strings from it, CertName and
 * CertDetails, for the signatures UI. ExtractData resolves where the file is: a bare name goes
 * under the files folder from globalValues, and a name with a backslash is used as given. When
 * folder credentials are present, the file is read while impersonating that user. Either way, the
 * path goes through MacroPreviewConverter before it is read. The first certificate imported is
 * then turned into a name and a subject by ProcessCertificate.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

using NovaPDFUtils.NovaUtil;

using System.Collections.Generic;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	/// <summary>
	/// Class used to hold data for signing using a certificate from a PFX file
	/// </summary>
	public class FileCertificate
	{
        /// <summary>
        /// LogonUser from Windows NT 3.5 and later
        /// </summary>
        /// <returns></returns>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        /// <summary>
        /// CloseHandle from Windows NT 3.5 and later
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Leaves both strings empty so the UI has values even when no certificate is loaded.
		/// </summary>
		public FileCertificate()
		{
			CertName = string.Empty;
			CertDetails = string.Empty;
		}

		/// <summary>
		/// Creates a new object
		/// </summary>
		/// <param name="data">file certificate data</param>
		public FileCertificate(FileCertificateData data, Dictionary<string, object> globalValues)
		{
			CertName = string.Empty;
			CertDetails = string.Empty;
			// The bool result of ExtractData is discarded, so a failure shows only as properties
			// that stay empty or partly filled.
			ExtractData(data, globalValues);
		}

		///<summary>Gets or sets certificate name</summary>
		public string CertName { get; set; }

		///<summary>Gets or sets certificate details</summary>
		public string CertDetails { get; set; }

		/// <summary>
		/// fills the data structure
		/// </summary>
		private bool ExtractData(FileCertificateData data, Dictionary<string, object> globalValues)
		{
			try
			{
				// An empty file name is not an error; it returns true with nothing loaded.
				if (data.CertificateFile.Length == 0)
				{
					return true;
				}
                bool isServer = false;
                if (globalValues != null && globalValues.ContainsKey("isServer"))
                {
                    isServer = (bool)globalValues["isServer"];
                }
                string certFile = string.Empty;
                // A value with no backslash is taken as a file name inside the DefaultFiles
                // folder, which on a server sits under a per-oemID subfolder. If globalValues is
                // null here, the casts throw and the catch returns false.
                if (!data.CertificateFile.Contains("\\")) {
                    if (!isServer) {
                        certFile = (string)globalValues["filesPath"] + "\\DefaultFiles\\" + data.CertificateFile;
                    } else {
                        certFile = (string)globalValues["filesPath"] + "\\" + (string)globalValues["oemID"] + "\\DefaultFiles\\" + data.CertificateFile;
                    }
			
                    if (data.FolderUserName.Length > 0 && data.FolderPassword.Length > 0) {
                        // Sign in the folder user (usually UNC path)
                        SafeTokenHandle safeTokenHandle = null;

                        // The token is owned by the SafeTokenHandle and released by the using
                        // block below; a failed logon throws with the Win32 error code and ends in
                        // the catch.
                        if (!LogonUser(data.FolderUserName, ".", data.FolderPassword, 9, 0, out safeTokenHandle)) {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                        using (safeTokenHandle) {
                            using (WindowsImpersonationContext impersonatedUser = WindowsIdentity.Impersonate(safeTokenHandle.DangerousGetHandle())) {
                                MacroPreviewConverter conv = new MacroPreviewConverter();
                                // The bytes are read inside the impersonation so the file access
                                // uses the folder user's rights; the import below then works from
                                // memory.
                                string certPath = conv.Convert(new object[] { certFile, globalValues }, null, null, null).ToString();
                                GetCertFromBuffer(File.ReadAllBytes(certPath), data.CertificatePassword);
                                impersonatedUser.Undo();
                            }
                        }
                    } else {
                        GetCertFromFile(certFile, data.CertificatePassword, globalValues);
                    }   
                } else {
                    // A value containing a backslash is treated as a full path and not combined
                    // with filesPath, and folder credentials are not used for it.
                    GetCertFromFile(data.CertificateFile, data.CertificatePassword, globalValues);
                }
				
				return true;
			}
			catch (Exception ex)
			{
				// Every failure, including a wrong password or a missing key in globalValues, is
				// only written to the console.
				Console.WriteLine(ex.Message);
			}

			return false;
		}
        private void GetCertFromBuffer(byte[] buffer, string password) {

            X509Certificate2Collection certificates = new X509Certificate2Collection();
            // Only the first certificate of the imported collection is used; an empty collection
            // leaves the properties unchanged.
            certificates.Import(buffer, password, X509KeyStorageFlags.DefaultKeySet);

            if (certificates.Count > 0) {
                ProcessCertificate(certificates[0]);
            }
        }
        private void GetCertFromFile(string file, string password, Dictionary<string, object> globalValues)
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();

            MacroPreviewConverter conv = new MacroPreviewConverter();
            // The converter's result is used as the actual path, so macros stored in the file
            // setting are resolved before import.
            string certPath = conv.Convert(new object[] { file, globalValues}, null, null, null).ToString();
            certificates.Import(certPath, password, X509KeyStorageFlags.DefaultKeySet);

            if (certificates.Count > 0)
            {
                ProcessCertificate(certificates[0]);
            }
        }

        private void ProcessCertificate(X509Certificate2 cert)
        {
            CertDetails = cert.Subject;

            // A non-empty friendly name wins; otherwise the CN value is cut out of the subject's
            // distinguished name.
            if (cert.FriendlyName != "")
            {
                CertName = cert.FriendlyName;
            }
            else
            {
                string subject = cert.SubjectName.Name;
                int cnIndex, indexOf, strIndex;

                // The CN is found either at the start or after ", ". For "O=Org, CN=Signer, C=US",
                // cnIndex is 5, the '=' is at 9 and the next comma at 16, so Substring(10, 6)
                // gives "Signer".
                cnIndex = subject.ToUpper().StartsWith("CN=") ? 0 : subject.ToUpper().IndexOf(", CN=");
                if (cnIndex == -1)
                {
                    // Without a CN, the platform's simple name of the subject is shown.
                    CertName = cert.GetNameInfo(X509NameType.SimpleName, false);
                    return;
                }
                indexOf = subject.IndexOf("=", cnIndex);
                strIndex = subject.IndexOf(',', indexOf);
                if (strIndex == -1)
                {
                    // When the CN is the last component, the name runs to the end of the string.
                    strIndex = subject.Length;
                }

                CertName = subject.Substring(indexOf + 1, strIndex - indexOf - 1).Trim();
            }
        }
	}
}
