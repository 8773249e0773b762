/*
 * Stand-in for two Windows-only native modules that the AutoAlign plug-in calls through DllImport.
 * It is built once and placed beside the stand-in host under both file names:
 * - KERNEL32.DLL: GetModuleHandle (and GetModuleHandleW) tells whether a module of that file name
 *   is already loaded in the process; it never loads one.
 * - IDWGBLOCK2025X.ARX: a plain stand-in for the pattern-finder module's selectSimilarPattern. It
 *   finds no patterns itself: it hands back the path named by the setting IDWGBLOCK_RESULT, a file
 *   whose lines each hold one group of object ids separated by ';'.
 * Not the vendors' code.
 */
#define _GNU_SOURCE
#include <iconv.h>
#include <link.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Converts between encodings with the C library's iconv; returns the bytes written. */
static size_t convert(const char *to, const char *from, char *in, size_t length, char *out, size_t room)
{
    iconv_t cd = iconv_open(to, from);
    size_t left = room;
    iconv(cd, &in, &length, &out, &left);
    iconv_close(cd);
    return room - left;
}

struct search { const char *file; void *handle; };

static int find_module(struct dl_phdr_info *info, size_t size, void *data)
{
    struct search *search = data;
    const char *slash = strrchr(info->dlpi_name, '/');
    const char *file = slash ? slash + 1 : info->dlpi_name;
    if (strcasecmp(file, search->file) != 0)
        return 0;
    search->handle = (void *)info->dlpi_addr;
    return 1;
}

/* The handle (load address) of a loaded module of this file name, in any case; NULL when none is. */
void *GetModuleHandleW(const uint16_t *name)
{
    char file[1024] = { 0 };
    size_t units = 0;
    while (name[units])
        units++;
    convert("UTF-8", "UTF-16LE", (char *)name, units * 2, file, sizeof file - 1);
    struct search search = { file, NULL };
    dl_iterate_phdr(find_module, &search);
    return search.handle;
}

void *GetModuleHandle(const uint16_t *name)
{
    return GetModuleHandleW(name);
}

/*
 * Returns the result file's path as a BSTR and the number of its non-empty lines. The runtime frees
 * a BSTR with free() at the string less 8 bytes, and reads its byte length from the 4 bytes before it.
 */
int selectSimilarPattern(uint16_t **ret)
{
    const char *path = getenv("IDWGBLOCK_RESULT");
    if (path == NULL)
        path = "";
    size_t length = strlen(path);
    char *block = calloc(1, 8 + length * 2 + 2);
    uint32_t bytes = (uint32_t)convert("UTF-16LE", "UTF-8", (char *)path, length, block + 8, length * 2);
    memcpy(block + 4, &bytes, 4);
    *ret = (uint16_t *)(block + 8);

    int lines = 0, empty = 1, c;
    FILE *file = fopen(path, "r");
    if (file == NULL)
        return 0;
    while ((c = fgetc(file)) != EOF)
    {
        if (c == '\n')
        {
            lines += !empty;
            empty = 1;
        }
        else if (c != '\r')
            empty = 0;
    }
    fclose(file);
    return lines + !empty;
}
