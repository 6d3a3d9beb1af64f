/*
 * Stand-in for the two kernel32.dll functions that DebProject.BuildDeb calls, for running under
 * Mono on Linux. Mono maps kernel32.dll to itself, so this library is found only when it is
 * preloaded: gcc -shared -fPIC -o stubs/kernel32.so stubs/kernel32.c, then LD_PRELOAD.
 */
#include <stdlib.h>
#include <string.h>

/* A Linux path has no short form: the path is copied back unchanged. As on Windows, a buffer
 * that is too small gets nothing, and the size it needs is returned. */
unsigned int GetShortPathName(const char *longPath, char *shortPath, unsigned int size)
{
    size_t length = strlen(longPath);
    if (length >= size)
        return length + 1;
    memcpy(shortPath, longPath, length + 1);
    return length;
}

/* As BuildDeb calls it (FORMAT_MESSAGE_ALLOCATE_BUFFER): the text of the error number, in a
 * buffer that the caller frees. */
int FormatMessage(int flags, void **source, int messageId, int languageId, char **buffer, int size, void **arguments)
{
    *buffer = strdup(strerror(messageId));
    return strlen(*buffer);
}
