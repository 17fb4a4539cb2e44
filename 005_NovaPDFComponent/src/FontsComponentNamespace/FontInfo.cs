/*
 * Serializable per-font embedding record holding a font name and its always/never flags. The copy
 * constructor copies all three fields, so FontsPreset can clone its list one entry at a time.
 */
using System;

namespace NovaPDFComponent.FontsComponentNamespace
{
    [Serializable]
    public class FontInfo
    {
        public String FontName;
        public bool AlwaysEmbedFont;
        public bool NeverEmbedFont;

        public FontInfo() 
        {
            FontName = "";
            AlwaysEmbedFont = false;
            NeverEmbedFont = false;                                   
        }

        public FontInfo(FontInfo copy)
        {
            FontName = copy.FontName;
            AlwaysEmbedFont = copy.AlwaysEmbedFont;
            NeverEmbedFont = copy.NeverEmbedFont;
        }     
    }
}
