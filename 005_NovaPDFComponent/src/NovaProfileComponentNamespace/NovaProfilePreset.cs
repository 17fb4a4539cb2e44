/*
 * Holds the profile settings as a serializable preset: an enumeration for the position in the PDF
 * version list, one for the PDF/A level, and a class of auto-properties. The copy constructor
 * reads every property from another profile preset, and Default() writes a fixed value to each.
 * Both constructors give the preset the same component GUID. The constructor, Default() and the
 * property list name the same 29 properties in the same order.
 */
namespace NovaPDFComponent.NovaProfileComponentNamespace
{

/// <summary>
/// index into the combo box of pdf versions
/// </summary>
public enum PDFVersionListIndex
{
    /// <summary>
    /// Members map to 0..4 in order: VERSION1_3 is 0 and VERSION1_7 is 4.
    /// </summary>
    VERSION1_3,
    VERSION1_4,       
    VERSION1_5,   
    VERSION1_6,      
    VERSION1_7,
};

/// <summary>
/// pdf a versions
/// </summary>
public enum PDFAVersion
{
    /// <summary>
    /// PDFA1a is 0 and PDFA1b is 1; Default() picks PDFA1b.
    /// </summary>
    PDFA1a, 
    PDFA1b 
};

/// <summary>
/// The profile: where the PDF goes, its version and PDF/A level, and which other areas it uses.
/// </summary>
[System.Serializable]
public class NovaProfilePreset : WAFramework.Preset
{
    /// <summary>
    /// Only Component is set in this body; the auto-properties start as null, false and 0, which
    /// here means VERSION1_3 and PDFA1a, unless something calls Default().
    /// </summary>
    public NovaProfilePreset()
    {
        // Must equal the GUID set in the NovaProfileComponent constructor.
        Component = new System.Guid("{24a7772a-b55e-4fac-8de2-9811da6d927c}");
    }

    /// <summary>
    /// fromPreset must be a NovaProfilePreset: otherwise the as cast gives null and reading the
    /// first property throws NullReferenceException.
    /// </summary>
    public NovaProfilePreset(WAFramework.Preset fromPreset) : base(fromPreset)
    {
        // Assigned after base(fromPreset) has run, so this GUID replaces whatever the base
        // constructor set.
        Component = new System.Guid("{24a7772a-b55e-4fac-8de2-9811da6d927c}");
        // The copy is shallow: the string properties, passwords included, end up referring to the
        // same string objects as the source.
        NovaProfilePreset p = fromPreset as NovaProfilePreset;
        CompiledSaveFile = p.CompiledSaveFile;
        CompiledSaveDirectory = p.CompiledSaveDirectory;
        SaveFolderUsername = p.SaveFolderUsername;
        SaveFolderPassword = p.SaveFolderPassword;
        AppendExistingPDF = p.AppendExistingPDF;
        InsertExistingPDF = p.InsertExistingPDF;
        ExistingPDFPassword = p.ExistingPDFPassword;
        PDFVersion = p.PDFVersion;
        PDFARGB = p.PDFARGB;
        PDFAVersion = p.PDFAVersion;
        PDFLinear = p.PDFLinear;
        ShowInSelectProfilesDialog = p.ShowInSelectProfilesDialog;
        EnableLinksDetection = p.EnableLinksDetection;
        EnableDocumentInfo = p.EnableDocumentInfo;
        EnableViewerOptions = p.EnableViewerOptions;
        EnableContentCompression = p.EnableContentCompression;
        EnableImageConversion = p.EnableImageConversion;
        EnableImageDownsampling = p.EnableImageDownsampling;
        EnableBookmarks = p.EnableBookmarks;
        EnableSecurity = p.EnableSecurity;
        ShowSecurityDlg = p.ShowSecurityDlg;
        ShowDocumentInfoDlg = p.ShowDocumentInfoDlg;
        AddXMPMetadata = p.AddXMPMetadata;
        EnableMerge = p.EnableMerge;
        ShowMergeDlg = p.ShowMergeDlg;
        AddCustomProperties = p.AddCustomProperties;
        AddSaveRules = p.AddSaveRules;
        AddUserTags = p.AddUserTags;
        EnableSendEmails = p.EnableSendEmails;
    }

    /// <summary>PDF 1.4, no PDF/A, no merge; the document information, viewer and compression areas on.</summary>
    public override void Default()
    {
        // Each string, passwords included, is set to an empty string rather than left null, so
        // code reading a defaulted preset gets "" and not null.
        CompiledSaveFile = "";
        CompiledSaveDirectory = "";
        SaveFolderUsername = "";
        SaveFolderPassword = "";
        AppendExistingPDF = false;
        InsertExistingPDF = false;
        ExistingPDFPassword = "";
        // VERSION1_4 has the value 1, the second entry of the version list.
        PDFVersion = PDFVersionListIndex.VERSION1_4;
        PDFARGB = false;
        PDFAVersion = PDFAVersion.PDFA1b;
        PDFLinear = false;
        ShowInSelectProfilesDialog = true;
        EnableLinksDetection = false;
        EnableDocumentInfo = true;
        EnableViewerOptions = true;
        EnableContentCompression = true;
        EnableImageConversion = false;
        EnableImageDownsampling = false;
        EnableBookmarks = false;
        EnableSecurity = false;
        ShowSecurityDlg = false;
        ShowDocumentInfoDlg = false;
        AddXMPMetadata = false;
        EnableMerge = false;
        ShowMergeDlg = false;
        AddCustomProperties = false;
        AddSaveRules = false;
        AddUserTags = false;
        EnableSendEmails = false;
    }

    /// <summary>
    /// A property added here must also be copied in the copy constructor and set in Default(), or
    /// copies lose its value and defaulted presets keep null, false or 0.
    /// </summary>
    public string CompiledSaveFile { get; set; }
    public string CompiledSaveDirectory { get; set; }
    public string SaveFolderUsername { get; set; }
    public string SaveFolderPassword { get; set; }
    public bool AppendExistingPDF { get; set; }
    public bool InsertExistingPDF { get; set; }
    public string ExistingPDFPassword { get; set; }
    /// <summary>
    /// Holds a list position, not a version number: PDF 1.6 is stored as VERSION1_6, whose value is
    /// 3.
    /// </summary>
    public PDFVersionListIndex PDFVersion { get; set; }
    public bool PDFARGB { get; set; }
    public PDFAVersion PDFAVersion { get; set; }
    public bool PDFLinear { get; set; }
    public bool ShowInSelectProfilesDialog { get; set; }
    public bool EnableLinksDetection { get; set; }
    public bool EnableDocumentInfo { get; set; }
    public bool EnableViewerOptions { get; set; }
    public bool EnableContentCompression { get; set; }
    public bool EnableImageConversion { get; set; }
    public bool EnableImageDownsampling { get; set; }
    public bool EnableBookmarks { get; set; }
    public bool EnableSecurity { get; set; }
    public bool ShowSecurityDlg { get; set; }
    public bool ShowDocumentInfoDlg { get; set; }
    public bool AddXMPMetadata { get; set; }
    public bool EnableMerge { get; set; }
    public bool ShowMergeDlg { get; set; }
    public bool AddCustomProperties { get; set; }
    public bool AddSaveRules { get; set; }
    public bool AddUserTags { get; set; }
    public bool EnableSendEmails { get; set; }
}

}
