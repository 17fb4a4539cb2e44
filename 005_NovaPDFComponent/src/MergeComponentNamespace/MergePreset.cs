/*
 * Holds the settings for merging the produced PDF with an existing file: whether to merge, which
 * file, where the new pages go, a PDF password, account credentials and a location. The
 * parameterless constructor and Default() start a fresh preset. The copy constructor lets the base
 * class copy the shared Preset state first, then copies each merge field.
 */
using System;
using System.ComponentModel;
using WAFramework;
using CryptUtil;

namespace NovaPDFComponent.MergeComponentNamespace
{	
	[Serializable]
	public class MergePreset : Preset
	{
		bool _mergeWithExistingFile;
		string _mergeFile;
		MergeType _mergeType;
		int _insertPage;
		string _pdfPassword;
		string _username;
		string _password;
		NovaPDFUtils.NovaUtil.LocationType _location;

		public MergePreset() : base()
		{
			// Both constructors stamp this same Guid, so every MergePreset, whether new or copied,
			// carries one component id; change it in both places together.
			this.Component = new Guid("{AB23FE26-022B-486B-97D4-2910D0ED97D3}");
		}

		public MergePreset(Preset fromPreset)
			: base(fromPreset)
		{
			this.Component = new Guid("{AB23FE26-022B-486B-97D4-2910D0ED97D3}");
			// fromPreset must be a MergePreset: any other Preset makes this cast null and the
			// property reads below throw.
			MergePreset preset = fromPreset as MergePreset;
			this.MergeWithExistingFile = preset.MergeWithExistingFile;
			this.MergeFile = preset.MergeFile;
			this.MergeType = preset.MergeType;
			this.InsertPage = preset.InsertPage;
			this.PDFPassword = preset.PDFPassword;
			this.Username = preset.Username;
			this.Password = preset.Password;
			this.Location = preset.Location;
		}


		/// <summary>
		/// Strings are reset to String.Empty rather than null. A preset therefore starts with
		/// merging on, pages appended at the end and the page number at 1.
		/// </summary>
		public override void Default()
		{
			this.MergeWithExistingFile = true;
			this.MergeFile = String.Empty;
			this.MergeType = MergeType.AppendAtTheEnd;
			this.InsertPage = 1;
			this.PDFPassword = String.Empty;
			this.Username = String.Empty;
			this.Password = String.Empty;
			this.Location = NovaPDFUtils.NovaUtil.LocationType.Desktop;
		}

		#region Properties concernings merge

		public bool MergeWithExistingFile
		{
			get { return _mergeWithExistingFile; }
			set { _mergeWithExistingFile = value; }
		}

		public string MergeFile 
		{ 
			get { return _mergeFile; }
			set { _mergeFile = value; }		
		}

		public MergeType MergeType
		{
			get { return _mergeType; }
			set { _mergeType = value; }
		}

		/// <summary>
		/// The setter does no range check, so 0 or negative page numbers are stored as given.
		/// </summary>
		public int InsertPage
		{
			get { return _insertPage; }
			set { _insertPage = value; }
		}
		#endregion

		public string PDFPassword
		{
			get { return _pdfPassword; }
			set { _pdfPassword = value; }
		}

		#region Properties concernings account and location

		public string Username
		{
			get { return _username; }
			set { _username = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public NovaPDFUtils.NovaUtil.LocationType Location
		{
			get { return _location; }
			set { _location = value; }
		}

		#endregion
	}
}
