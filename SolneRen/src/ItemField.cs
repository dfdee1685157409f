/*
 * Names the seventeen item field positions; the tests pick an item's GUID out of a pipe-joined
 * list of 17 fields by its value.
 */
namespace SolneRen
{
    public enum ItemField
    {
        TYPE,
        VERSION,
        DOWNLOAD_PATH,
        FILE_SIZE,
        REBOOT,
        CLASS,
        DISPLAY_NAME,
        INSTALL_COMMAND,
        TMP,
        DESCRIPTION,
        CURRENT_USER,
        LOCAL_PATH,
        STATUS,
        GUID,
        ACTION,
        PRIORITY,
        SNRANGE
    }
}
