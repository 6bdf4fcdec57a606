/*
 * Stand-in for the native XDS4 instrument libraries (VS3x00.dll, the VS3100 spectrophotometer SDK, and
 * the other instrument DLLs InstrumentDrivers imports) and for the i1Pro library: a simulated instrument. Built by build.sh (gcc) as libxds4instrument.so; a project that imports
 * Instruments.targets builds it and copies it to its output. Mono loads it through a
 * <dllmap dll="<DLL name>" target="libxds4instrument.so" os="!windows"/> line per DLL name that a
 * driver imports (008: VS3x00.dll in diagnostics' app.config; 010: InstrumentDrivers.dll.config).
 *
 * ABI: the 38 XDS4 exports below, cdecl, BOOL = 4-byte int, strings in ANSI/UTF-8. Returned strings
 * belong to the library and stay valid until the same thread's next call.
 *
 * The device is a data folder named by the environment variable XDS4_INSTRUMENT_DIR. Connect fails
 * (error 1, "No instrument connected") while it is unset or not a folder; connecting to another
 * folder is connecting another instrument, which starts with no test loaded or run (and, for the
 * spot instrument below, uncalibrated and at the first reading). The serial
 * number is XDS4_SERIAL (default SIM000001).
 * The tests stored on the device are the *.dast files in that folder (read anew on every command).
 * A .dast file is text holding one or more tests:
 *   [TestName]                   name of the test (no spaces)
 *   version=1.0
 *   description.<lang>=text      description per language code (en fr de it es pt ru zh_Hans zh_Hant ko);
 *   step<N>.<lang>=text          instructions of step N; N runs 1..count, the highest N is the count.
 *                                A language missing falls back to en.
 *   step<N>.image=file.png       optional picture of step N, a file beside the .dast
 *   step<N>.ms=300               optional run time of step N in ms (default 300)
 * (example: samples/Tiles.dast)
 *
 * Execute(command) answers the diagnostics text protocol:
 *   Diagnostics List                         stored test names, one a line ("\n")
 *   Diagnostics Translate <lang> <test> [N]  the description, or the instructions of step N
 *   Diagnostics Query <test> version|numberofsteps
 *   DiagnosticsLoad <test>                   "DIAGNOSTICS 0x00"; "DIAGNOSTICS 0x01" for an unknown test
 *   DiagnosticsRun <test>                    runs the next step of the loaded test: "DIAGNOSTICS 0x00"
 *   DiagnosticsDone                          "DIAGNOSTICS 0x01" while the step runs, then
 *                                            "DIAGNOSTICS 0x07 <steps left>" (0: the test is finished)
 *   DiagnosticsReport <test> <path>          writes the JSON report of the test's last run to path: "<00>"
 *   DiagnosticsImage <test> <N> !            file extension of step N's picture ("" when it has none)
 *   DiagnosticsImage <test> <N> <path>       copies step N's picture to path
 *   DastPut <path> | DiagnosticsPut <path>   stores the .dast file and its pictures on the device: "<00>"
 *   SelfTestRun | AnalyticsRun               starts the built-in self test / instrument query
 *   SelfTestDone | AnalyticsDone             "SELFTEST 0x01" while it runs, then "SELFTEST 0x07" (ANALYTICS ...)
 *   SelfTestReport <path> | AnalyticsReport <path>  writes the JSON report: "<00>"; "<01>" before any run
 *   SelfTest Query version | Analytics Query version
 *   SelfTest Translate <lang> | Analytics Translate <lang>
 *   SelfTestImage <path> | AnalyticsImage <path>    the built-in tests have no picture: writes nothing
 * Errors answer "<01>" (or "" when not connected) and set GetLastErrorCode/GetLastErrorString;
 * an unknown command answers "<99>".
 *
 * Spot instrument (the InstrumentDrivers drivers): every DLL name is this one device, the model
 * XDS4_MODEL (default VS3100). Its one spectral set is named "SIMPLE" (VS3100), "SPIN" (Ci.. and SP6..
 * models) or "45" (the 0/45 models). CalibrateStep accepts the steps of GetCalSteps ("White;Black");
 * GetCalStatus is 1 until a calibration. Measure reads the next line of the file XDS4_MEASUREMENTS,
 * wrapping to the first after the last: 31 comma-separated reflectances in percent, 400-700 nm every
 * 10 nm, optionally a 32nd value, the gloss. A line "ERROR <code> <text>" (code decimal or 0x..) makes
 * that measurement fail with GetLastErrorCode() = code and GetLastErrorString() = text.
 * SetOption stores any setting, GetOption reads it back; GetSettingOptions("Connection_Method") is "SIM".
 * Execute answers, besides the diagnostics protocol:
 *   version | version get | SV | BV        "XDS4SIM <model> 1.00 0001"
 *   v                                      "<model> 1.00";   sv | 04gi: "v1.00"
 *   calplaque get serial | serialnum get WHITE | 12XD | 01cg     "CP<serial>"
 *   calplaque get white                    31 white tile reflectances, space-separated
 *   meas get gloss                         gloss of the last measurement
 *   meas get simple                        reflectances of the last measurement, space-separated
 *   slider get: "MEAS";  IsButtonPressed: "0";  00qp: "1";  transform get names: ""
 *   Odometer get measurements|calibrations  counts since the library was loaded; other odometers "0"
 *   CalWhite Run force | calsidesensor run [force]   calibrates: "<00>"
 *   Preview ON|OFF, 0101sm, GUI set main|measure, FACTORYPW, USERPW   "<00>"
 * ExecuteBinary("CaptureImage ...") returns no image (0 bytes). Scanning and stored samples are not
 * simulated.
 *
 * i1Pro (I1_* exports): one device, present while XDS4_INSTRUMENT_DIR is a folder, serial XDS4_SERIAL.
 * I1_TriggerMeasurement reads the next XDS4_MEASUREMENTS line like Measure; I1_GetSpectrum gives the
 * 36 values 380-730 nm as fractions (the 400-700 nm values, the ends repeated). The measure button
 * reads pressed, so a waiting measurement starts at once. TimeUntilCalibrationExpire is -1 until
 * I1_Calibrate.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;

typedef struct { char test[64]; char key[64]; char value[1024]; } Entry;
typedef struct { int step; time_t start; int ms; } StepRun;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread char reply[65536];

static Entry *entries;
static int entryCount;
static int connected;
static char connectedDir[4096];
static int lastError;
static char lastErrorText[512];

static char loadedTest[64];          /* test of DiagnosticsLoad, with the steps run since */
static StepRun runs[64];
static int stepsRun;
static double stepEnd;               /* monotonic end time of the running step, 0 when none */
static double selfTestEnd, analyticsEnd;
static time_t selfTestAt, analyticsAt;

#define WAVELENGTHS 31
static int calibrated, dataReady, measurementCount, calibrationCount, nextReading;
static float reading[WAVELENGTHS], readingGloss;
static char optionKeys[16][64], optionValues[16][256];
static int optionCount;
static int diagnosticsRuns, selfTestRuns, analyticsRuns;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static const char *answer(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(reply, sizeof reply, fmt, ap);
    va_end(ap);
    return reply;
}

static const char *fail(int code, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(lastErrorText, sizeof lastErrorText, fmt, ap);
    va_end(ap);
    lastError = code;
    return answer(code == 99 ? "<99>" : "<01>");
}

static const char *data_dir(void)
{
    struct stat st;
    const char *dir = getenv("XDS4_INSTRUMENT_DIR");
    return dir && stat(dir, &st) == 0 && S_ISDIR(st.st_mode) ? dir : NULL;
}

static const char *serial(void)
{
    const char *s = getenv("XDS4_SERIAL");
    return s && *s ? s : "SIM000001";
}

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n && (s[n - 1] == '\n' || s[n - 1] == '\r' || s[n - 1] == ' ' || s[n - 1] == '\t')) s[--n] = 0;
}

static int is_dast(const struct dirent *e)
{
    size_t n = strlen(e->d_name);
    return n > 5 && strcmp(e->d_name + n - 5, ".dast") == 0;
}

/* Reads every .dast file of the data folder (in name order) into entries; a test defined twice keeps its first. */
static void load_tests(void)
{
    struct dirent **files;
    char path[4096], line[2048], test[64] = "";
    int n, i, skip = 0;
    entryCount = 0;
    if (!data_dir() || (n = scandir(data_dir(), &files, is_dast, alphasort)) < 0) return;
    for (i = 0; i < n; i++) {
        FILE *f;
        snprintf(path, sizeof path, "%s/%s", data_dir(), files[i]->d_name);
        free(files[i]);
        if (!(f = fopen(path, "r"))) continue;
        test[0] = 0;
        while (fgets(line, sizeof line, f)) {
            char *eq;
            trim(line);
            if (line[0] == '[' && strchr(line, ']')) {
                int k;
                *strchr(line, ']') = 0;
                snprintf(test, sizeof test, "%s", line + 1);
                for (skip = 0, k = 0; k < entryCount && !skip; k++) skip = strcmp(entries[k].test, test) == 0;
                if (!skip) {   /* a test with no keys is still listed */
                    entries = realloc(entries, (entryCount + 1) * sizeof(Entry));
                    snprintf(entries[entryCount].test, 64, "%s", test);
                    entries[entryCount].key[0] = entries[entryCount].value[0] = 0;
                    entryCount++;
                }
            } else if (test[0] && !skip && (eq = strchr(line, '=')) && line[0] != '#' && line[0] != ';') {
                *eq = 0;
                entries = realloc(entries, (entryCount + 1) * sizeof(Entry));
                snprintf(entries[entryCount].test, 64, "%s", test);
                snprintf(entries[entryCount].key, 64, "%s", line);
                snprintf(entries[entryCount].value, 1024, "%s", eq + 1);
                entryCount++;
            }
        }
        fclose(f);
    }
    free(files);
}

static int test_exists(const char *test)
{
    int i;
    for (i = 0; i < entryCount; i++)
        if (strcmp(entries[i].test, test) == 0) return 1;
    return 0;
}

static const char *lookup(const char *test, const char *key)
{
    int i;
    for (i = 0; i < entryCount; i++)
        if (strcmp(entries[i].test, test) == 0 && strcmp(entries[i].key, key) == 0) return entries[i].value;
    return NULL;
}

/* Text of "<prefix>.<lang>", falling back to English. */
static const char *translated(const char *test, const char *prefix, const char *lang)
{
    char key[64];
    const char *v;
    snprintf(key, sizeof key, "%s.%s", prefix, lang);
    if ((v = lookup(test, key))) return v;
    snprintf(key, sizeof key, "%s.en", prefix);
    return (v = lookup(test, key)) ? v : "";
}

static int step_count(const char *test)
{
    int i, n, count = 0;
    for (i = 0; i < entryCount; i++)
        if (strcmp(entries[i].test, test) == 0 && sscanf(entries[i].key, "step%d.", &n) == 1 && n > count) count = n;
    return count;
}

static const char *step_image(const char *test, int step)
{
    char key[64];
    snprintf(key, sizeof key, "step%d.image", step);
    return lookup(test, key);
}

static int copy_file(const char *from, const char *to)
{
    char buf[8192];
    size_t n;
    FILE *in = fopen(from, "rb"), *out;
    if (!in) return 0;
    if (!(out = fopen(to, "wb"))) { fclose(in); return 0; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0;
}

static void iso_time(time_t t, char *out, size_t size)
{
    strftime(out, size, "%Y-%m-%dT%H:%M:%SZ", gmtime(&t));
}

static const char *basename_of(const char *path)
{
    const char *s = strrchr(path, '/'), *b = strrchr(path, '\\');
    if (b > s) s = b;
    return s ? s + 1 : path;
}

/* DastPut: copies the .dast file and the pictures its steps name (found beside it) into the data folder. */
static const char *put_dast(const char *path)
{
    char target[4096], dir[4096], picture[4096];
    const char *name = basename_of(path);
    struct stat st;
    int i;
    FILE *f = fopen(path, "r");
    char line[2048];
    if (!f) return fail(2, "Cannot read %s", path);
    while (fgets(line, sizeof line, f) && line[0] != '[') {}
    fclose(f);
    if (line[0] != '[') return fail(3, "%s holds no test", path);
    snprintf(target, sizeof target, "%s/%s", data_dir(), name);
    if (strcmp(target, path) != 0 && !copy_file(path, target)) return fail(4, "Cannot store %s", name);
    snprintf(dir, sizeof dir, "%.*s", (int)(name - path), path);
    load_tests();
    for (i = 0; i < entryCount; i++) {
        size_t k = strlen(entries[i].key);
        if (k > 6 && strcmp(entries[i].key + k - 6, ".image") == 0) {
            snprintf(picture, sizeof picture, "%s%s", dir, entries[i].value);
            snprintf(target, sizeof target, "%s/%s", data_dir(), entries[i].value);
            if (stat(target, &st) != 0 && stat(picture, &st) == 0) copy_file(picture, target);
        }
    }
    return answer("<00>");
}

static FILE *open_report(const char *path)
{
    FILE *f = fopen(path, "w");
    if (!f) fail(5, "Cannot write %s", path);
    return f;
}

static const char *diagnostics_report(const char *test, const char *path)
{
    char when[32];
    int i, count = step_count(test);
    FILE *f;
    if (strcmp(test, loadedTest) != 0) return fail(6, "Test %s has not run", test);
    if (!(f = open_report(path))) return reply;
    fprintf(f, "{\n  \"Test\": \"%s\",\n  \"Version\": \"%s\",\n  \"SerialNumber\": \"%s\",\n  \"StepCount\": %d,\n  \"Steps\": [",
            test, lookup(test, "version") ? lookup(test, "version") : "", serial(), count);
    for (i = 0; i < stepsRun; i++) {
        iso_time(runs[i].start, when, sizeof when);
        fprintf(f, "%s\n    { \"Step\": %d, \"Started\": \"%s\", \"Milliseconds\": %d, \"Result\": \"Passed\" }",
                i ? "," : "", runs[i].step, when, runs[i].ms);
    }
    fprintf(f, "\n  ],\n  \"Result\": \"%s\"\n}\n", stepsRun >= count && stepEnd == 0 ? "Passed" : "Incomplete");
    fclose(f);
    return answer("<00>");
}

/* The self test checks that the device storage is writable and that every stored test has steps. */
static const char *self_test_report(const char *path)
{
    char probe[4096], when[32];
    int i, storage, scripts = 1;
    FILE *f;
    if (!selfTestAt) return fail(6, "The self test has not run");
    snprintf(probe, sizeof probe, "%s/.selftest", data_dir());
    storage = (f = fopen(probe, "w")) != NULL;
    if (f) { fclose(f); unlink(probe); }
    for (i = 0; i < entryCount; i++)
        if (step_count(entries[i].test) == 0) scripts = 0;
    if (!(f = open_report(path))) return reply;
    iso_time(selfTestAt, when, sizeof when);
    fprintf(f, "{\n  \"Test\": \"SelfTest\",\n  \"SerialNumber\": \"%s\",\n  \"Started\": \"%s\",\n"
               "  \"Checks\": [\n    { \"Check\": \"Storage\", \"Result\": \"%s\" },\n    { \"Check\": \"Scripts\", \"Result\": \"%s\" }\n  ],\n"
               "  \"Result\": \"%s\"\n}\n",
            serial(), when, storage ? "Passed" : "Failed", scripts ? "Passed" : "Failed", storage && scripts ? "Passed" : "Failed");
    fclose(f);
    return answer("<00>");
}

static int stored_test_count(void)
{
    int i, n = 0;
    for (i = 0; i < entryCount; i++)
        n += i == 0 || strcmp(entries[i].test, entries[i - 1].test) != 0;
    return n;
}

static const char *analytics_report(const char *path)
{
    char when[32];
    FILE *f;
    if (!analyticsAt) return fail(6, "Analytics has not run");
    if (!(f = open_report(path))) return reply;
    iso_time(analyticsAt, when, sizeof when);
    fprintf(f, "{\n  \"Test\": \"Analytics\",\n  \"SerialNumber\": \"%s\",\n  \"Started\": \"%s\",\n  \"StoredTests\": %d,\n"
               "  \"DiagnosticsRuns\": %d,\n  \"SelfTestRuns\": %d,\n  \"AnalyticsRuns\": %d\n}\n",
            serial(), when, stored_test_count(), diagnosticsRuns, selfTestRuns, analyticsRuns);
    fclose(f);
    return answer("<00>");
}

static const char *diagnostics_done(void)
{
    if (!loadedTest[0] || (stepEnd == 0 && stepsRun == 0)) return answer("DIAGNOSTICS 0x00");
    if (stepEnd && now() < stepEnd) return answer("DIAGNOSTICS 0x01");
    stepEnd = 0;
    return answer("DIAGNOSTICS 0x07 %d", step_count(loadedTest) - stepsRun);
}

static const char *diagnostics_run(const char *test)
{
    char key[64];
    const char *ms;
    int count = step_count(test);
    if (strcmp(test, loadedTest) != 0) return fail(7, "Test %s is not loaded", test);
    if (stepsRun >= count || stepsRun >= 64) return fail(8, "Test %s has no step left", test);
    snprintf(key, sizeof key, "step%d.ms", stepsRun + 1);
    ms = lookup(test, key);
    runs[stepsRun].step = stepsRun + 1;
    runs[stepsRun].start = time(NULL);
    runs[stepsRun].ms = ms ? atoi(ms) : 300;
    stepEnd = now() + runs[stepsRun].ms / 1000.0;
    stepsRun++;
    diagnosticsRuns += stepsRun == 1;
    return answer("DIAGNOSTICS 0x00");
}

static const char *diagnostics_image(const char *test, int step, const char *path)
{
    char from[4096];
    const char *image = step_image(test, step), *dot;
    if (strcmp(path, "!") == 0) return answer("%s", image && (dot = strrchr(image, '.')) ? dot + 1 : "");
    if (!image) return answer("<00>");
    snprintf(from, sizeof from, "%s/%s", data_dir(), image);
    return copy_file(from, path) ? answer("<00>") : fail(9, "Cannot copy picture %s", image);
}

static const char *model(void)
{
    const char *m = getenv("XDS4_MODEL");
    return m && *m ? m : "VS3100";
}

static const char *set_name(void)
{
    if (strcmp(model(), "VS3100") == 0) return "SIMPLE";
    return strncmp(model(), "Ci", 2) == 0 || strncmp(model(), "SP6", 3) == 0 ? "SPIN" : "45";
}

static const char *spaced(const float *values, int count, float scale)
{
    int i;
    reply[0] = 0;
    for (i = 0; i < count; i++)
        snprintf(reply + strlen(reply), sizeof reply - strlen(reply), "%s%.2f", i ? " " : "", values[i] * scale);
    return reply;
}

/* The next line of XDS4_MEASUREMENTS into reading; 0 (with the error set) for an ERROR line or no data. */
static int measure(void)
{
    const char *path = getenv("XDS4_MEASUREMENTS");
    char line[4096], first[4096] = "", text[512] = "", *p, *end;
    int i = 0, found = 0, code = 0;
    FILE *f;
    dataReady = 0;
    if (!path || !(f = fopen(path, "r"))) { fail(30, "No measurement data (XDS4_MEASUREMENTS)"); return 0; }
    while (fgets(line, sizeof line, f)) {
        trim(line);
        if (!line[0]) continue;
        if (i == 0) snprintf(first, sizeof first, "%s", line);
        if (i++ == nextReading) { found = 1; break; }
    }
    fclose(f);
    if (!first[0]) { fail(30, "No measurement data in %s", path); return 0; }
    if (found) nextReading++;
    else { snprintf(line, sizeof line, "%s", first); nextReading = 1; }
    if (strncmp(line, "ERROR", 5) == 0) {
        sscanf(line + 5, "%i %511[^\n]", &code, text);
        fail(code, "%s", text);
        return 0;
    }
    for (i = 0, p = line; i <= WAVELENGTHS && *p; i++) {
        float v = strtof(p, &end);
        if (end == p) break;
        if (i < WAVELENGTHS) reading[i] = v; else readingGloss = v;
        for (p = end; *p == ',' || *p == ' '; p++) {}
    }
    if (i < WAVELENGTHS) { fail(31, "Bad measurement line in %s", path); return 0; }
    if (i == WAVELENGTHS) readingGloss = 0;
    lastError = 0;
    lastErrorText[0] = 0;
    measurementCount++;
    return dataReady = 1;
}

static const char *spot_command(const char *command)
{
    static const float whiteTile[WAVELENGTHS] = { 91.2f, 92.0f, 92.6f, 93.0f, 93.3f, 93.5f, 93.7f, 93.8f, 93.9f, 94.0f, 94.0f,
        94.1f, 94.1f, 94.2f, 94.2f, 94.2f, 94.3f, 94.3f, 94.3f, 94.3f, 94.4f, 94.4f, 94.4f, 94.4f, 94.4f, 94.5f, 94.5f, 94.5f, 94.5f, 94.5f, 94.5f };
    static const char *const done[] = { "Preview ON", "Preview OFF", "0101sm", "GUI set main", "GUI set measure", "FACTORYPW", "USERPW" };
    unsigned i;
    if (!strcmp(command, "version") || !strcmp(command, "version get") || !strcmp(command, "SV") || !strcmp(command, "BV"))
        return answer("XDS4SIM %s 1.00 0001", model());
    if (!strcmp(command, "v")) return answer("%s 1.00", model());
    if (!strcmp(command, "sv") || !strcmp(command, "04gi")) return answer("v1.00");
    if (!strcmp(command, "calplaque get serial") || !strcmp(command, "serialnum get WHITE") || !strcmp(command, "12XD") || !strcmp(command, "01cg"))
        return answer("CP%s", serial());
    if (!strcmp(command, "calplaque get white")) return spaced(whiteTile, WAVELENGTHS, 1);
    if (!strcmp(command, "meas get gloss")) return answer("%.2f", readingGloss);
    if (!strcmp(command, "meas get simple")) return dataReady ? spaced(reading, WAVELENGTHS, 1) : fail(32, "No measurement");
    if (!strcmp(command, "slider get")) return answer("MEAS");
    if (!strcmp(command, "IsButtonPressed")) return answer("0");
    if (!strcmp(command, "00qp")) return answer("1");
    if (!strcmp(command, "transform get names")) return answer("");
    if (!strcmp(command, "Odometer get measurements")) return answer("%d", measurementCount);
    if (!strcmp(command, "Odometer get calibrations")) return answer("%d", calibrationCount);
    if (!strncmp(command, "Odometer get ", 13)) return answer("0");
    if (!strcmp(command, "CalWhite Run force") || !strncmp(command, "calsidesensor run", 17)) {
        calibrated = 1;
        calibrationCount++;
        return answer("<00>");
    }
    for (i = 0; i < sizeof done / sizeof *done; i++)
        if (!strcmp(command, done[i])) return answer("<00>");
    return NULL;
}

static const char *execute(const char *command)
{
    char a[8][256] = {{0}};
    const char *rest[8], *p = command, *r;
    int n = 0;
    while (n < 8) {   /* a[i]: the i-th word; rest[i]: the text from the i-th word on (paths may hold spaces) */
        while (*p == ' ') p++;
        if (!*p) break;
        rest[n] = p;
        sscanf(p, "%255s", a[n]);
        while (*p && *p != ' ') p++;
        n++;
    }
    if (n == 0) return fail(99, "Empty command");
    if (!connected || !data_dir()) { fail(1, "No instrument connected"); return answer(""); }
    load_tests();

    if (strcmp(a[0], "Diagnostics") == 0 && strcmp(a[1], "List") == 0) {
        int i;
        reply[0] = 0;
        for (i = 0; i < entryCount; i++)
            if (i == 0 || strcmp(entries[i].test, entries[i - 1].test) != 0)
                snprintf(reply + strlen(reply), sizeof reply - strlen(reply), "%s\n", entries[i].test);
        return reply;
    }
    if (strcmp(a[0], "Diagnostics") == 0 && strcmp(a[1], "Translate") == 0 && n >= 4) {
        char prefix[32];
        if (n == 4) return answer("%s", translated(a[3], "description", a[2]));
        snprintf(prefix, sizeof prefix, "step%d", atoi(a[4]));
        return answer("%s", translated(a[3], prefix, a[2]));
    }
    if (strcmp(a[0], "Diagnostics") == 0 && strcmp(a[1], "Query") == 0 && n == 4) {
        if (!test_exists(a[2])) return fail(10, "Unknown test %s", a[2]);
        if (strcmp(a[3], "numberofsteps") == 0) return answer("%d", step_count(a[2]));
        if (strcmp(a[3], "version") == 0) return answer("%s", lookup(a[2], "version") ? lookup(a[2], "version") : "");
        return fail(11, "Unknown query %s", a[3]);
    }
    if (strcmp(a[0], "DiagnosticsLoad") == 0 && n == 2) {
        if (!test_exists(a[1])) { fail(10, "Unknown test %s", a[1]); return answer("DIAGNOSTICS 0x01"); }
        snprintf(loadedTest, sizeof loadedTest, "%s", a[1]);
        stepsRun = 0;
        stepEnd = 0;
        return answer("DIAGNOSTICS 0x00");
    }
    if (strcmp(a[0], "DiagnosticsRun") == 0 && n == 2) return diagnostics_run(a[1]);
    if (strcmp(a[0], "DiagnosticsDone") == 0) return diagnostics_done();
    if (strcmp(a[0], "DiagnosticsReport") == 0 && n >= 3) return diagnostics_report(a[1], rest[2]);
    if (strcmp(a[0], "DiagnosticsImage") == 0 && n >= 4) return diagnostics_image(a[1], atoi(a[2]), rest[3]);
    if ((strcmp(a[0], "DastPut") == 0 || strcmp(a[0], "DiagnosticsPut") == 0) && n >= 2) return put_dast(rest[1]);

    if (strcmp(a[0], "SelfTestRun") == 0) {
        selfTestAt = time(NULL);
        selfTestEnd = now() + 0.5;
        selfTestRuns++;
        return answer("<00>");
    }
    if (strcmp(a[0], "AnalyticsRun") == 0) {
        analyticsAt = time(NULL);
        analyticsEnd = now() + 0.3;
        analyticsRuns++;
        return answer("<00>");
    }
    if (strcmp(a[0], "SelfTestDone") == 0) return answer(selfTestAt && now() >= selfTestEnd ? "SELFTEST 0x07" : "SELFTEST 0x01");
    if (strcmp(a[0], "AnalyticsDone") == 0) return answer(analyticsAt && now() >= analyticsEnd ? "ANALYTICS 0x07" : "ANALYTICS 0x01");
    if (strcmp(a[0], "SelfTestReport") == 0 && n >= 2) return self_test_report(rest[1]);
    if (strcmp(a[0], "AnalyticsReport") == 0 && n >= 2) return analytics_report(rest[1]);
    if ((strcmp(a[0], "SelfTest") == 0 || strcmp(a[0], "Analytics") == 0) && strcmp(a[1], "Query") == 0 && strcmp(a[2], "version") == 0)
        return answer("1.0");
    if (strcmp(a[0], "SelfTest") == 0 && strcmp(a[1], "Translate") == 0)
        return answer("Checks the instrument storage and the stored test scripts; no action is needed.");
    if (strcmp(a[0], "Analytics") == 0 && strcmp(a[1], "Translate") == 0)
        return answer("Reads the serial number and usage counters of the instrument.");
    if (strcmp(a[0], "SelfTestImage") == 0 || strcmp(a[0], "AnalyticsImage") == 0) return answer("<00>");
    if ((r = spot_command(command))) return r;
    return fail(99, "Unknown command %s", command);
}

/* ---- XDS4 exports ---- */

EXPORT const char *Execute(const char *command)
{
    const char *r;
    pthread_mutex_lock(&lock);
    r = execute(command ? command : "");
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT BOOL Connect(void)
{
    pthread_mutex_lock(&lock);
    connected = data_dir() != NULL;
    if (!connected) fail(1, "No instrument connected");
    else if (strcmp(connectedDir, data_dir()) != 0) {   /* another instrument: its own fresh state */
        snprintf(connectedDir, sizeof connectedDir, "%s", data_dir());
        loadedTest[0] = 0;
        stepsRun = diagnosticsRuns = selfTestRuns = analyticsRuns = 0;
        stepEnd = selfTestEnd = analyticsEnd = 0;
        selfTestAt = analyticsAt = 0;
        calibrated = dataReady = nextReading = measurementCount = calibrationCount = 0;
    }
    pthread_mutex_unlock(&lock);
    return connected;
}

EXPORT BOOL Disconnect(void) { connected = 0; return 1; }
EXPORT BOOL IsConnected(void) { return connected && data_dir() != NULL; }
EXPORT int GetLastErrorCode(void) { return lastError; }
EXPORT const char *GetLastErrorString(void) { return answer("%s", lastErrorText); }
EXPORT const char *GetSerialNum(void) { return answer("%s", serial()); }

static BOOL unsupported(const char *what)
{
    pthread_mutex_lock(&lock);
    fail(20, "Not supported by the simulated instrument: %s", what);
    pthread_mutex_unlock(&lock);
    return 0;
}

static BOOL calibrate(const char *step)
{
    BOOL ok;
    pthread_mutex_lock(&lock);
    ok = connected && (!step || !strcmp(step, "White") || !strcmp(step, "Black"));
    if (!connected) fail(1, "No instrument connected");
    else if (!ok) fail(21, "Unknown calibration step %s", step);
    else { calibrated = 1; calibrationCount++; }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT BOOL AbortCalibration(void) { return 1; }
EXPORT BOOL Calibrate(void) { return calibrate(NULL); }
EXPORT BOOL CalibrateStep(const char *step) { return calibrate(step ? step : ""); }
EXPORT BOOL ClearSamples(void) { return unsupported("ClearSamples"); }
EXPORT BOOL Configure(void) { return unsupported("Configure"); }
EXPORT int ExecuteBinary(const uint8_t *in, uint32_t inLength, uint32_t timeout, uint8_t *out, uint32_t outSize)
{
    (void)timeout; (void)out; (void)outSize;
    if (in && inLength >= 12 && memcmp(in, "CaptureImage", 12) == 0) return 0;
    return unsupported("ExecuteBinary") - 1;
}
EXPORT const char *GetAvailableSettings(void) { return answer(""); }
EXPORT const char *GetCalMode(void) { return answer(""); }
EXPORT int GetCalProgress(void) { return 0; }
EXPORT int GetCalStatus(void) { return !calibrated; }
EXPORT const char *GetCalSteps(void) { return answer("White;Black"); }

static int option_index(const char *setting)
{
    int i;
    for (i = 0; i < optionCount; i++)
        if (strcmp(optionKeys[i], setting) == 0) return i;
    return -1;
}

EXPORT const char *GetOption(const char *setting)
{
    int i = setting ? option_index(setting) : -1;
    return answer("%s", i < 0 ? "" : optionValues[i]);
}
EXPORT int GetSampleCount(void) { return 0; }
EXPORT float GetSampleData(int set, int wl) { (void)set; (void)wl; return 0; }
EXPORT const char *GetSettingOptions(const char *setting)
{
    return answer("%s", setting && strcmp(setting, "Connection_Method") == 0 ? "SIM" : "");
}
EXPORT float GetSpectralData(int set, int wl) { return set == 0 && wl >= 0 && wl < WAVELENGTHS ? reading[wl] : 0; }
EXPORT int GetSpectralSetCount(void) { return 1; }
EXPORT const char *GetSpectralSetName(int index) { return answer("%s", index == 0 ? set_name() : ""); }
EXPORT int GetWavelengthCount(void) { return WAVELENGTHS; }
EXPORT int GetWavelengthValue(int index) { return 400 + 10 * index; }
EXPORT BOOL IsDataReady(void) { return dataReady; }
EXPORT BOOL Measure(void)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = connected ? measure() : (fail(1, "No instrument connected"), 0);
    pthread_mutex_unlock(&lock);
    return ok;
}
EXPORT BOOL ScanAbort(void) { return unsupported("ScanAbort"); }
EXPORT BOOL ScanConfig(int patches, float width) { (void)patches; (void)width; return unsupported("ScanConfig"); }
EXPORT int ScanGetCount(void) { return 0; }
EXPORT const char *ScanGetData(int patch, int set) { (void)patch; (void)set; return answer(""); }
EXPORT int ScanGetStatus(void) { return 0; }
EXPORT BOOL ScanIsSupported(void) { return 0; }
EXPORT BOOL ScanStart(void) { return unsupported("ScanStart"); }
EXPORT BOOL SetCurrentSample(int sample) { (void)sample; return unsupported("SetCurrentSample"); }
EXPORT BOOL SetOption(const char *setting, const char *option)
{
    int i;
    if (!setting || !option) return 0;
    pthread_mutex_lock(&lock);
    if ((i = option_index(setting)) < 0 && optionCount < 16) i = optionCount++;
    if (i >= 0) {
        snprintf(optionKeys[i], sizeof optionKeys[i], "%s", setting);
        snprintf(optionValues[i], sizeof optionValues[i], "%s", option);
    }
    pthread_mutex_unlock(&lock);
    return i >= 0;
}

/* ---- i1Pro exports (results: 0 no error, 5 device not open, 6 not connected, 8 no data, 2 bad buffer, 4 bad argument) ---- */

static int i1Device, i1Open, i1Calibrated;

static int i1_handle_ok(void *handle) { return handle == &i1Device && data_dir() != NULL; }

static int i1_text(const char *text, char *buffer, uint32_t *size)
{
    if (!buffer || !size) return 4;
    if (strlen(text) + 1 > *size) { *size = strlen(text) + 1; return 2; }
    strcpy(buffer, text);
    *size = strlen(text) + 1;
    return 0;
}

EXPORT int I1_GetDevices(void ***devices, uint64_t *count)
{
    if (!devices || !count) return 4;
    if (data_dir() && *count > 0 && *devices) { (*devices)[0] = &i1Device; *count = 1; }
    else *count = 0;
    return 0;
}
EXPORT int I1_OpenDevice(void *handle) { if (!i1_handle_ok(handle)) return 6; i1Open = 1; return 0; }
EXPORT int I1_CloseDevice(void *handle) { if (!i1_handle_ok(handle)) return 6; i1Open = 0; return 0; }
EXPORT int I1_GetConnectionStatus(void *handle) { return i1_handle_ok(handle) ? (i1Open ? 3 : 1) : 0; }
EXPORT int I1_GetGlobalOption(const char *key, char *buffer, uint32_t *size) { (void)key; return i1_text("", buffer, size); }
EXPORT int I1_SetGlobalOption(const char *key, const char *value) { return key && value ? 0 : 4; }
EXPORT int I1_SetOption(void *handle, const char *key, const char *value)
{
    if (!i1_handle_ok(handle)) return 6;
    if (!i1Open) return 5;
    return key && value ? 0 : 4;
}
EXPORT int I1_GetOption(void *handle, const char *key, char *buffer, uint32_t *size)
{
    if (!i1_handle_ok(handle)) return 6;
    if (!i1Open) return 5;
    if (!key) return 4;
    if (!strcmp(key, "DeviceTypeKey")) return i1_text("i1Pro2", buffer, size);
    if (!strcmp(key, "SDKVersion")) return i1_text("1.00", buffer, size);
    if (!strcmp(key, "SerialNumber")) return i1_text(serial(), buffer, size);
    if (!strcmp(key, "LastError")) return i1_text("0", buffer, size);
    if (!strcmp(key, "AvailableMeasurementModes")) return i1_text("ReflectanceSpot", buffer, size);
    if (!strcmp(key, "HasLowResolution")) return i1_text("0", buffer, size);
    if (!strcmp(key, "TimeUntilCalibrationExpire")) return i1_text(i1Calibrated ? "86400" : "-1", buffer, size);
    return i1_text("", buffer, size);
}
EXPORT int I1_Calibrate(void *handle)
{
    if (!i1_handle_ok(handle)) return 6;
    if (!i1Open) return 5;
    i1Calibrated = 1;
    return 0;
}
EXPORT int I1_TriggerMeasurement(void *handle)
{
    int ok;
    if (!i1_handle_ok(handle)) return 6;
    if (!i1Open) return 5;
    pthread_mutex_lock(&lock);
    ok = measure();
    pthread_mutex_unlock(&lock);
    return ok ? 0 : 8;
}
EXPORT int32_t I1_GetNumberOfAvailableSamples(void *handle) { return i1_handle_ok(handle) && dataReady ? 1 : 0; }
EXPORT int I1_GetSpectrum(void *handle, float *spectrum, int32_t index)
{
    int i;
    if (!i1_handle_ok(handle)) return 6;
    if (!spectrum || index != 0) return 4;
    if (!dataReady) return 8;
    for (i = 0; i < 36; i++) spectrum[i] = reading[i < 2 ? 0 : i - 2 >= WAVELENGTHS ? WAVELENGTHS - 1 : i - 2] / 100;
    return 0;
}
EXPORT int I1_GetButtonStatusD(void *handle) { return i1_handle_ok(handle) && i1Open ? 1 : 0; }
