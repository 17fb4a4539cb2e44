/*
 * Holds command-line values as raw strings in a value-type struct. Every field stays null until it
 * is assigned, and each assignment of the struct copies all ten fields.
 */
namespace ProfileManager
{
    public struct CommandLineParameter
    {
        public string OemID;
        public string Port;
        public string Mode;

        public string SaveGUID;
        public string NewGUID;

        public string FormName;

        public string FilePath;
        public string PrinterName;

        public string WindowHandle;
        public string ActiveProfile;
    }
}
