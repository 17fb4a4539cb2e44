/*
 * Declares enums for help topics, language choice, preset sorting and reactivation status. Help
 * topic values are assigned by hand and are neither contiguous nor in declaration order, so each
 * member must keep its exact number. The other enums count up from zero, so their first member is
 * what a new field holds.
 */
namespace NovaUserInterface
{
    /// <summary>
    /// Identifies the help topic.
    /// </summary>
    public enum HelpConstants
    {
        /// <summary>
        /// Member names are lowercase with underscores, so ToString and Enum.Parse match exactly
        /// these spellings, and casting a member to int gives its topic number.
        /// </summary>
        installation = 4,
        install_command = 1337,
        introduction = 1325,
        getting_started = 1335,
        profile_manager = 1486,
        select_profiles = 1303,
        extended_save = 1304,
        savepdf = 1306,
        save_as_dialog = 1319,
        extended_save_restricted = 1321,
        network_user = 1328,
        create_pdf_word = 1333,
        create_pdf_excel = 1334,
        create_pdf_powerpoint = 1351,
        create_pdf_publisher = 1353,
        create_pdf_visio = 1354,
        language = 25,
        printing_preferences = 6,
        predefined_forms = 7,
        save = 1481,
        configure_save = 48,
        configure_save_predefined = 1302,
        after_save = 1482,
        manage_emails = 23,
        manage_email_recipients = 1487,
        manage_email_templates = 1488,
        manage_smtp_servers = 24,
        manage_documents = 1489,
        viewer_options = 1483,
        manage_fonts = 1490,
        compression = 40,
        downsampling = 41,
        conversion = 42,
        manage_bookmarks = 27,
        manage_security = 1491,
        links = 19,
        borders = 1484,
        advanced = 1485,
        image_watermarks = 44,
        text_watermarks = 45,
        overlay = 1300,
        signature = 1327,
        select_certificate = 1331,
        create_certificate = 1332,
        general = 1480,
        emails = 22,
        document = 10,
        fonts = 9,
        graphics = 8,
        bookmarks = 26,
        security = 11,
        other = 1478,
        layout = 1479,
        settings = 1477,
        import = 1558,
        printers = 1475,
        printer_profiles = 1476,
        licenses = 20,
        about = 1529,
        activate = 52,
        trial = 1472,
        online_activation = 1473,
        manual_activation = 1474
    }

    /// <summary>
    /// All is zero, so a field of this type that was never set means All rather than List.
    /// </summary>
    public enum Languages
    {
        All = 0,
        List = 1
    }

    /// <summary>
    /// Alphabetical is zero, so a sort setting that was never assigned falls back to alphabetical
    /// order instead of LastChanged.
    /// </summary>
    public enum PresetSortType
    {
        Alphabetical = 0,
        LastChanged = 1
    }

    /// <summary>
    /// None is zero and is the starting value; Needed and Started follow as one and two, so numeric
    /// comparisons keep that order.
    /// </summary>
    public enum ReactivationStatusType
    {
        None = 0,
        Needed = 1,
        Started = 2
    }
} //namespace NovaUserInterface
