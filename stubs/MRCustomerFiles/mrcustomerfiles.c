/*
 * Stand-in for MRCustomerFiles.dll, the native reader of the legacy (Raima) customer-file store that
 * ImportLegacyColorDesigner (CustomerFiles/src/DatabaseUtils.cs) calls, Cdecl, ANSI path in, BSTR records out.
 * The stand-in reads the store from CUSTFILE.DAT in the opened folder (found without case): one record per line,
 * "C <customer XML>" starts a customer and each following "F <formula XML>" is one of its formulas (UTF-8).
 * Return codes are the library's: 0 OK, 2 not open, 5 no more records.
 * Records come back as BSTRs laid out as Mono frees them (4-byte byte length before the UTF-16 text).
 * Build: gcc -shared -fPIC -o libmrcustomerfiles.so mrcustomerfiles.c
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))
enum { OK = 0, NOT_OPEN = 2, NO_MORE_RECORDS = 5 };

typedef struct { char kind; char *xml; } Record;

static Record *Records;
static int RecordCount, Customer = -1, Formula = -1, IsOpen;

static void *to_bstr(const char *utf8)
{
    size_t n = strlen(utf8), len = 0;
    uint32_t *block = malloc(4 + (n + 1) * 2);
    uint16_t *text = (uint16_t *)(block + 1);
    for (const unsigned char *s = (const unsigned char *)utf8; *s;) {
        unsigned c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s++; }
        text[len++] = (uint16_t)c;
    }
    text[len] = 0;
    *block = (uint32_t)(len * 2);
    return text;
}

EXPORT void CloseCDDatabase(void)
{
    for (int i = 0; i < RecordCount; i++) free(Records[i].xml);
    free(Records);
    Records = NULL;
    RecordCount = IsOpen = 0;
    Customer = Formula = -1;
}

EXPORT int OpenCDDatabase(const char *path)
{
    CloseCDDatabase();
    DIR *dir = opendir(path);
    if (!dir) return NOT_OPEN;
    char file[2048] = "";
    for (struct dirent *e; (e = readdir(dir));)
        if (strcasecmp(e->d_name, "CUSTFILE.DAT") == 0) snprintf(file, sizeof file, "%s/%s", path, e->d_name);
    closedir(dir);
    FILE *f = file[0] ? fopen(file, "r") : NULL;
    if (!f) return NOT_OPEN;
    char *line = NULL;
    size_t size = 0;
    ssize_t n;
    while ((n = getline(&line, &size, f)) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        if ((line[0] != 'C' && line[0] != 'F') || line[1] != ' ') continue;
        Records = realloc(Records, sizeof(Record) * (RecordCount + 1));
        Records[RecordCount].kind = line[0];
        Records[RecordCount++].xml = strdup(line + 2);
    }
    free(line);
    fclose(f);
    IsOpen = 1;
    return OK;
}

EXPORT int GetCDCustomerRecordCount(uint32_t *count)
{
    if (!IsOpen) return NOT_OPEN;
    *count = 0;
    for (int i = 0; i < RecordCount; i++) if (Records[i].kind == 'C') (*count)++;
    return OK;
}

/* Moves to the next record of the kind from index from; formulas stop at the next customer. */
static int next(char kind, int from, void **bstr, int *position)
{
    if (!IsOpen) return NOT_OPEN;
    for (int i = from; i < RecordCount; i++) {
        if (kind == 'F' && Records[i].kind == 'C') break;
        if (Records[i].kind != kind) continue;
        *position = i;
        *bstr = to_bstr(Records[i].xml);
        return OK;
    }
    return NO_MORE_RECORDS;
}

EXPORT int GetFirstCDCustomer(void **bstr) { return next('C', 0, bstr, &Customer); }

EXPORT int GetNextCDCustomer(void **bstr) { return next('C', Customer + 1, bstr, &Customer); }

EXPORT int GetFirstCDFormula(void **bstr) { return Customer < 0 ? NO_MORE_RECORDS : next('F', Customer + 1, bstr, &Formula); }

EXPORT int GetNextCDFormula(void **bstr) { return Formula < 0 ? NO_MORE_RECORDS : next('F', Formula + 1, bstr, &Formula); }
