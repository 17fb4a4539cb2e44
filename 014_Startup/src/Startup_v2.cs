namespace Startup
{

    /// <summary>
    /// Values are fixed help-topic ids, not a sequence; each member must keep its exact number, so
    /// renumbering or reordering breaks the topic that opens.
    /// </summary>
    public enum HelpConstants
    {
        createOnePDF = 1582,
        mergeDocs = 1562,
        about = 1564,
        printSetttings = 1563,
        tools = 1584

    }

    //Сохранять в папке
    public enum SaveFolder
    {
        /// <summary>
        /// Members start at 1, so a zero or unset stored value matches none of them.
        /// </summary>
        SAVEFOLDER_APPLICATION = 1,
        SAVEFOLDER_LAST = 2,
        SAVEFOLDER_CUSTOM = 3,
        SAVEFOLDER_MYDOCUMENTS = 4,
    }

    public enum SaveDlgType
    {
        /// <summary>
        /// Zero is the standard dialog, so a default or unset value picks it.
        /// </summary>
        PROMPT_SAVE_STNANDARD = 0,
        PROMPT_SAVE_NONE = 1,
        PROMPT_SAVE_SIMPLE = 2,
    }

    /// <summary>
    /// Определяет поведение, если файл с таким именем уже существует
    /// </summary>
    public enum SaveFileConflictType
    {
        /// <summary>
        /// Предлагать варианты
        /// </summary>
        FILE_CONFLICT_STRATEGY_PROMPT = 0,
        /// <summary>
        /// Автоматически нумеровать новый
        /// </summary>
        FILE_CONFLICT_STRATEGY_AUTONUMBER_NEW = 1,
        /// <summary>
        /// Переименовать с указанием даты
        /// </summary>
        FILE_CONFLICT_STRATEGY_APPEND_DATE = 2,
        /// <summary>
        /// Переписать
        /// </summary>
        FILE_CONFLICT_STRATEGY_OVERWRITE = 3,
        /// <summary>
        /// Автоматически нумеровать старый
        /// </summary>
        FILE_CONFLICT_STRATEGY_AUTONUMBER_EXIST = 4,
        /// <summary>
        /// Не сохрянять
        /// </summary>
        FILE_CONFLICT_STRATEGY_DONTSAVE = 5,
    }

    /// <summary>
    /// способы отправки
    /// </summary>
    public enum SendEmailMethod
    {
        // по умолчанию
        EMAIL_TYPE_MAPI_NO_DLG = 0,
        /// <summary>
        /// MAPI without the dialog is zero, so it is the default when nothing is set.
        /// </summary>
        EMAIL_TYPE_MAPI_DLG = 1,
        EMAIL_TYPE_SMTP = 2,
    }

    /// <summary>
    /// Что можно делать после сохранения pdf файла
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Numbering starts at 1; zero matches no action.
        /// </summary>
        NOVA_ACTION_COPY = 1,
        NOVA_ACTION_DELETE = 2,
        NOVA_ACTION_EMAILMAPI = 3,
        NOVA_ACTION_EMAILSMTP = 4,
        NOVA_ACTION_GENERATEPDF = 5,
        NOVA_ACTION_OPEN = 6,
        NOVA_ACTION_RUN = 7,
        NOVA_ACTION_FTP = 8,
        NOVA_ACTION_SFTP = 9,
    }
}
