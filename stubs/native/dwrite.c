/* Stand-in for Windows' DirectWrite (dwrite.dll): a factory that registers font loaders, keeps text formats and
 * text layouts with what they are given, and font collections that hold no font. It reads no font, shapes and
 * draws nothing: every text measures zero (widths, heights and positions 0), while its counts (characters, lines)
 * are those of the text. The loaders that the caller registers are kept (with a reference) but never called. */
#include "com.h"

typedef uint16_t WCHAR;
typedef int32_t BOOL;

COM_IID(IID_IDWriteFactory, 0xb859ee5a, 0xd838, 0x4b5b, 0xa2, 0xe8, 0x1a, 0xdc, 0x7d, 0x93, 0xdb, 0x48);
COM_IID(IID_IDWriteFactory1, 0x30572f99, 0xdac6, 0x41db, 0xa1, 0x6e, 0x04, 0x86, 0x30, 0x7e, 0x60, 0x6a);
COM_IID(IID_IDWriteFontCollection, 0xa84cee02, 0x3eea, 0x4eee, 0xa8, 0x27, 0x87, 0xc1, 0xa0, 0x2a, 0x0f, 0xcc);
COM_IID(IID_IDWriteFontFile, 0x739d886a, 0xcef5, 0x47dc, 0x87, 0x69, 0x1a, 0x8b, 0x41, 0xbe, 0xbb, 0xb0);
COM_IID(IID_IDWriteTextFormat, 0x9c906818, 0x31d7, 0x4fd3, 0xa1, 0x51, 0x7c, 0x5e, 0x22, 0x5d, 0xb5, 0x5a);
COM_IID(IID_IDWriteTextLayout, 0x53737037, 0x6d14, 0x410b, 0x9b, 0xfe, 0x0b, 0x18, 0x2b, 0xb7, 0x09, 0x61);

#define E_NOT_SUFFICIENT_BUFFER ((HRESULT)0x8007007A)
#define DWRITE_E_ALREADYREGISTERED ((HRESULT)0x88985006)

typedef struct { uint32_t length, trailingWhitespaceLength, newlineLength; float height, baseline; BOOL isTrimmed; } LineMetrics;
typedef struct {
    float left, top, width, widthIncludingTrailingWhitespace, height, layoutWidth, layoutHeight;
    uint32_t maxBidiReorderingDepth, lineCount;
} TextMetrics;
typedef struct {
    uint32_t textPosition, length;
    float left, top, width, height;
    uint32_t bidiLevel;
    BOOL isText, isTrimmed;
} HitTestMetrics;

/* AddRef and Release of an interface that may not be ours (the loaders are the caller's callback objects). */
typedef long (*UnkFn)(void *);
static void unk_add(void *p) { if (p) ((UnkFn)(*(void ***)p)[1])(p); }
static void unk_release(void *p) { if (p) ((UnkFn)(*(void ***)p)[2])(p); }

/* The registered loaders of one kind, each held with a reference. */
typedef struct { void **items; int count; } Loaders;

typedef struct {
    Com com;
    Com *system_fonts;               /* made by the first GetSystemFontCollection */
    Loaders collection_loaders, file_loaders;
} Factory;

typedef struct { Com com; } FontCollection;

typedef struct {
    Com com;
    void *loader;
    void *key;
    uint32_t key_size;
} FontFile;

typedef struct {
    Com com;
    WCHAR *family, *locale;          /* NUL-terminated copies */
    uint32_t family_len, locale_len;
    void *fonts;                     /* the collection given, or the system one */
    int32_t weight, style, stretch;
    float size;
    int32_t text_alignment, paragraph_alignment, word_wrapping;
} TextFormat;

typedef struct {
    TextFormat format;
    WCHAR *text;
    uint32_t len;
    float max_width, max_height;
} TextLayout;

static void **factory_vt, **collection_vt, **file_vt, **format_vt, **layout_vt;

static const GUID *const factory_iids[] = { &IID_IDWriteFactory, &IID_IDWriteFactory1, NULL };
static const GUID *const collection_iids[] = { &IID_IDWriteFontCollection, NULL };
static const GUID *const file_iids[] = { &IID_IDWriteFontFile, NULL };
static const GUID *const format_iids[] = { &IID_IDWriteTextFormat, NULL };
static const GUID *const layout_iids[] = { &IID_IDWriteTextFormat, &IID_IDWriteTextLayout, NULL };

/* ---- loaders ---- */

static int loaders_find(const Loaders *l, void *loader)
{
    for (int i = 0; i < l->count; i++)
        if (l->items[i] == loader) return i;
    return -1;
}

static HRESULT loaders_add(Loaders *l, void *loader)
{
    if (!loader) return E_INVALIDARG;
    if (loaders_find(l, loader) >= 0) return DWRITE_E_ALREADYREGISTERED;
    void **items = (void **)realloc(l->items, (l->count + 1) * sizeof(void *));
    if (!items) return E_OUTOFMEMORY;
    l->items = items;
    l->items[l->count++] = loader;
    unk_add(loader);
    return S_OK;
}

static HRESULT loaders_remove(Loaders *l, void *loader)
{
    int i = loaders_find(l, loader);
    if (i < 0) return E_INVALIDARG;
    memmove(l->items + i, l->items + i + 1, (l->count - i - 1) * sizeof(void *));
    l->count--;
    unk_release(loader);
    return S_OK;
}

static void loaders_clear(Loaders *l)
{
    while (l->count) loaders_remove(l, l->items[l->count - 1]);
    free(l->items);
}

/* ---- strings ---- */

static uint32_t wlen(const WCHAR *s)
{
    uint32_t n = 0;
    while (s && s[n]) n++;
    return n;
}

/* A NUL-terminated copy of the first n characters of s (NULL gives an empty string). */
static WCHAR *wdup(const WCHAR *s, uint32_t n)
{
    WCHAR *d = (WCHAR *)calloc(n + 1, sizeof(WCHAR));
    if (d && s) memcpy(d, s, n * sizeof(WCHAR));
    return d;
}

static HRESULT wcopy_out(WCHAR *out, uint32_t size, const WCHAR *s, uint32_t n)
{
    if (!out || size < n + 1) return E_NOT_SUFFICIENT_BUFFER;
    memcpy(out, s, (n + 1) * sizeof(WCHAR));
    return S_OK;
}

/* ---- font collections and files ---- */

static FontCollection *collection_new(void)
{
    return (FontCollection *)com_new(sizeof(FontCollection), collection_vt, collection_iids, NULL);
}

static uint32_t collection_GetFontFamilyCount(void *self) { return 0; }

static HRESULT collection_GetFontFamily(void *self, uint32_t index, void **family)
{
    if (family) *family = NULL;
    return E_INVALIDARG;
}

static HRESULT collection_FindFamilyName(void *self, const WCHAR *name, uint32_t *index, BOOL *exists)
{
    if (index) *index = UINT32_MAX;
    if (exists) *exists = 0;
    return S_OK;
}

static void file_destroy(Com *c)
{
    FontFile *f = (FontFile *)c;
    unk_release(f->loader);
    free(f->key);
}

static HRESULT file_GetReferenceKey(void *self, const void **key, uint32_t *size)
{
    FontFile *f = (FontFile *)com_owner(self);
    if (key) *key = f->key;
    if (size) *size = f->key_size;
    return S_OK;
}

static HRESULT file_GetLoader(void *self, void **loader)
{
    FontFile *f = (FontFile *)com_owner(self);
    if (!loader) return E_POINTER;
    unk_add(f->loader);
    *loader = f->loader;
    return S_OK;
}

/* ---- text formats ---- */

static void format_fill(TextFormat *t, const WCHAR *family, uint32_t family_len, void *fonts, int32_t weight,
                        int32_t style, int32_t stretch, float size, const WCHAR *locale, uint32_t locale_len)
{
    t->family = wdup(family, family_len);
    t->family_len = family_len;
    t->locale = wdup(locale, locale_len);
    t->locale_len = locale_len;
    t->fonts = fonts;
    unk_add(fonts);
    t->weight = weight;
    t->style = style;
    t->stretch = stretch;
    t->size = size;
}

static void format_destroy(Com *c)
{
    TextFormat *t = (TextFormat *)c;
    free(t->family);
    free(t->locale);
    unk_release(t->fonts);
}

static HRESULT format_SetTextAlignment(void *self, int32_t v) { ((TextFormat *)com_owner(self))->text_alignment = v; return S_OK; }
static HRESULT format_SetParagraphAlignment(void *self, int32_t v) { ((TextFormat *)com_owner(self))->paragraph_alignment = v; return S_OK; }
static HRESULT format_SetWordWrapping(void *self, int32_t v) { ((TextFormat *)com_owner(self))->word_wrapping = v; return S_OK; }
static int32_t format_GetTextAlignment(void *self) { return ((TextFormat *)com_owner(self))->text_alignment; }
static int32_t format_GetParagraphAlignment(void *self) { return ((TextFormat *)com_owner(self))->paragraph_alignment; }
static int32_t format_GetWordWrapping(void *self) { return ((TextFormat *)com_owner(self))->word_wrapping; }
static int32_t format_GetFontWeight(void *self) { return ((TextFormat *)com_owner(self))->weight; }
static int32_t format_GetFontStyle(void *self) { return ((TextFormat *)com_owner(self))->style; }
static int32_t format_GetFontStretch(void *self) { return ((TextFormat *)com_owner(self))->stretch; }
static float format_GetFontSize(void *self) { return ((TextFormat *)com_owner(self))->size; }
static uint32_t format_GetFontFamilyNameLength(void *self) { return ((TextFormat *)com_owner(self))->family_len; }
static uint32_t format_GetLocaleNameLength(void *self) { return ((TextFormat *)com_owner(self))->locale_len; }

static HRESULT format_GetFontCollection(void *self, void **fonts)
{
    TextFormat *t = (TextFormat *)com_owner(self);
    if (!fonts) return E_POINTER;
    unk_add(t->fonts);
    *fonts = t->fonts;
    return S_OK;
}

static HRESULT format_GetFontFamilyName(void *self, WCHAR *name, uint32_t size)
{
    TextFormat *t = (TextFormat *)com_owner(self);
    return wcopy_out(name, size, t->family, t->family_len);
}

static HRESULT format_GetLocaleName(void *self, WCHAR *name, uint32_t size)
{
    TextFormat *t = (TextFormat *)com_owner(self);
    return wcopy_out(name, size, t->locale, t->locale_len);
}

/* ---- text layouts ---- */

static void layout_destroy(Com *c)
{
    free(((TextLayout *)c)->text);
    format_destroy(c);
}

static HRESULT layout_SetMaxWidth(void *self, float v) { ((TextLayout *)com_owner(self))->max_width = v; return S_OK; }
static HRESULT layout_SetMaxHeight(void *self, float v) { ((TextLayout *)com_owner(self))->max_height = v; return S_OK; }
static float layout_GetMaxWidth(void *self) { return ((TextLayout *)com_owner(self))->max_width; }
static float layout_GetMaxHeight(void *self) { return ((TextLayout *)com_owner(self))->max_height; }

/* The end of the line that starts at `start`: after its line break, or the end of the text; *nl is the break's
 * length (0 for the last line). */
static uint32_t line_end(const TextLayout *l, uint32_t start, uint32_t *nl)
{
    for (uint32_t i = start; i < l->len; i++) {
        WCHAR c = l->text[i];
        if (c == '\r' && i + 1 < l->len && l->text[i + 1] == '\n') { *nl = 2; return i + 2; }
        if (c == '\r' || c == '\n' || c == 0x85 || c == 0x2028 || c == 0x2029) { *nl = 1; return i + 1; }
    }
    *nl = 0;
    return l->len;
}

/* The lines are those of the hard line breaks (no wrapping: the text has no width); a break always starts a line,
 * so there is at least one. Fills at most `max` metrics and returns the number of lines. */
static uint32_t layout_lines(const TextLayout *l, LineMetrics *m, uint32_t max)
{
    uint32_t n = 0, start = 0, end, nl;
    do {
        end = line_end(l, start, &nl);
        if (m && n < max) {
            uint32_t white = nl;
            while (start + white < end && (l->text[end - white - 1] == ' ' || l->text[end - white - 1] == '\t')) white++;
            memset(&m[n], 0, sizeof *m);
            m[n].length = end - start;
            m[n].trailingWhitespaceLength = white;
            m[n].newlineLength = nl;
        }
        n++;
        start = end;
    } while (nl);
    return n;
}

static HRESULT layout_GetLineMetrics(void *self, LineMetrics *metrics, uint32_t max, uint32_t *count)
{
    TextLayout *l = (TextLayout *)com_owner(self);
    uint32_t n = layout_lines(l, metrics, max);
    if (count) *count = n;
    return n > max ? E_NOT_SUFFICIENT_BUFFER : S_OK;
}

static HRESULT layout_GetMetrics(void *self, TextMetrics *m)
{
    TextLayout *l = (TextLayout *)com_owner(self);
    if (!m) return E_POINTER;
    memset(m, 0, sizeof *m);
    m->layoutWidth = l->max_width;
    m->layoutHeight = l->max_height;
    m->maxBidiReorderingDepth = 1;
    m->lineCount = layout_lines(l, NULL, 0);
    return S_OK;
}

/* Metrics of the character at `pos` (none past the end), at the origin and of no size. */
static void hit_metrics(const TextLayout *l, uint32_t pos, HitTestMetrics *m)
{
    memset(m, 0, sizeof *m);
    m->textPosition = pos < l->len ? pos : l->len;
    m->length = pos < l->len ? 1 : 0;
    m->isText = pos < l->len;
}

/* All the text sits at the origin with no size: a point right of or below it is after its last character. */
static HRESULT layout_HitTestPoint(void *self, float x, float y, BOOL *trailing, BOOL *inside, HitTestMetrics *m)
{
    TextLayout *l = (TextLayout *)com_owner(self);
    int after = l->len > 0 && (x > 0 || y > 0);
    if (trailing) *trailing = after;
    if (inside) *inside = 0;
    if (m) hit_metrics(l, after ? l->len - 1 : 0, m);
    return S_OK;
}

static HRESULT layout_HitTestTextPosition(void *self, uint32_t pos, BOOL trailing, float *x, float *y, HitTestMetrics *m)
{
    TextLayout *l = (TextLayout *)com_owner(self);
    if (x) *x = 0;
    if (y) *y = 0;
    if (m) hit_metrics(l, pos, m);
    return S_OK;
}

/* One metric for the whole range (clamped to the text), at the origin given and of no size. */
static HRESULT layout_HitTestTextRange(void *self, uint32_t pos, uint32_t length, float x, float y,
                                       HitTestMetrics *metrics, uint32_t max, uint32_t *count)
{
    TextLayout *l = (TextLayout *)com_owner(self);
    if (count) *count = 1;
    if (max < 1 || !metrics) return E_NOT_SUFFICIENT_BUFFER;
    if (pos > l->len) pos = l->len;
    if (length > l->len - pos) length = l->len - pos;
    memset(metrics, 0, sizeof *metrics);
    metrics->textPosition = pos;
    metrics->length = length;
    metrics->left = x;
    metrics->top = y;
    metrics->isText = length > 0;
    return S_OK;
}

/* ---- the factory ---- */

static void factory_destroy(Com *c)
{
    Factory *f = (Factory *)c;
    if (f->system_fonts) com_Release(f->system_fonts);
    loaders_clear(&f->collection_loaders);
    loaders_clear(&f->file_loaders);
}

static Com *system_fonts(Factory *f)
{
    if (!f->system_fonts) f->system_fonts = &collection_new()->com;
    return f->system_fonts;
}

static HRESULT factory_GetSystemFontCollection(void *self, void **fonts, BOOL check_for_updates)
{
    if (!fonts) return E_POINTER;
    com_out(fonts, system_fonts((Factory *)com_owner(self)));
    return S_OK;
}

static HRESULT factory_CreateCustomFontCollection(void *self, void *loader, const void *key, uint32_t key_size, void **fonts)
{
    Factory *f = (Factory *)com_owner(self);
    if (!fonts) return E_POINTER;
    *fonts = NULL;
    if (loaders_find(&f->collection_loaders, loader) < 0) return E_INVALIDARG;
    *fonts = collection_new();
    return S_OK;
}

static HRESULT factory_RegisterFontCollectionLoader(void *self, void *loader)
{
    return loaders_add(&((Factory *)com_owner(self))->collection_loaders, loader);
}

static HRESULT factory_UnregisterFontCollectionLoader(void *self, void *loader)
{
    return loaders_remove(&((Factory *)com_owner(self))->collection_loaders, loader);
}

static HRESULT factory_CreateCustomFontFileReference(void *self, const void *key, uint32_t key_size, void *loader, void **file)
{
    Factory *f = (Factory *)com_owner(self);
    if (!file) return E_POINTER;
    *file = NULL;
    if (loaders_find(&f->file_loaders, loader) < 0) return E_INVALIDARG;
    FontFile *ff = (FontFile *)com_new(sizeof(FontFile), file_vt, file_iids, file_destroy);
    ff->key = malloc(key_size ? key_size : 1);
    if (key_size) memcpy(ff->key, key, key_size);
    ff->key_size = key_size;
    ff->loader = loader;
    unk_add(loader);
    *file = ff;
    return S_OK;
}

static HRESULT factory_RegisterFontFileLoader(void *self, void *loader)
{
    return loaders_add(&((Factory *)com_owner(self))->file_loaders, loader);
}

static HRESULT factory_UnregisterFontFileLoader(void *self, void *loader)
{
    return loaders_remove(&((Factory *)com_owner(self))->file_loaders, loader);
}

static HRESULT factory_CreateTextFormat(void *self, const WCHAR *family, void *fonts, int32_t weight, int32_t style,
                                        int32_t stretch, float size, const WCHAR *locale, void **out)
{
    Factory *f = (Factory *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (!family || !locale || !(size > 0)) return E_INVALIDARG;
    TextFormat *t = (TextFormat *)com_new(sizeof(TextFormat), format_vt, format_iids, format_destroy);
    format_fill(t, family, wlen(family), fonts ? fonts : system_fonts(f), weight, style, stretch, size, locale, wlen(locale));
    *out = t;
    return S_OK;
}

/* A layout starts from its format's font, alignment and wrapping. */
static HRESULT factory_CreateTextLayout(void *self, const WCHAR *text, uint32_t len, void *format, float max_width,
                                        float max_height, void **out)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!format || (!text && len)) return E_INVALIDARG;
    TextFormat *src = (TextFormat *)com_owner(format);
    TextLayout *l = (TextLayout *)com_new(sizeof(TextLayout), layout_vt, layout_iids, layout_destroy);
    format_fill(&l->format, src->family, src->family_len, src->fonts, src->weight, src->style, src->stretch, src->size,
                src->locale, src->locale_len);
    l->format.text_alignment = src->text_alignment;
    l->format.paragraph_alignment = src->paragraph_alignment;
    l->format.word_wrapping = src->word_wrapping;
    l->text = wdup(text, len);
    l->len = len;
    l->max_width = max_width;
    l->max_height = max_height;
    *out = l;
    return S_OK;
}

__attribute__((constructor)) static void dwrite_init(void)
{
    factory_vt = com_vtable();
    factory_vt[3] = (void *)factory_GetSystemFontCollection;
    factory_vt[4] = (void *)factory_CreateCustomFontCollection;
    factory_vt[5] = (void *)factory_RegisterFontCollectionLoader;
    factory_vt[6] = (void *)factory_UnregisterFontCollectionLoader;
    factory_vt[8] = (void *)factory_CreateCustomFontFileReference;
    factory_vt[13] = (void *)factory_RegisterFontFileLoader;
    factory_vt[14] = (void *)factory_UnregisterFontFileLoader;
    factory_vt[15] = (void *)factory_CreateTextFormat;
    factory_vt[18] = (void *)factory_CreateTextLayout;

    collection_vt = com_vtable();
    collection_vt[3] = (void *)collection_GetFontFamilyCount;
    collection_vt[4] = (void *)collection_GetFontFamily;
    collection_vt[5] = (void *)collection_FindFamilyName;

    file_vt = com_vtable();
    file_vt[3] = (void *)file_GetReferenceKey;
    file_vt[4] = (void *)file_GetLoader;

    /* a layout is a format too: its table starts as the format's */
    for (int i = 0; i < 2; i++) {
        void **v = com_vtable();
        v[3] = (void *)format_SetTextAlignment;
        v[4] = (void *)format_SetParagraphAlignment;
        v[5] = (void *)format_SetWordWrapping;
        v[11] = (void *)format_GetTextAlignment;
        v[12] = (void *)format_GetParagraphAlignment;
        v[13] = (void *)format_GetWordWrapping;
        v[19] = (void *)format_GetFontCollection;
        v[20] = (void *)format_GetFontFamilyNameLength;
        v[21] = (void *)format_GetFontFamilyName;
        v[22] = (void *)format_GetFontWeight;
        v[23] = (void *)format_GetFontStyle;
        v[24] = (void *)format_GetFontStretch;
        v[25] = (void *)format_GetFontSize;
        v[26] = (void *)format_GetLocaleNameLength;
        v[27] = (void *)format_GetLocaleName;
        if (i == 0) format_vt = v; else layout_vt = v;
    }
    layout_vt[28] = (void *)layout_SetMaxWidth;
    layout_vt[29] = (void *)layout_SetMaxHeight;
    layout_vt[42] = (void *)layout_GetMaxWidth;
    layout_vt[43] = (void *)layout_GetMaxHeight;
    layout_vt[59] = (void *)layout_GetLineMetrics;
    layout_vt[60] = (void *)layout_GetMetrics;
    layout_vt[64] = (void *)layout_HitTestPoint;
    layout_vt[65] = (void *)layout_HitTestTextPosition;
    layout_vt[66] = (void *)layout_HitTestTextRange;
}

/* The factory answers IDWriteFactory and IDWriteFactory1; each call makes a new one, whatever the type. */
HRESULT DWriteCreateFactory(int32_t type, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!iid) return E_INVALIDARG;
    Factory *f = (Factory *)com_new(sizeof(Factory), factory_vt, factory_iids, factory_destroy);
    HRESULT hr = com_QueryInterface(f, iid, out);
    com_Release(f);
    return hr;
}
