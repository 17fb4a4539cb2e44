/*
 * Holds the settings of an FTP component preset: source file and account, destination, server, a
 * separate host with its own port and account, upload speed, timeout, retry, wait, SSL and proxy
 * switches. The data lives in private fields behind plain get/set properties. Both constructors
 * tag the instance with the same fixed component Guid. The copy constructor clones another
 * FTPPreset field by field, and Default overwrites every field with starting values.
 */
using System;

using WAFramework;


namespace NovaPDFComponent.FTPComponentNamespace
{
	/// <summary>
	/// Runtime serialization writes and reads the private fields as they are, password strings
	/// included, so renaming or removing a field changes the stored shape.
	/// </summary>
	[Serializable]
	public class FTPPreset: Preset
	{	
		#region Attributes

		private string _sourceFile;
		private string _destinationFolder;
		private string _sourceUsername;
		private string _sourcePassword;
		private string _destinationFile;
		private string _server;
		private int _port;
		private string _username;
		private string _password;
		private bool _uploadSpeedCheck;
		private int _uploadSpeed;
		private bool _usePassiveMode;
		private int _timeout;
		private string _host;
		private int _hostPort;
		private string _hostUsername;
		private string _hostPassword;
		private bool _retry;
		private int _retryValue;
		private bool _wait;
		private int _waitValue;
		private bool _enableSSL;
		private bool _useProxy;
		private bool _useOriginalSourceFile;
		private bool _keepFileName;

		#endregion

		#region Constructors
		/// <summary>
		/// Apart from Component, this constructor assigns no field itself, so strings start null,
		/// numbers zero and flags false until Default or the setters run.
		/// </summary>
		public FTPPreset(): base()
		{
			this.Component = new Guid("{E3368B0B-0E4A-456C-AF98-B8511B96DD19}");
		}

		public FTPPreset(Preset fromPreset): base(fromPreset)
		{
			this.Component = new Guid("{E3368B0B-0E4A-456C-AF98-B8511B96DD19}");

			// fromPreset must be an FTPPreset: the as-cast yields null for any other type, and the
			// first read below then throws a NullReferenceException.
			FTPPreset ftp = fromPreset as FTPPreset;
			
			// Copies all 25 FTP fields one by one; strings are shared references, which is
			// harmless because strings are immutable. A field added to the class must also be
			// added here and in Default, or it is silently lost.
			this.UseOriginalSourceFile = ftp.UseOriginalSourceFile;
			this.KeepFileName = ftp.KeepFileName;
			this.SourceFile = ftp.SourceFile;
			this.SourceUsername = ftp.SourceUsername;
			this.SourcePassword = ftp.SourcePassword;
			this.DestinationFolder = ftp.DestinationFolder;
			this.DestinationFile = ftp.DestinationFile;
			this.Server = ftp.Server;
			this.Port = ftp.Port;
			this.Username = ftp.Username;
			this.Password = ftp.Password;
			this.UploadSpeedCheck = ftp.UploadSpeedCheck;
			this.UploadSpeed = ftp.UploadSpeed;
			this.UsePassiveMode = ftp.UsePassiveMode;
			this.Timeout = ftp.Timeout;
			this.Host = ftp.Host;
			this.HostPort = ftp.HostPort;
			this.HostUsername = ftp.HostUsername;
			this.HostPassword = ftp.HostPassword;
			this.Retry = ftp.Retry;
			this.RetryValue = ftp.RetryValue;
			this.Wait = ftp.Wait;
			this.WaitValue = ftp.WaitValue;
			this.EnableSSL = ftp.EnableSSL;
			this.UseProxy = ftp.UseProxy;
		}
		#endregion
		
		#region Other methods

		/// <summary>
		/// Resets every field; Port 21 is the standard FTP control port and HostPort 80 the
		/// standard HTTP port, while all text fields become empty strings rather than null.
		/// </summary>
		public override void Default()
		{
			this.UseOriginalSourceFile = true;
			this.KeepFileName = true;
			this.SourceFile = string.Empty;
			this.SourceUsername = string.Empty;
			this.SourcePassword = string.Empty;
			this.DestinationFolder = string.Empty;
			this.DestinationFile = string.Empty;
			this.Server = string.Empty;
			this.Port = 21;
			this.Username = string.Empty;
			this.Password = string.Empty;
			// Number settings keep a starting value even when their switch is off, e.g.
			// UploadSpeed 200 with UploadSpeedCheck false, so turning the switch on later gives a
			// usable number.
			this.UploadSpeedCheck = false;
			this.UploadSpeed = 200;
			this.UsePassiveMode = false;
			this.Timeout = 30;
			this.Host = string.Empty;
			this.HostPort = 80;
			this.HostUsername = string.Empty;
			this.HostPassword = string.Empty;
			// Retry starts on with RetryValue 5, whereas Wait starts off though WaitValue is still
			// set to 60.
			this.Retry = true;
			this.RetryValue = 5;
			this.Wait = false;
			this.WaitValue = 60;
			this.EnableSSL = false;
			this.UseProxy = false;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Setters store any value without null, trimming or range checks, so for example Port
		/// accepts 0 or 70000.
		/// </summary>
		public string SourceFile
		{
			get{ return _sourceFile;}
			set{ _sourceFile = value;}
		}

		public string DestinationFolder
		{
			get{ return _destinationFolder;}
			set{ _destinationFolder = value;}
		}

		public string SourceUsername
		{
			get{ return _sourceUsername;}
			set{ _sourceUsername = value;}
		}

		public string SourcePassword
		{
			get{ return _sourcePassword;}
			set{ _sourcePassword = value;}
		}
		
		public string DestinationFile
		{
			get{ return _destinationFile;}
			set{ _destinationFile = value;}
		}

		public string Server
		{
			get{ return _server;}
			set{ _server = value;}
		}
		public int Port
		{
			get{ return _port;}
			set{ _port = value;}
		}
		public string Username
		{
			get{ return _username;}
			set{ _username = value;}
		}
		public string Password
		{
			get{ return _password;}
			set{ _password = value;}
		}
		public bool UploadSpeedCheck
		{
			get{ return _uploadSpeedCheck;}
			set{ _uploadSpeedCheck = value;}
		}
		public int UploadSpeed
		{
			get{ return _uploadSpeed;}
			set{ _uploadSpeed = value;}
		}
		public bool UsePassiveMode
		{
			get{ return _usePassiveMode;}
			set{ _usePassiveMode = value;}
		}
		public int Timeout
		{
			get{ return _timeout;}
			set{ _timeout = value;}
		}
		public string Host
		{
			get{ return _host;}
			set{ _host = value;}
		}
		public int HostPort
		{
			get{ return _hostPort;}
			set{ _hostPort = value;}
		}
		public string HostUsername
		{
			get{ return _hostUsername;}
			set{ _hostUsername = value;}
		}
		public string HostPassword
		{
			get{ return _hostPassword;}
			set{ _hostPassword = value;}
		}

		public bool Retry
		{
			get{ return _retry;}
			set{ _retry = value;}
		}
		public int RetryValue
		{
			get{ return _retryValue;}
			set{ _retryValue = value;}
		}
		public bool Wait
		{
			get{ return _wait;}
			set{ _wait = value;}
		}
		public int WaitValue
		{
			get{ return _waitValue;}
			set{ _waitValue = value;}
		}

		public bool EnableSSL
		{
			get{ return _enableSSL;}
			set{ _enableSSL = value;}
		}
		public bool UseProxy
		{
			get{ return _useProxy;}
			set{ _useProxy = value;}
		}
		
		/// <summary>
		/// This flag and KeepFileName are copied first in the copy constructor, and Default sets
		/// both to true.
		/// </summary>
		public bool UseOriginalSourceFile
		{
			get{ return _useOriginalSourceFile;}
			set{ _useOriginalSourceFile = value;}
		}

		public bool KeepFileName
		{
			get{ return _keepFileName;}
			set{ _keepFileName = value;}
		}
		#endregion
	}
}
