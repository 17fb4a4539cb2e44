namespace Ops
{
    /// <summary>The installation files that UtilOps.GetKey reads a key from.</summary>
    public enum FileType
    {
        NoFile,
        Provider,
        Key,
        License,
        Manifest,
        Settings,
        LIC,
        PDF,
        Blob,
        CTM,
        Activation,
        ACT,
        JSON,
        Edition,
        TimeTrial
    }
}
