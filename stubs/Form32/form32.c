/*
 * Stand-in for Form32.dll, the native 703 formulation engine (Formulation703/Form32.cs imports it, Cdecl, ANSI).
 * It works on the folder that Form32Factory writes and answers as the engine does: Formulate returns 0 and writes
 * results.ini, or one of the engine's failure codes (2000 cannot generate, 2001 will not fit in the can, 2002 the
 * colorants it needs are out of stock, 2003 no correction found, 47 colours too close for a correction, 1 unreadable
 * input). Explode returns 1 when it unpacks X.XCC to X.XC.
 *
 * The stand-in's own data formats (the real ones are the engine maker's):
 *  - a colorant file (X.XCC) is stored unpacked, so Explode copies it. It is an INI file:
 *      [Base n]    Name=, Type=Opaque|Clear|Colored, Prefill=<percent of the can filled with base>,
 *                  Refl=<16 reflectances in percent, 400-700 nm every 20 nm>
 *      [Pigment n] Name=, KS=<16 Kubelka-Munk K/S values added by one ounce in a gallon>
 *  - Trist.ini holds the 16-point tristimulus weights: [Daylight], [Incandescent], [Fluorescent], each X=, Y=, Z=.
 *  - Form.ini: [Formulation] Maximum pigments=<most colorants in one formula>, Maximum dE=<largest average dE
 *    (Match Rating / 4) of a formula the engine returns>.
 * Formulation: single-constant Kubelka-Munk. For each allowed base and each set of up to "Maximum pigments"
 * colorants it fits the amounts by least squares on K/S, rounds them to shots, predicts the reflectance and rates it
 * with CIE76 dE under the three lights (Match Rating = 2*dE1 + dE2 + dE3). A correction fits the additions that take
 * the mistint (mistint.ini) to the target (target.ini); with formula.ini present it is a "Correct from formula".
 * Build: gcc -shared -fPIC -o libform32.so form32.c -lm
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define NPTS 16
#define MAXITEMS 64
#define MAXRESULTS 99

typedef struct { char name[64]; char type[16]; double prefill; double ks[NPTS]; } Base;
typedef struct { char name[64]; double ks[NPTS]; int outOfStock; } Pigment;
typedef struct { int base; int n; int pig[4]; double oz[4]; double de[3]; double lab[3]; double rating; int good, fits; } Formula;

/* The engine is given Windows paths: a backslash separates folders as a slash does. */
static FILE *open_file(const char *path, const char *mode)
{
    char local[1024];
    snprintf(local, sizeof local, "%s", path);
    for (char *c = local; *c; c++) if (*c == '\\') *c = '/';
    return fopen(local, mode);
}

static char *read_file(const char *path)
{
    FILE *f = open_file(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    if (buf && fread(buf, 1, n, f) != (size_t)n) { free(buf); buf = NULL; }
    if (buf) buf[n] = 0;
    fclose(f);
    return buf;
}

static void trim(char *s)
{
    char *p = s;
    while (*p == ' ' || *p == '\t') p++;
    memmove(s, p, strlen(p) + 1);
    size_t n = strlen(s);
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n')) s[--n] = 0;
}

/* Value of key in [section] of an INI text (names without case), or 0 when missing. */
static int ini_get(const char *text, const char *section, const char *key, char *out, size_t size)
{
    if (!text) return 0;
    int inSection = 0;
    const char *line = text;
    while (*line) {
        const char *end = strchr(line, '\n');
        size_t len = end ? (size_t)(end - line) : strlen(line);
        char buf[1024];
        if (len >= sizeof buf) len = sizeof buf - 1;
        memcpy(buf, line, len);
        buf[len] = 0;
        trim(buf);
        if (buf[0] == '[') {
            char *close = strchr(buf, ']');
            if (close) *close = 0;
            inSection = strcasecmp(buf + 1, section) == 0;
        } else if (inSection && buf[0] != ';') {
            char *eq = strchr(buf, '=');
            if (eq) {
                *eq = 0;
                trim(buf);
                if (strcasecmp(buf, key) == 0) {
                    snprintf(out, size, "%s", eq + 1);
                    trim(out);
                    return 1;
                }
            }
        }
        if (!end) break;
        line = end + 1;
    }
    return 0;
}

static double ini_double(const char *text, const char *section, const char *key, double fallback)
{
    char v[256];
    return ini_get(text, section, key, v, sizeof v) && v[0] ? atof(v) : fallback;
}

static int parse_list(const char *s, double *values, int count)
{
    int n = 0;
    while (s && *s && n < count) {
        values[n++] = atof(s);
        s = strchr(s, ',');
        if (s) s++;
    }
    return n;
}

static char *read_in(const char *folder, const char *name)
{
    char path[1024];
    snprintf(path, sizeof path, "%s/%s", folder, name);
    return read_file(path);
}

static double ks_of(double percent)
{
    double r = percent / 100.0;
    if (r < 0.001) r = 0.001;
    return (1 - r) * (1 - r) / (2 * r);
}

static double refl_of(double ks)
{
    if (ks < 0) ks = 0;
    return 100.0 * (1 + ks - sqrt(ks * ks + 2 * ks));
}

/* 16 reflectances (percent) of [Reflectance] 400..700 in an INI file, 0 when missing. */
static int read_refls(const char *folder, const char *name, double *refl)
{
    char *text = read_in(folder, name);
    if (!text) return 0;
    int ok = 1;
    for (int i = 0; i < NPTS; i++) {
        char key[8], v[64];
        snprintf(key, sizeof key, "%d", 400 + 20 * i);
        if (!ini_get(text, "Reflectance", key, v, sizeof v)) ok = 0;
        refl[i] = atof(v);
    }
    free(text);
    return ok;
}

static const char *Lights[3] = { "Daylight", "Incandescent", "Fluorescent" };
static double Weights[3][3][NPTS];

static int load_weights(const char *folder)
{
    char *text = read_in(folder, "Trist.ini");
    if (!text) return 0;
    int ok = 1;
    for (int l = 0; l < 3; l++)
        for (int k = 0; k < 3; k++) {
            char key[2] = { "XYZ"[k], 0 }, v[1024];
            if (!ini_get(text, Lights[l], key, v, sizeof v) || parse_list(v, Weights[l][k], NPTS) != NPTS) ok = 0;
        }
    free(text);
    return ok;
}

static double lab_f(double t) { return t > 216.0 / 24389 ? cbrt(t) : (24389.0 / 27 * t + 16) / 116; }

static void to_lab(int light, const double *refl, double *lab)
{
    double xyz[3] = { 0, 0, 0 }, white[3] = { 0, 0, 0 };
    for (int k = 0; k < 3; k++)
        for (int i = 0; i < NPTS; i++) {
            xyz[k] += Weights[light][k][i] * refl[i] / 100;
            white[k] += Weights[light][k][i];
        }
    double fx = lab_f(xyz[0] / white[0]), fy = lab_f(xyz[1] / white[1]), fz = lab_f(xyz[2] / white[2]);
    lab[0] = 116 * fy - 16;
    lab[1] = 500 * (fx - fy);
    lab[2] = 200 * (fy - fz);
}

static double delta_e(int light, const double *r1, const double *r2)
{
    double a[3], b[3];
    to_lab(light, r1, a);
    to_lab(light, r2, b);
    return sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
}

/* Least squares amounts c (n <= 4) with start + sum c_j * ks_j closest to goal; 0 when singular. */
static int fit(const double *start, const double *goal, const double *ks[], int n, double *c)
{
    double m[4][5];
    for (int a = 0; a < n; a++) {
        for (int b = 0; b < n; b++) {
            m[a][b] = 0;
            for (int i = 0; i < NPTS; i++) m[a][b] += ks[a][i] * ks[b][i];
        }
        m[a][n] = 0;
        for (int i = 0; i < NPTS; i++) m[a][n] += ks[a][i] * (goal[i] - start[i]);
    }
    for (int col = 0; col < n; col++) {
        int pivot = col;
        for (int r = col + 1; r < n; r++) if (fabs(m[r][col]) > fabs(m[pivot][col])) pivot = r;
        if (fabs(m[pivot][col]) < 1e-12) return 0;
        for (int k = 0; k <= n; k++) { double t = m[col][k]; m[col][k] = m[pivot][k]; m[pivot][k] = t; }
        for (int r = 0; r < n; r++) {
            if (r == col) continue;
            double f = m[r][col] / m[col][col];
            for (int k = col; k <= n; k++) m[r][k] -= f * m[col][k];
        }
    }
    for (int a = 0; a < n; a++) c[a] = m[a][n] / m[a][a];
    return 1;
}

typedef struct {
    Base bases[MAXITEMS]; int nBases;
    Pigment pigs[MAXITEMS]; int nPigs;
    double canVolume, shotSize, maxDE; int maxPigments, primary;
    double target[NPTS];
    Formula found[4096]; int nFound;
} Job;

/* Tries one set of colorants on top of start (K/S); the fit is per gallon, the amounts are for the can. */
static void try_set(Job *job, int base, const double *start, const int *set, int n)
{
    const double *ks[4];
    double c[4], goalKs[NPTS], mix[NPTS], refl[NPTS];
    for (int i = 0; i < NPTS; i++) goalKs[i] = ks_of(job->target[i]);
    for (int j = 0; j < n; j++) ks[j] = job->pigs[set[j]].ks;
    if (n > 0 && !fit(start, goalKs, ks, n, c)) return;
    Formula f = { base, n, { 0 }, { 0 }, { 0 }, { 0 }, 0, 0, 0 };
    double scale = job->canVolume / 128.0, total = 0;
    for (int j = 0; j < n; j++) {
        double shots = floor(c[j] * scale * job->shotSize + 0.5);
        if (c[j] <= 0 || shots < 1) return;
        f.pig[j] = set[j];
        f.oz[j] = shots / job->shotSize;
        total += f.oz[j];
    }
    for (int i = 0; i < NPTS; i++) {
        mix[i] = start[i];
        for (int j = 0; j < n; j++) mix[i] += f.oz[j] / scale * ks[j][i];
        refl[i] = refl_of(mix[i]);
    }
    for (int l = 0; l < 3; l++) f.de[l] = delta_e((job->primary + l) % 3, job->target, refl);
    to_lab(job->primary, refl, f.lab);
    f.rating = 2 * f.de[0] + f.de[1] + f.de[2];
    f.good = f.rating / 4 <= job->maxDE;
    f.fits = total <= job->canVolume * (100 - job->bases[base].prefill) / 100 + 1e-9;
    if (job->nFound < (int)(sizeof job->found / sizeof job->found[0])) job->found[job->nFound++] = f;
}

static void try_all_sets(Job *job, int base, const double *start, int withOutOfStock)
{
    int set[4] = { 0 };
    try_set(job, base, start, set, 0);
    for (int a = 0; a < job->nPigs; a++) {
        if (job->pigs[a].outOfStock && !withOutOfStock) continue;
        set[0] = a;
        if (job->maxPigments >= 1) try_set(job, base, start, set, 1);
        for (int b = a + 1; b < job->nPigs && job->maxPigments >= 2; b++) {
            if (job->pigs[b].outOfStock && !withOutOfStock) continue;
            set[1] = b;
            try_set(job, base, start, set, 2);
            for (int d = b + 1; d < job->nPigs && job->maxPigments >= 3; d++) {
                if (job->pigs[d].outOfStock && !withOutOfStock) continue;
                set[2] = d;
                try_set(job, base, start, set, 3);
            }
        }
    }
}

static int by_rating(const void *a, const void *b)
{
    double d = ((const Formula *)a)->rating - ((const Formula *)b)->rating;
    return d < 0 ? -1 : d > 0;
}

/* Formulas within the dE limit: all of them, or only those that fit in the can. */
static int count_good(Job *job, int fitting)
{
    int n = 0;
    for (int i = 0; i < job->nFound; i++) if (job->found[i].good && (job->found[i].fits || !fitting)) n++;
    return n;
}

static int load_colorants(Job *job, const char *xc)
{
    char section[32], v[1024];
    for (int n = 1; n <= MAXITEMS; n++) {
        snprintf(section, sizeof section, "Base %d", n);
        if (!ini_get(xc, section, "Name", v, sizeof v)) break;
        Base *b = &job->bases[job->nBases++];
        snprintf(b->name, sizeof b->name, "%s", v);
        if (!ini_get(xc, section, "Type", b->type, sizeof b->type)) strcpy(b->type, "Opaque");
        b->prefill = ini_double(xc, section, "Prefill", 100);
        double refl[NPTS];
        if (!ini_get(xc, section, "Refl", v, sizeof v) || parse_list(v, refl, NPTS) != NPTS) return 0;
        for (int i = 0; i < NPTS; i++) b->ks[i] = ks_of(refl[i]);
    }
    for (int n = 1; n <= MAXITEMS; n++) {
        snprintf(section, sizeof section, "Pigment %d", n);
        if (!ini_get(xc, section, "Name", v, sizeof v)) break;
        Pigment *p = &job->pigs[job->nPigs++];
        snprintf(p->name, sizeof p->name, "%s", v);
        if (!ini_get(xc, section, "KS", v, sizeof v) || parse_list(v, p->ks, NPTS) != NPTS) return 0;
    }
    return job->nBases > 0;
}

static void write_results(const char *folder, Job *job, const char *type, const char *xcName, int base, int count)
{
    char path[1024];
    snprintf(path, sizeof path, "%s/results.ini", folder);
    FILE *f = open_file(path, "w");
    if (!f) return;
    time_t now = time(NULL);
    struct tm *t = localtime(&now);
    double lab[3];
    to_lab(job->primary, job->target, lab);
    fprintf(f, "[Info]\nType=%s\nXC file name=%s\nBase name=%s\nBase number=%d\nBase type=%s\n", type, xcName,
            job->bases[base].name, base + 1, job->bases[base].type);
    fprintf(f, "White top up=Off\nColored top up=Off\nEffective shot size=%g\nPrimary illuminate=%s\n", job->shotSize,
            Lights[job->primary]);
    fprintf(f, "Date=%02d/%02d/%04d\nTime=%02d:%02d:%02d\n", t->tm_mon + 1, t->tm_mday, t->tm_year + 1900, t->tm_hour,
            t->tm_min, t->tm_sec);
    fprintf(f, "L=%.2f\na=%.2f\nb=%.2f\nNumber of formulas=%d\n", lab[0], lab[1], lab[2], count);
    int written = 0;
    for (int i = 0; i < job->nFound && written < count; i++) {
        Formula *r = &job->found[i];
        if (!r->good || !r->fits || r->base != base) continue;
        written++;
        fprintf(f, "[Formula %d]\nL=%.2f\na=%.2f\nb=%.2f\nVolume=%g\nFormula Category=0\nMatch Rating=%.2f\n", written,
                r->lab[0], r->lab[1], r->lab[2], job->canVolume, r->rating);
        fprintf(f, "Real DE1=%.2f\nReal DE2=%.2f\nReal DE3=%.2f\nNumber of pigments=%d\n", r->de[0], r->de[1], r->de[2], r->n);
        for (int j = 0; j < r->n; j++) {
            long shots = lround(r->oz[j] * job->shotSize);
            fprintf(f, "Pigment #%d name=%s\nPigment #%d ounces=%ld\nPigment #%d shots=%ld\nPigment #%d cf=1\n", j + 1,
                    job->pigs[r->pig[j]].name, j + 1, shots / (long)job->shotSize, j + 1, shots % (long)job->shotSize, j + 1);
        }
    }
    fclose(f);
}

__attribute__((visibility("default"))) int Formulate(const char *folder, int mode)
{
    (void)mode;
    static Job job;
    memset(&job, 0, sizeof job);
    char *choices = read_in(folder, "Choices.ini"), *config = read_in(folder, "Config.ini");
    char *form = read_in(folder, "Form.ini"), *cans = read_in(folder, "CANSIZES.INI");
    char xcName[256] = "", v[1024], canCode[16] = "";
    char *xc = NULL;
    int code = 1;
    if (!choices || !config || !cans || !load_weights(folder) || !ini_get(choices, "General", "File name", xcName, sizeof xcName))
        goto done;
    xc = read_in(folder, xcName);
    if (!xc || !load_colorants(&job, xc)) goto done;
    job.primary = (int)ini_double(choices, "General", "Primary illuminant", 0) % 3;
    job.shotSize = ini_double(config, "CONFIGURATION", "Shot size", 1);
    job.maxPigments = (int)ini_double(form, "Formulation", "Maximum pigments", 3);
    job.maxDE = ini_double(form, "Formulation", "Maximum dE", 5);
    if (job.maxPigments > 3) job.maxPigments = 3;
    ini_get(choices, "General", "Can name code", canCode, sizeof canCode);
    job.canVolume = ini_double(cans, "Can Volumes", canCode, 0);
    if (job.canVolume <= 0 || job.shotSize <= 0) goto done;
    int maxFormulas = (int)ini_double(config, "FORMULATION", "Max formulas", 8);
    if (maxFormulas > MAXRESULTS) maxFormulas = MAXRESULTS;
    for (int n = 1; n <= (int)ini_double(choices, "Out of stock", "Number of pigments", 0); n++) {
        char key[32];
        snprintf(key, sizeof key, "Pigment #%d", n);
        if (ini_get(choices, "Out of stock", key, v, sizeof v))
            for (int p = 0; p < job.nPigs; p++)
                if (strcasecmp(job.pigs[p].name, v) == 0) job.pigs[p].outOfStock = 1;
    }
    int disabled[MAXITEMS] = { 0 };
    if (ini_get(choices, "General", "Disabled bases", v, sizeof v))
        for (char *s = v; *s; s = strchr(s, ',') ? strchr(s, ',') + 1 : s + strlen(s)) {
            int b = atoi(s);
            if (b >= 1 && b <= MAXITEMS) disabled[b - 1] = 1;
        }
    int selected = (int)ini_double(choices, "General", "Base selection", 0);

    double mistint[NPTS];
    char path[1024];
    snprintf(path, sizeof path, "%s/formula.ini", folder);
    FILE *formulaIni = open_file(path, "r");
    int isMatch = read_refls(folder, "refl.ini", job.target);
    if (formulaIni) fclose(formulaIni);
    const char *type = "Color Match";
    int base = selected >= 1 && selected <= job.nBases ? selected - 1 : 0;
    if (isMatch) {
        for (int b = 0; b < job.nBases; b++)
            if (!disabled[b] && (selected == 0 || b == selected - 1)) try_all_sets(&job, b, job.bases[b].ks, 0);
        if (count_good(&job, 1) == 0) {
            code = 2001;
            if (count_good(&job, 0) > 0) goto done;
            job.nFound = 0;
            for (int b = 0; b < job.nBases; b++)
                if (!disabled[b] && (selected == 0 || b == selected - 1)) try_all_sets(&job, b, job.bases[b].ks, 1);
            code = count_good(&job, 0) > 0 ? 2002 : 2000;
            goto done;
        }
        qsort(job.found, job.nFound, sizeof(Formula), by_rating);
        for (int i = 0; i < job.nFound; i++) if (job.found[i].good && job.found[i].fits) { base = job.found[i].base; break; }
    } else {
        if (!read_refls(folder, "mistint.ini", mistint) || !read_refls(folder, "target.ini", job.target)) goto done;
        type = formulaIni ? "Correct from formula" : "Correction";
        if (delta_e(job.primary, mistint, job.target) < 0.1) { code = 47; goto done; }
        double start[NPTS];
        for (int i = 0; i < NPTS; i++) start[i] = ks_of(mistint[i]);
        try_all_sets(&job, base, start, 0);
        if (count_good(&job, 1) == 0) { code = count_good(&job, 0) ? 2001 : 2003; goto done; }
        qsort(job.found, job.nFound, sizeof(Formula), by_rating);
    }
    int count = 0;
    for (int i = 0; i < job.nFound; i++) if (job.found[i].good && job.found[i].fits && job.found[i].base == base) count++;
    write_results(folder, &job, type, xcName, base, count < maxFormulas ? count : maxFormulas);
    code = 0;
done:
    free(choices); free(config); free(form); free(cans); free(xc);
    return code;
}

/* The stand-in keeps colorant files unpacked: X.XCC is copied to X.XC. */
__attribute__((visibility("default"))) int Explode(const char *source, const char *destination)
{
    FILE *in = open_file(source, "rb");
    if (!in) return 0;
    FILE *out = open_file(destination, "wb");
    if (!out) { fclose(in); return 0; }
    char buf[8192];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    return 1;
}

/* Prefill (percent of the can) of base baseNumber (1-based) in an unpacked colorant file; -1 when missing. */
__attribute__((visibility("default"))) float GetPrefill(const char *xcFile, int baseNumber)
{
    char *xc = read_file(xcFile), section[32];
    snprintf(section, sizeof section, "Base %d", baseNumber);
    float prefill = (float)ini_double(xc, section, "Prefill", -1);
    free(xc);
    return prefill;
}
