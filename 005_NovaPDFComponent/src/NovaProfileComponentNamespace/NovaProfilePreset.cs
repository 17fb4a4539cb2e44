namespace NovaPDFComponent.NovaProfileComponentNamespace
{

/// <summary>
/// index into the combo box of pdf versions
/// </summary>
public enum PDFVersionListIndex
{
    /// <summary>
    /// Members map to 0..4 in order: v1_3 is 0 and v1_7 is 4.
    /// </summary>
    v1_3,
    v1_4,       
    v1_5,   
    v1_6,      
    v1_7,
};

/// <summary>
/// pdf a versions
/// </summary>
public enum PDFAVersion
{
    PDFA1a, 
    PDFA1b 
};

}
