/* Stand-in for kernel32.dll's GetUserDefaultUILanguage under Mono: the Windows language id of the
   POSIX locale (LC_ALL, else LC_MESSAGES, else LANG, the codeset after '.' dropped), from ICU. */
#include <stdlib.h>
#include <string.h>
#include <unicode/uloc.h>

unsigned short GetUserDefaultUILanguage(void)
{
    const char *names[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    char locale[ULOC_FULLNAME_CAPACITY] = "";
    for (int i = 0; i < 3; i++)
    {
        const char *value = getenv(names[i]);
        if (value != NULL && *value != '\0')
        {
            strncpy(locale, value, sizeof locale - 1);
            break;
        }
    }
    char *codeset = strchr(locale, '.');
    if (codeset != NULL)
        *codeset = '\0';
    return (unsigned short)uloc_getLCID(locale);
}
