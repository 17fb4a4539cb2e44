using System.Collections.Generic;

namespace CTLUtil
{
    /// <summary>
    /// The code of each licence feature: a line "name=1" or "name=0" in the [List] of an OEM's
    /// licence turns the feature with that code on or off, and a content-tree node whose Feature
    /// is that code is hidden while it is off.
    /// </summary>
    public class FeaturesCodes
    {
        public readonly Dictionary<string, int> featuresCodes = new Dictionary<string, int>
        {
            { "pdfAdvanced", 1 },
            { "pdfAfterSaveAction", 2 },
            { "pdfAfterSaveActionExtra", 3 },
            { "pdfAfterSaveCommand", 4 },
            { "pdfBookmarks", 5 },
            { "pdfCompressGraphics", 6 },
            { "pdfConvertGraphics", 7 },
            { "pdfDownsampleGraphics", 8 },
            { "pdfEmail", 9 },
            { "pdfEmailOAUTH", 10 },
            { "pdfEmailOutlook", 11 },
            { "pdfExtraViewerOptions", 12 },
            { "pdfFTP", 13 },
            { "pdfFonts", 14 },
            { "pdfImageWatermarks", 15 },
            { "pdfLinks", 16 },
            { "pdfOverlay", 17 },
            { "pdfSFTP", 18 },
            { "pdfSaveRules", 19 },
            { "pdfSecurity", 20 },
            { "pdfSendEmailMapi", 21 },
            { "pdfSignatures", 22 },
            { "pdfSmtp", 23 },
            { "pdfTextWatermarks", 24 },
            { "pdfUserTokens", 25 },
            { "pdfViewerOptions", 26 },
            { "pdfXMPMetadata", 27 },
        };
    }
}
