/*
 * Fixed link names: the keys of Preset.References and the segments of the semantic paths. They are
 * constants, so their values are compiled into each caller, and changing one means rebuilding
 * every assembly that uses it.
 */
namespace WAFramework
{
    /// <summary>
    /// Names of the links between presets (Preset.References keys, stored with each link) and the
    /// segments of the semantic paths of the program's restriction tree. Same names as the
    /// service's 004_WAFServiceNamespace/semantics.txt.
    /// </summary>
    public static class Semantics
    {
        /// <summary>
        /// Dictionary&lt;string, ...&gt; compares keys ordinally and case-sensitively by default,
        /// so a reference lookup must use these exact lower-case strings.
        /// </summary>
        public const string PROFILE = "profile";
        public const string SAVE = "save";
        public const string GENERATE = "generate";
        public const string ACTION = "action";
        public const string RUN = "run";
        public const string OPEN = "open";
        public const string COPY = "copy";
        public const string DELETE = "delete";
        /// <summary>
        /// Several names contain a space. They are matched as whole strings, spaces included, and
        /// four of them share the "email " prefix.
        /// </summary>
        public const string MAPI = "email mapi";
        public const string SMTP = "email smtp";
        public const string OAUTH = "email oauth";
        public const string OUTLOOK = "email outlook";
        public const string FTP = "ftp";
        public const string SFTP = "sftp";
        public const string MERGE = "merge";
        public const string METADATA = "metadata";
        public const string COPYRIGHT = "copyright";
        /// <summary>
        /// Renaming a value here stops it from matching links already stored under the old name.
        /// </summary>
        public const string SAVE_RULES = "save rules";
        public const string USER_TAGS = "user tags";
        public const string DOCUMENT_INFO = "document info";
        public const string VIEWER_OPTION = "viewer option";
        public const string ADVANCED_OPTION = "advanced option";
        public const string CONTENT_COMPRESSION = "content compression";
        public const string IMAGE_CONVERSION = "image conversion";
        public const string IMAGE_DOWNSAMPLING = "image downsampling";
        public const string FONT = "font";
        public const string SECURITY = "security";
        public const string BOOKMARKS = "bookmarks";
        public const string LINK = "link";
        public const string BORDER = "border";
        public const string SIGNATURE = "signature";
        /// <summary>
        /// The image and text watermarks are separate links, so a preset can hold children under
        /// each.
        /// </summary>
        public const string IMAGE_WATERMARK = "image watermark";
        public const string TEXT_WATERMARK = "text watermark";
        public const string OVERLAY = "overlay";
        public const string LAYOUT = "layout";
        public const string CONTENT = "content";
    }
}
