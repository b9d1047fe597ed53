// Written by hand, in the form of a designer file: one property for each resource of strings.resx.

namespace MelleRen {

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class strings {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MelleRen.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ADD_FILE => ResourceManager.GetString("ADD_FILE", Culture);

        internal static string ADD_FOLDER => ResourceManager.GetString("ADD_FOLDER", Culture);

        internal static string ADD_FOLDER_TOO_BIG => ResourceManager.GetString("ADD_FOLDER_TOO_BIG", Culture);

        internal static string APPLICATION_FLASH_ERROR1 => ResourceManager.GetString("APPLICATION_FLASH_ERROR1", Culture);

        internal static string BOOTLOADER_FLASH_ERROR1 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR1", Culture);

        internal static string BOOTLOADER_FLASH_ERROR2 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR2", Culture);

        internal static string BOOTLOADER_FLASH_ERROR3 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR3", Culture);

        internal static string BOOTLOADER_FLASH_ERROR4 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR4", Culture);

        internal static string BOOTLOADER_FLASH_ERROR5 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR5", Culture);

        internal static string BOOTLOADER_FLASH_ERROR6 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR6", Culture);

        internal static string BOOTLOADER_FLASH_ERROR7 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR7", Culture);

        internal static string BOOTLOADER_FLASH_ERROR8 => ResourceManager.GetString("BOOTLOADER_FLASH_ERROR8", Culture);

        internal static string COM_PORT_NOK => ResourceManager.GetString("COM_PORT_NOK", Culture);

        internal static string COM_PORT_OK => ResourceManager.GetString("COM_PORT_OK", Culture);

        internal static string CONFIRMATION => ResourceManager.GetString("CONFIRMATION", Culture);

        internal static string CONNECT_WITH_CPU => ResourceManager.GetString("CONNECT_WITH_CPU", Culture);

        internal static string CPU_NOT_SUPPORTED_IN_BOOTLADER_MODE => ResourceManager.GetString("CPU_NOT_SUPPORTED_IN_BOOTLADER_MODE", Culture);

        internal static string CURRENT_FILE => ResourceManager.GetString("CURRENT_FILE", Culture);

        internal static string DELETE => ResourceManager.GetString("DELETE", Culture);

        internal static string DELETE_FILE_FROM_LIST => ResourceManager.GetString("DELETE_FILE_FROM_LIST", Culture);

        internal static string ERROR => ResourceManager.GetString("ERROR", Culture);

        internal static string FILE => ResourceManager.GetString("FILE", Culture);

        internal static string FILE_NOT_FOUND => ResourceManager.GetString("FILE_NOT_FOUND", Culture);

        internal static string FILE_NOT_SUCCESSFULLY_PROGRAMMED => ResourceManager.GetString("FILE_NOT_SUCCESSFULLY_PROGRAMMED", Culture);

        internal static string FILE_SELECTION_INVALID => ResourceManager.GetString("FILE_SELECTION_INVALID", Culture);

        internal static string FILE_SUCCESSFULLY_PROGRAMMED => ResourceManager.GetString("FILE_SUCCESSFULLY_PROGRAMMED", Culture);

        internal static string FLASH_EXT_MEMORY => ResourceManager.GetString("FLASH_EXT_MEMORY", Culture);

        internal static string FLASH_INT_EXT_MEMORY => ResourceManager.GetString("FLASH_INT_EXT_MEMORY", Culture);

        internal static string FLASH_INT_MEMORY => ResourceManager.GetString("FLASH_INT_MEMORY", Culture);

        internal static string FROM_FILE => ResourceManager.GetString("FROM_FILE", Culture);

        internal static string IOT => ResourceManager.GetString("IOT", Culture);

        internal static string IOT_GEN_ERROR => ResourceManager.GetString("IOT_GEN_ERROR", Culture);

        internal static string IOT_NO_CONFIRMATION => ResourceManager.GetString("IOT_NO_CONFIRMATION", Culture);

        internal static string IOT_NO_FILE => ResourceManager.GetString("IOT_NO_FILE", Culture);

        internal static string IOT_UNKNOW_CPU => ResourceManager.GetString("IOT_UNKNOW_CPU", Culture);

        internal static string LINES_OF => ResourceManager.GetString("LINES_OF", Culture);

        internal static string MEMORY_PROGRAMMING => ResourceManager.GetString("MEMORY_PROGRAMMING", Culture);

        internal static string NOTHING_TO_PROGRAM => ResourceManager.GetString("NOTHING_TO_PROGRAM", Culture);

        internal static string NO_CPU_IN_APPLICATION_MODE_FOUND => ResourceManager.GetString("NO_CPU_IN_APPLICATION_MODE_FOUND", Culture);

        internal static string NO_CPU_IN_BOOTLOADER_MODE_FOUND => ResourceManager.GetString("NO_CPU_IN_BOOTLOADER_MODE_FOUND", Culture);

        internal static string ONLY => ResourceManager.GetString("ONLY", Culture);

        internal static string PARSE_FILENAME_INFO_NOK => ResourceManager.GetString("PARSE_FILENAME_INFO_NOK", Culture);

        internal static string PARSE_FILENAME_INFO_OK => ResourceManager.GetString("PARSE_FILENAME_INFO_OK", Culture);

        internal static string PATH => ResourceManager.GetString("PATH", Culture);

        internal static string PROGRAM => ResourceManager.GetString("PROGRAM", Culture);

        internal static string PROGRAMMED => ResourceManager.GetString("PROGRAMMED", Culture);

        internal static string PROGRAM_FILE_CHOOSE_MEMORY => ResourceManager.GetString("PROGRAM_FILE_CHOOSE_MEMORY", Culture);

        internal static string READING_MOT_FILE => ResourceManager.GetString("READING_MOT_FILE", Culture);

        internal static string RESET_CPU => ResourceManager.GetString("RESET_CPU", Culture);

        internal static string SELECTION_MISSING => ResourceManager.GetString("SELECTION_MISSING", Culture);

        internal static string VERIFY_MEMORY => ResourceManager.GetString("VERIFY_MEMORY", Culture);
    }
}
