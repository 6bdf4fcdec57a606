/*
 * Stand-in for the Windows kernel32 INI-file calls that Mono lacks (GetPrivateProfileString,
 * GetPrivateProfileSectionNames), so INIReader reads INI files under Mono as on Windows.
 * Strings are UTF-16 (the C# side uses CharSet.Unicode). Sections and keys match without case,
 * lines starting with ';' are comments, values are trimmed and lose one pair of matching quotes,
 * the first matching section/key wins, a missing key gives the default. A null section lists the
 * section names and a null key lists the section's keys (each name null-terminated, the list
 * ending in an extra null). Results are cut to nSize - 1 characters (nSize - 2 for lists).
 * The file path may use '\' and any letter case, as on Windows. The file is read as UTF-16 when
 * it starts with that byte-order mark, else as UTF-8 when it has that mark, else as Latin-1.
 * Build: gcc -shared -fPIC -o libkernel32.so kernel32_profile.c
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static int is_space(wchar16 c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

static wchar16 lower(wchar16 c) { return (c >= 'A' && c <= 'Z') ? (wchar16)(c + 32) : c; }

static int equal_nocase(const wchar16 *a, size_t alen, const wchar16 *b, size_t blen)
{
    if (alen != blen) return 0;
    for (size_t i = 0; i < alen; i++) if (lower(a[i]) != lower(b[i])) return 0;
    return 1;
}

/* Trims white space from both ends of [*start, *start + *len). */
static void trim(const wchar16 **start, size_t *len)
{
    while (*len && is_space((*start)[0])) { (*start)++; (*len)--; }
    while (*len && is_space((*start)[*len - 1])) (*len)--;
}

/* UTF-16 path to a UTF-8 path with '/' separators. */
static char *to_utf8_path(const wchar16 *w)
{
    size_t n = wlen(w);
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00); }
        if (c == '\\') c = '/';
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | (c >> 6)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | (c >> 12)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | (c >> 18)); *p++ = (char)(0x80 | ((c >> 12) & 0x3F)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Opens the path, matching each part of it without case when the exact spelling is missing. */
static FILE *open_nocase(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (f || !*path) return f;
    char *resolved = calloc(strlen(path) + 2, 1), *copy = strdup(path), *save = NULL;
    if (path[0] == '/') strcpy(resolved, "/");
    for (char *part = strtok_r(copy, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        DIR *dir = opendir(*resolved ? resolved : ".");
        const char *match = part;
        struct dirent *entry;
        while (dir && (entry = readdir(dir)) != NULL) {
            if (strcasecmp(entry->d_name, part) == 0) { match = entry->d_name; break; }
        }
        size_t used = strlen(resolved);
        if (used && resolved[used - 1] != '/') strcat(resolved, "/");
        strcat(resolved, match);
        if (dir) closedir(dir);
    }
    f = fopen(resolved, "rb");
    free(copy);
    free(resolved);
    return f;
}

/* Reads the whole file as UTF-16 code units; *length gets their count. */
static wchar16 *read_file(const wchar16 *fileName, size_t *length)
{
    char *path = to_utf8_path(fileName);
    FILE *f = open_nocase(path);
    free(path);
    if (!f) return NULL;
    size_t cap = 4096, n = 0, got;
    unsigned char *bytes = malloc(cap);
    while ((got = fread(bytes + n, 1, cap - n, f)) > 0) {
        n += got;
        if (n == cap) bytes = realloc(bytes, cap *= 2);
    }
    fclose(f);
    wchar16 *text = malloc((n + 1) * sizeof(wchar16));
    size_t count = 0, i = 0;
    if (n >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE) {
        for (i = 2; i + 1 < n; i += 2) text[count++] = (wchar16)(bytes[i] | (bytes[i + 1] << 8));
    } else if (n >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) {
        for (i = 3; i < n;) {
            uint32_t c = bytes[i];
            int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            c &= extra == 3 ? 0x07 : extra == 2 ? 0x0F : extra == 1 ? 0x1F : 0x7F;
            for (i++; extra > 0 && i < n; extra--, i++) c = (c << 6) | (bytes[i] & 0x3F);
            if (c >= 0x10000) { c -= 0x10000; text[count++] = (wchar16)(0xD800 + (c >> 10)); c = 0xDC00 + (c & 0x3FF); }
            text[count++] = (wchar16)c;
        }
    } else {
        for (i = 0; i < n; i++) text[count++] = bytes[i];
    }
    free(bytes);
    *length = count;
    return text;
}

/* Output buffer holding at most size - 1 characters plus the terminating null. */
typedef struct { wchar16 *buffer; uint32_t size, used; int truncated; } output;

static void put(output *out, const wchar16 *s, size_t len)
{
    for (size_t i = 0; i < len; i++) {
        if (out->used + 1 >= out->size) { out->truncated = 1; return; }
        out->buffer[out->used++] = s[i];
    }
}

/* Adds a name to a null-separated list; a name that does not fit is cut. */
static void put_list_item(output *out, const wchar16 *s, size_t len)
{
    if (out->truncated) return;
    for (size_t i = 0; i < len; i++) {
        if (out->used + 2 >= out->size) { out->truncated = 1; break; }
        out->buffer[out->used++] = s[i];
    }
    out->buffer[out->used++] = 0;
}

static uint32_t finish_list(output *out)
{
    if (out->size < 2) { if (out->size) out->buffer[0] = 0; return 0; }
    if (out->truncated) { out->buffer[out->size - 2] = 0; out->buffer[out->size - 1] = 0; return out->size - 2; }
    out->buffer[out->used] = 0;
    if (out->used == 0) out->buffer[1] = 0;
    return out->used;
}

/*
 * Walks the file: with appName null collects section names, with keyName null collects the keys
 * of appName, else copies the value of keyName. Returns 1 when the key was found.
 */
static int scan(const wchar16 *text, size_t length, const wchar16 *appName, const wchar16 *keyName, output *out)
{
    int inSection = 0;
    size_t pos = 0;
    while (pos < length) {
        size_t end = pos;
        while (end < length && text[end] != '\n') end++;
        const wchar16 *line = text + pos;
        size_t len = end - pos;
        pos = end + 1;
        trim(&line, &len);
        if (len == 0 || line[0] == ';') continue;
        if (line[0] == '[') {
            size_t close = 1;
            while (close < len && line[close] != ']') close++;
            const wchar16 *name = line + 1;
            size_t nameLen = close - 1;
            trim(&name, &nameLen);
            if (!appName) put_list_item(out, name, nameLen);
            else inSection = equal_nocase(name, nameLen, appName, wlen(appName));
            continue;
        }
        if (!appName || !inSection) continue;
        size_t eq = 0;
        while (eq < len && line[eq] != '=') eq++;
        const wchar16 *key = line;
        size_t keyLen = eq;
        trim(&key, &keyLen);
        if (!keyName) {
            if (eq < len) put_list_item(out, key, keyLen);
            continue;
        }
        if (eq == len || !equal_nocase(key, keyLen, keyName, wlen(keyName))) continue;
        const wchar16 *value = line + eq + 1;
        size_t valueLen = len - eq - 1;
        trim(&value, &valueLen);
        if (valueLen >= 2 && (value[0] == '"' || value[0] == '\'') && value[valueLen - 1] == value[0]) {
            value++;
            valueLen -= 2;
        }
        put(out, value, valueLen);
        return 1;
    }
    return 0;
}

uint32_t GetPrivateProfileStringW(const wchar16 *appName, const wchar16 *keyName, const wchar16 *defaultValue,
                                  wchar16 *returnedString, uint32_t size, const wchar16 *fileName)
{
    output out = { returnedString, size, 0, 0 };
    if (size == 0 || !returnedString) return 0;
    size_t length = 0;
    wchar16 *text = read_file(fileName, &length);
    int isList = !appName || !keyName;
    int found = text ? scan(text, length, appName, keyName, &out) : 0;
    free(text);
    if (isList) return finish_list(&out);
    if (!found) {
        const wchar16 *value = defaultValue;
        size_t valueLen = wlen(defaultValue);
        while (valueLen && is_space(value[valueLen - 1])) valueLen--;
        put(&out, value, valueLen);
    }
    returnedString[out.used] = 0;
    return out.used;
}

uint32_t GetPrivateProfileString(const wchar16 *appName, const wchar16 *keyName, const wchar16 *defaultValue,
                                 wchar16 *returnedString, uint32_t size, const wchar16 *fileName)
{
    return GetPrivateProfileStringW(appName, keyName, defaultValue, returnedString, size, fileName);
}

uint32_t GetPrivateProfileSectionNamesW(wchar16 *returnBuffer, uint32_t size, const wchar16 *fileName)
{
    return GetPrivateProfileStringW(NULL, NULL, NULL, returnBuffer, size, fileName);
}
