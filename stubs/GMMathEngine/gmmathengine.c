/*
 * Stand-in for GMMathEngine\GMMathEngine.dll, the native 903 formulation engine (FensaRel/GMMathEngineWrapper.cs).
 * Only the entry points the code calls. It answers as the engine does: GMMathEngineCreate returns 0, -1 (no such
 * folder) or -2 (no remtab folder in it); GMMathEngineLoadAssortment returns 0 when the IFS file gives colorants;
 * the recipe list is filled by GMMathEnginecalForm (formulation) and GMMathEngineBatchAsWaste (correction, its first
 * recipe being the batch itself).
 * Data the stand-in reads from the IFS file: each [Colorant] section with IDNumber= and Reflectance=<31 masstone
 * reflectances in percent, 400-700 nm every 10 nm>; a colorant whose section has CAN lines is a base (resin).
 * Colour maths: single-constant Kubelka-Munk on the mixture's volume fractions; quantities are percent of the can's
 * formulation volume (the base within the SetResin range, total at most 100), normalised for the spectrum.
 * dDE is CIE76 under the first illuminant of GMMathEngineSetCustomIlluminant (rows of 31 X, 31 Y, 31 Z weights),
 * dM1/dM2 under the second and third. Reflectances handed over are 0-1, rows of 31 (the second row unused).
 * Build: gcc -shared -fPIC -o libgmmathengine.so gmmathengine.c -lm
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define NPTS 31
#define MAXCOLORANTS 64
#define MAXRECIPES 10
#define EXPORT __attribute__((visibility("default")))

typedef struct {
    int nPigmentIDs[10];
    double dPigmentQty[10];
    double dContrastRatio, dCost, dM1, dM2, dDE;
    double dSynthesizedSpectralData[62];
    int nNumberOfComponents;
    double dThickness, dFormulaScore, dLValue;
    int nListIndex;
    double _dDE[3];
} RecipeOut;

typedef struct { double d[2 * NPTS]; } SpectralData;

typedef struct {
    int id, isResin, hasData;
    short inSelection, useInEveryMatch;
    double minQuantity, maxQuantity, ks[NPTS];
} Colorant;

static Colorant Colorants[MAXCOLORANTS];
static int ColorantCount, ResinId, NextRecipe, RecipeCount;
static double ResinMin, ResinMax, MaxAddition, Standard[NPTS], Weights[3][3][NPTS];
static RecipeOut Recipes[MAXRECIPES + 1];

static double ks_of(double r) { if (r < 0.001) r = 0.001; return (1 - r) * (1 - r) / (2 * r); }
static double refl_of(double ks) { if (ks < 0) ks = 0; return 1 + ks - sqrt(ks * ks + 2 * ks); }
static double lab_f(double t) { return t > 216.0 / 24389 ? cbrt(t) : (24389.0 / 27 * t + 16) / 116; }

static void to_lab(int light, const double *refl, double *lab)
{
    double xyz[3] = { 0, 0, 0 }, white[3] = { 0, 0, 0 };
    for (int k = 0; k < 3; k++)
        for (int i = 0; i < NPTS; i++) { xyz[k] += Weights[light][k][i] * refl[i]; white[k] += Weights[light][k][i]; }
    for (int k = 0; k < 3; k++) if (white[k] <= 0) white[k] = 1;
    double fx = lab_f(xyz[0] / white[0]), fy = lab_f(xyz[1] / white[1]), fz = lab_f(xyz[2] / white[2]);
    lab[0] = 116 * fy - 16; lab[1] = 500 * (fx - fy); lab[2] = 200 * (fy - fz);
}

static double delta_e(int light, const double *a, const double *b)
{
    double la[3], lb[3];
    to_lab(light, a, la); to_lab(light, b, lb);
    return sqrt((la[0] - lb[0]) * (la[0] - lb[0]) + (la[1] - lb[1]) * (la[1] - lb[1]) + (la[2] - lb[2]) * (la[2] - lb[2]));
}

static Colorant *find(int id)
{
    for (int i = 0; i < ColorantCount; i++) if (Colorants[i].id == id) return &Colorants[i];
    return NULL;
}

/* Spectrum, dDE (against the standard) and L of a recipe; slot 0 is always the resin. */
static void synthesize(RecipeOut *r)
{
    double mix[NPTS] = { 0 }, total = 0, refl[NPTS], lab[3];
    for (int j = 0; j < 10; j++) {
        Colorant *c = find(j == 0 ? ResinId : r->nPigmentIDs[j]);
        if (!c || !c->hasData || r->dPigmentQty[j] <= 0) continue;
        for (int i = 0; i < NPTS; i++) mix[i] += r->dPigmentQty[j] * c->ks[i];
        total += r->dPigmentQty[j];
    }
    for (int i = 0; i < NPTS; i++) {
        refl[i] = refl_of(total > 0 ? mix[i] / total : 0);
        r->dSynthesizedSpectralData[i] = r->dSynthesizedSpectralData[i + NPTS] = refl[i];
    }
    for (int l = 0; l < 3; l++) r->_dDE[l] = delta_e(l, Standard, refl);
    r->dDE = r->dFormulaScore = r->_dDE[0];
    r->dM1 = r->_dDE[1];
    r->dM2 = r->_dDE[2];
    to_lab(0, refl, lab);
    r->dLValue = lab[0];
    r->dThickness = 1;
}

/* Least squares x (n <= 3): sum x_j (ks_j - goal) = goal - start, the mixing ratios to the starting material. */
static int fit(const double *start, const int *ids, int n, double *x)
{
    double m[3][4];
    const double *ks[3];
    for (int j = 0; j < n; j++) ks[j] = find(ids[j])->ks;
    for (int a = 0; a < n; a++) {
        for (int b = 0; b < n; b++) {
            m[a][b] = 0;
            for (int i = 0; i < NPTS; i++) { double g = ks_of(Standard[i]); m[a][b] += (ks[a][i] - g) * (ks[b][i] - g); }
        }
        m[a][n] = 0;
        for (int i = 0; i < NPTS; i++) { double g = ks_of(Standard[i]); m[a][n] += (ks[a][i] - g) * (g - start[i]); }
    }
    for (int col = 0; col < n; col++) {
        int p = col;
        for (int r = col + 1; r < n; r++) if (fabs(m[r][col]) > fabs(m[p][col])) p = r;
        if (fabs(m[p][col]) < 1e-12) return 0;
        for (int k = 0; k <= n; k++) { double t = m[col][k]; m[col][k] = m[p][k]; m[p][k] = t; }
        for (int r = 0; r < n; r++) {
            if (r == col) continue;
            double f = m[r][col] / m[col][col];
            for (int k = col; k <= n; k++) m[r][k] -= f * m[col][k];
        }
    }
    for (int j = 0; j < n; j++) { x[j] = m[j][n] / m[j][j]; if (x[j] <= 1e-6) return 0; }
    return 1;
}

/* Keeps the MAXRECIPES recipes with the lowest dDE, in that order. */
static void add_recipe(const RecipeOut *r)
{
    if (RecipeCount == MAXRECIPES && Recipes[MAXRECIPES - 1].dDE <= r->dDE) return;
    int at = RecipeCount < MAXRECIPES ? RecipeCount++ : MAXRECIPES - 1;
    Recipes[at] = *r;
    for (; at > 0 && Recipes[at - 1].dDE > Recipes[at].dDE; at--) {
        RecipeOut t = Recipes[at]; Recipes[at] = Recipes[at - 1]; Recipes[at - 1] = t;
    }
}

static int usable(const Colorant *c) { return c->hasData && !c->isResin && c->inSelection && c->maxQuantity > 0; }

/* One set of colorants mixed into the starting material: the resin (formulation) or the batch (correction). */
static void try_set(const double *start, const int *ids, int n, int correction)
{
    double x[3], sum = 0;
    if (!fit(start, ids, n, x)) return;
    for (int j = 0; j < n; j++) sum += x[j];
    double base = correction ? 100 : fmin(ResinMax, 100 / (1 + sum));
    if (correction ? sum * 100 > MaxAddition : base < ResinMin - 1e-9) return;
    RecipeOut r;
    memset(&r, 0, sizeof r);
    r.nPigmentIDs[0] = ResinId;
    r.dPigmentQty[0] = correction ? 0 : base;
    for (int j = 0; j < n; j++) { r.nPigmentIDs[j + 1] = ids[j]; r.dPigmentQty[j + 1] = x[j] * base; }
    r.nNumberOfComponents = n + 1;
    if (correction) {
        for (int i = 0; i < NPTS; i++) {
            double mix = start[i];
            for (int j = 0; j < n; j++) mix += x[j] * find(ids[j])->ks[i];
            r.dSynthesizedSpectralData[i] = r.dSynthesizedSpectralData[i + NPTS] = refl_of(mix / (1 + sum));
        }
        for (int l = 0; l < 3; l++) r._dDE[l] = delta_e(l, Standard, r.dSynthesizedSpectralData);
        r.dDE = r.dFormulaScore = r._dDE[0]; r.dM1 = r._dDE[1]; r.dM2 = r._dDE[2]; r.dThickness = 1;
    } else {
        synthesize(&r);
    }
    add_recipe(&r);
}

/* Every set of one to three usable colorants. */
static void search(const double *start, int correction)
{
    int u[MAXCOLORANTS], n = 0;
    for (int i = 0; i < ColorantCount; i++) if (usable(&Colorants[i])) u[n++] = Colorants[i].id;
    for (int a = 0; a < n; a++) {
        int ids[3] = { u[a] };
        try_set(start, ids, 1, correction);
        for (int b = a + 1; b < n; b++) {
            ids[1] = u[b];
            try_set(start, ids, 2, correction);
            for (int d = b + 1; d < n; d++) { ids[2] = u[d]; try_set(start, ids, 3, correction); }
        }
    }
    for (int i = 0; i < RecipeCount; i++) Recipes[i].nListIndex = i;
}

EXPORT short GMMathEngineCreate(const char *path)
{
    char dir[1024], remtab[1100];
    struct stat st;
    snprintf(dir, sizeof dir, "%s", path ? path : "");
    for (char *p = dir; *p; p++) if (*p == '\\') *p = '/';
    if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) return -1;
    snprintf(remtab, sizeof remtab, "%s/remtab", dir);
    if (stat(remtab, &st) != 0 || !S_ISDIR(st.st_mode)) return -2;
    ColorantCount = RecipeCount = NextRecipe = 0;
    return 0;
}

EXPORT short GMMathEngineDestroy(void)
{
    ColorantCount = RecipeCount = NextRecipe = 0;
    return 0;
}

EXPORT short GMMathEngineLoadAssortment(const char *filePath)
{
    char path[1024], line[4096];
    snprintf(path, sizeof path, "%s", filePath ? filePath : "");
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    FILE *f = fopen(path, "r");
    if (!f) return 1;
    ColorantCount = 0;
    Colorant *c = NULL;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (!eq) {
            if (strcmp(line, "[Colorant]") == 0 && ColorantCount < MAXCOLORANTS) {
                c = &Colorants[ColorantCount++];
                memset(c, 0, sizeof *c);
                c->id = -1; c->inSelection = 1; c->maxQuantity = 100;
            }
            continue;
        }
        if (!c) continue;
        *eq = 0;
        if (strcmp(line, "IDNumber") == 0) c->id = atoi(eq + 1);
        else if (strncmp(line, "CAN", 3) == 0) c->isResin = 1;
        else if (strcmp(line, "Reflectance") == 0) {
            char *s = eq + 1;
            int n = 0;
            for (; n < NPTS && s && *s; n++) { c->ks[n] = ks_of(atof(s) / 100); s = strchr(s, ','); if (s) s++; }
            c->hasData = n == NPTS;
        }
    }
    fclose(f);
    int usableCount = 0;
    for (int i = 0; i < ColorantCount; i++) if (Colorants[i].hasData) usableCount++;
    return usableCount ? 0 : 2;
}

EXPORT void GMMathEngineSetCustomIlluminant(const double *illuminants, const char *illuminant, const char *observer)
{
    (void)illuminant; (void)observer;
    for (int l = 0; l < 3; l++)
        for (int k = 0; k < 3; k++)
            for (int i = 0; i < NPTS; i++) Weights[l][k][i] = illuminants[l * 93 + k * NPTS + i];
}

EXPORT void GMMathEngineSetResin(int resinId, double minQuantity, double maxQuantity)
{
    ResinId = resinId; ResinMin = minQuantity; ResinMax = maxQuantity;
}

EXPORT void GMMathEngineGetColorant(int id, short *isInSelection, double *minQuantity, double *maxQuantity, short *useInEveryMatch)
{
    Colorant *c = find(id);
    if (!c) return;
    *isInSelection = c->inSelection; *minQuantity = c->minQuantity; *maxQuantity = c->maxQuantity; *useInEveryMatch = c->useInEveryMatch;
}

EXPORT void GMMathEngineSetColorant(int id, short isInSelection, double minQuantity, double maxQuantity, short useInEveryMatch)
{
    Colorant *c = find(id);
    if (!c) return;
    c->inSelection = isInSelection; c->minQuantity = minQuantity; c->maxQuantity = maxQuantity; c->useInEveryMatch = useInEveryMatch;
}

EXPORT void GMMathEngineSetStandard(SpectralData standard)
{
    for (int i = 0; i < NPTS; i++) Standard[i] = standard.d[i];
}

EXPORT void GMMathEnginecalForm(void)
{
    Colorant *resin = find(ResinId);
    RecipeCount = NextRecipe = 0;
    if (resin && resin->hasData) search(resin->ks, 0);
}

EXPORT void GMMathEngineSetAdditionModeOptions(double maxAdd, double minAdd, short addResin)
{
    (void)minAdd; (void)addResin;
    MaxAddition = maxAdd;
}

EXPORT void GMMathEngineSetGeneralCorrectionOptions(int addMode, int allowNewPigment, int colorOnly)
{
    (void)addMode; (void)allowNewPigment; (void)colorOnly;
}

/* Correction of a measured batch: the batch itself first, then the additions (percent of the batch). */
EXPORT void GMMathEngineBatchAsWaste(const double *mistint, double density)
{
    (void)density;
    double start[NPTS];
    RecipeOut batch;
    memset(&batch, 0, sizeof batch);
    batch.nPigmentIDs[0] = ResinId;
    for (int i = 0; i < NPTS; i++) {
        start[i] = ks_of(mistint[i]);
        batch.dSynthesizedSpectralData[i] = batch.dSynthesizedSpectralData[i + NPTS] = mistint[i];
    }
    for (int l = 0; l < 3; l++) batch._dDE[l] = delta_e(l, Standard, mistint);
    batch.dDE = batch._dDE[0];
    batch.nNumberOfComponents = 1;
    RecipeCount = NextRecipe = 0;
    search(start, 1);
    memmove(&Recipes[1], &Recipes[0], sizeof(RecipeOut) * RecipeCount);
    Recipes[0] = batch;
    RecipeCount++;
}

EXPORT short GMMathEngineRecipeListSeekHead(void) { NextRecipe = 0; return 0; }

EXPORT int GMMathEngineNumberOfRecipes(void) { return RecipeCount; }

EXPORT void GMMathEngineRecipeListGetNext(RecipeOut *recipe)
{
    if (NextRecipe < RecipeCount) *recipe = Recipes[NextRecipe++];
}

EXPORT void GMMathEngineSynthesize(RecipeOut *recipe)
{
    synthesize(recipe);
}
