/* Stand-in for Windows' Direct2D (d2d1.dll): a factory that makes devices over a DXGI device, device contexts,
 * bitmaps (also over a DXGI surface, of its size), brushes, gradient stop collections and geometries that keep
 * what they are given. It draws nothing: the Draw and Fill calls, clips and BeginDraw/EndDraw succeed and do
 * nothing, a geometry sink takes its figures and drops them, and Simplify, Tessellate, Combine, Outline and Widen
 * write nothing to the caller's sink. */
#include "com.h"

COM_IID(IID_ID2D1Factory, 0x06152247, 0x6f50, 0x465a, 0x92, 0x45, 0x11, 0x8b, 0xfd, 0x3b, 0x60, 0x07);
COM_IID(IID_ID2D1Factory1, 0xbb12d362, 0xdaee, 0x4b9a, 0xaa, 0x1d, 0x14, 0xba, 0x40, 0x1c, 0xfa, 0x1f);
COM_IID(IID_ID2D1Resource, 0x2cd90691, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1Device, 0x47dd575d, 0xac05, 0x4cdd, 0x80, 0x49, 0x9b, 0x02, 0xcd, 0x16, 0xf4, 0x4c);
COM_IID(IID_ID2D1RenderTarget, 0x2cd90694, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1DeviceContext, 0xe8f7fe7a, 0x191c, 0x466d, 0xad, 0x95, 0x97, 0x56, 0x78, 0xbd, 0xa9, 0x98);
COM_IID(IID_ID2D1Image, 0x65019f75, 0x8da2, 0x497c, 0xb3, 0x2c, 0xdf, 0xa3, 0x4e, 0x48, 0xed, 0xe6);
COM_IID(IID_ID2D1Bitmap, 0xa2296057, 0xea42, 0x4099, 0x98, 0x3b, 0x53, 0x9f, 0xb6, 0x50, 0x54, 0x26);
COM_IID(IID_ID2D1Bitmap1, 0xa898a84c, 0x3873, 0x4588, 0xb0, 0x8b, 0xeb, 0xbf, 0x97, 0x8d, 0xf0, 0x41);
COM_IID(IID_ID2D1Brush, 0x2cd906a8, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1SolidColorBrush, 0x2cd906a9, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1BitmapBrush, 0x2cd906aa, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1LinearGradientBrush, 0x2cd906ab, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1GradientStopCollection, 0x2cd906a7, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1Geometry, 0x2cd906a1, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1PathGeometry, 0x2cd906a5, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1TransformedGeometry, 0x2cd906bb, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1SimplifiedGeometrySink, 0x2cd9069e, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);
COM_IID(IID_ID2D1GeometrySink, 0x2cd9069f, 0x12e2, 0x11dc, 0x9f, 0xed, 0x00, 0x11, 0x43, 0xa0, 0x55, 0xf9);

#define D2DERR_WRONG_STATE ((HRESULT)0x88990001)

typedef struct { float _11, _12, _21, _22, _31, _32; } Matrix;
typedef struct { float r, g, b, a; } Color;
typedef struct { float x, y; } Point;
typedef struct { float width, height; } SizeF;
typedef struct { uint32_t width, height; } SizeU;
typedef struct { uint32_t format, alpha_mode; } PixelFormat;
typedef struct { PixelFormat pixel_format; float dpi_x, dpi_y; } BitmapProperties;
typedef struct { PixelFormat pixel_format; float dpi_x, dpi_y; uint32_t options; void *color_context; } BitmapProperties1;
typedef struct { float opacity; Matrix transform; } BrushProperties;
typedef struct { Point start, end; } LinearGradientBrushProperties;
typedef struct { float position; Color color; } GradientStop;
typedef struct { uint32_t width, height, format, sample_count, sample_quality; } SurfaceDesc;  /* DXGI_SURFACE_DESC */

static const Matrix identity = { 1, 0, 0, 1, 0, 0 };

/* AddRef and Release of an interface that may not be ours (the DXGI device and surface, the target image). */
typedef long (*UnkFn)(void *);
static void unk_add(void *p) { if (p) ((UnkFn)(*(void ***)p)[1])(p); }
static void unk_release(void *p) { if (p) ((UnkFn)(*(void ***)p)[2])(p); }

/* Every resource knows the factory it came from and holds a reference to it. */
typedef struct { Com com; Com *factory; } Resource;

typedef struct { Resource res; void *dxgi_device; } Device;

typedef struct {
    Resource res;
    Com *device;
    void *target;
    Matrix transform;
} DeviceContext;

typedef struct {
    Resource res;
    SizeU pixel_size;
    PixelFormat pixel_format;
    float dpi_x, dpi_y;
    uint32_t options;
    void *surface;                   /* the DXGI surface under it, or NULL */
} Bitmap;

typedef struct { Resource res; float opacity; Matrix transform; } Brush;
typedef struct { Brush brush; Color color; } SolidColorBrush;
typedef struct { Brush brush; Point start, end; Com *stops; } LinearGradientBrush;
typedef struct { Brush brush; Com *bitmap; } BitmapBrush;

typedef struct {
    Resource res;
    GradientStop *stops;
    uint32_t count;
    int32_t gamma, extend_mode;
} GradientStopCollection;

typedef struct { Resource res; int opened; } PathGeometry;
typedef struct { Resource res; void *source; Matrix transform; } TransformedGeometry;
typedef struct { Com com; Com *path; } GeometrySink;

static void **factory_vt, **device_vt, **context_vt, **bitmap_vt, **solid_vt, **linear_vt, **bitmap_brush_vt,
    **stops_vt, **path_vt, **transformed_vt, **sink_vt;

static const GUID *const factory_iids[] = { &IID_ID2D1Factory, &IID_ID2D1Factory1, NULL };
static const GUID *const device_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Device, NULL };
static const GUID *const context_iids[] = { &IID_ID2D1Resource, &IID_ID2D1RenderTarget, &IID_ID2D1DeviceContext, NULL };
static const GUID *const bitmap_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Image, &IID_ID2D1Bitmap, &IID_ID2D1Bitmap1, NULL };
static const GUID *const solid_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Brush, &IID_ID2D1SolidColorBrush, NULL };
static const GUID *const linear_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Brush, &IID_ID2D1LinearGradientBrush, NULL };
static const GUID *const bitmap_brush_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Brush, &IID_ID2D1BitmapBrush, NULL };
static const GUID *const stops_iids[] = { &IID_ID2D1Resource, &IID_ID2D1GradientStopCollection, NULL };
static const GUID *const path_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Geometry, &IID_ID2D1PathGeometry, NULL };
static const GUID *const transformed_iids[] = { &IID_ID2D1Resource, &IID_ID2D1Geometry, &IID_ID2D1TransformedGeometry, NULL };
static const GUID *const sink_iids[] = { &IID_ID2D1SimplifiedGeometrySink, &IID_ID2D1GeometrySink, NULL };

/* ---- resources ---- */

static void resource_destroy(Com *c) { com_Release(((Resource *)c)->factory); }

/* A new resource of `factory`; destroy, if given, frees what the type holds (the factory is released after it). */
static void *resource_new(size_t size, void **vtbl, const GUID *const *iids, void (*destroy)(Com *), void *factory)
{
    Resource *r = (Resource *)com_new(size, vtbl, iids, destroy ? destroy : resource_destroy);
    r->factory = com_owner(factory);
    com_AddRef(r->factory);
    return r;
}

static HRESULT resource_GetFactory(void *self, void **factory)
{
    com_out(factory, ((Resource *)com_owner(self))->factory);
    return S_OK;
}

/* ---- bitmaps ---- */

static void bitmap_destroy(Com *c)
{
    unk_release(((Bitmap *)c)->surface);
    resource_destroy(c);
}

static Bitmap *bitmap_new(void *factory, SizeU size, PixelFormat format, float dpi_x, float dpi_y, uint32_t options)
{
    Bitmap *b = (Bitmap *)resource_new(sizeof(Bitmap), bitmap_vt, bitmap_iids, bitmap_destroy, factory);
    b->pixel_size = size;
    b->pixel_format = format;
    b->dpi_x = dpi_x > 0 ? dpi_x : 96;
    b->dpi_y = dpi_y > 0 ? dpi_y : 96;
    b->options = options;
    return b;
}

/* Struct results come back through a pointer passed after `self`, as in the Windows ABI of C++ methods. */
static SizeF *bitmap_GetSize(void *self, SizeF *size)
{
    Bitmap *b = (Bitmap *)com_owner(self);
    size->width = b->pixel_size.width * 96.0f / b->dpi_x;
    size->height = b->pixel_size.height * 96.0f / b->dpi_y;
    return size;
}

static SizeU *bitmap_GetPixelSize(void *self, SizeU *size)
{
    *size = ((Bitmap *)com_owner(self))->pixel_size;
    return size;
}

static PixelFormat *bitmap_GetPixelFormat(void *self, PixelFormat *format)
{
    *format = ((Bitmap *)com_owner(self))->pixel_format;
    return format;
}

static void bitmap_GetDpi(void *self, float *dpi_x, float *dpi_y)
{
    Bitmap *b = (Bitmap *)com_owner(self);
    if (dpi_x) *dpi_x = b->dpi_x;
    if (dpi_y) *dpi_y = b->dpi_y;
}

/* ---- brushes and gradient stops ---- */

static void brush_init(Brush *b, const BrushProperties *props)
{
    b->opacity = props ? props->opacity : 1;
    b->transform = props ? props->transform : identity;
}

static void brush_SetTransform(void *self, const Matrix *m) { if (m) ((Brush *)com_owner(self))->transform = *m; }
static void brush_GetTransform(void *self, Matrix *m) { if (m) *m = ((Brush *)com_owner(self))->transform; }

static void solid_SetColor(void *self, const Color *color) { if (color) ((SolidColorBrush *)com_owner(self))->color = *color; }

static Color *solid_GetColor(void *self, Color *color)
{
    *color = ((SolidColorBrush *)com_owner(self))->color;
    return color;
}

static void linear_destroy(Com *c)
{
    com_Release(((LinearGradientBrush *)c)->stops);
    resource_destroy(c);
}

static void linear_GetGradientStopCollection(void *self, void **stops)
{
    com_out(stops, ((LinearGradientBrush *)com_owner(self))->stops);
}

static void bitmap_brush_destroy(Com *c)
{
    Com *bitmap = ((BitmapBrush *)c)->bitmap;
    if (bitmap) com_Release(bitmap);
    resource_destroy(c);
}

static void stops_destroy(Com *c)
{
    free(((GradientStopCollection *)c)->stops);
    resource_destroy(c);
}

static uint32_t stops_GetGradientStopCount(void *self) { return ((GradientStopCollection *)com_owner(self))->count; }

static void stops_GetGradientStops(void *self, GradientStop *stops, uint32_t count)
{
    GradientStopCollection *g = (GradientStopCollection *)com_owner(self);
    if (stops) memcpy(stops, g->stops, (count < g->count ? count : g->count) * sizeof(GradientStop));
}

/* ---- geometries and their sink ---- */

static void sink_destroy(Com *c) { com_Release(((GeometrySink *)c)->path); }

/* A path is opened once; its sink takes the figures (every sink slot succeeds and does nothing). */
static HRESULT path_Open(void *self, void **out)
{
    PathGeometry *p = (PathGeometry *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (p->opened) return D2DERR_WRONG_STATE;
    p->opened = 1;
    GeometrySink *s = (GeometrySink *)com_new(sizeof(GeometrySink), sink_vt, sink_iids, sink_destroy);
    s->path = &p->res.com;
    com_AddRef(s->path);
    *out = s;
    return S_OK;
}

static void transformed_destroy(Com *c)
{
    unk_release(((TransformedGeometry *)c)->source);
    resource_destroy(c);
}

static void transformed_GetSourceGeometry(void *self, void **source)
{
    TransformedGeometry *t = (TransformedGeometry *)com_owner(self);
    unk_add(t->source);
    if (source) *source = t->source;
}

static void transformed_GetTransform(void *self, Matrix *m) { if (m) *m = ((TransformedGeometry *)com_owner(self))->transform; }

/* ---- the device context ---- */

static void context_destroy(Com *c)
{
    DeviceContext *dc = (DeviceContext *)c;
    unk_release(dc->target);
    com_Release(dc->device);
    resource_destroy(c);
}

static HRESULT context_CreateBitmap(void *self, SizeU size, const void *data, uint32_t pitch,
                                    const BitmapProperties *props, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    PixelFormat format = { 0, 0 };
    *out = bitmap_new(dc->res.factory, size, props ? props->pixel_format : format, props ? props->dpi_x : 0,
                      props ? props->dpi_y : 0, 0);
    return S_OK;
}

/* The bitmap has the surface's size and, unless the properties name one, its format; it holds the surface. */
static HRESULT context_CreateBitmapFromDxgiSurface(void *self, void *surface, const BitmapProperties1 *props, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    SurfaceDesc desc;
    if (!out) return E_POINTER;
    *out = NULL;
    if (!surface) return E_INVALIDARG;
    memset(&desc, 0, sizeof desc);
    HRESULT hr = ((HRESULT (*)(void *, SurfaceDesc *))(*(void ***)surface)[8])(surface, &desc);
    if (hr < 0) return hr;
    PixelFormat format = { desc.format, 0 };
    if (props && props->pixel_format.format) format.format = props->pixel_format.format;
    if (props) format.alpha_mode = props->pixel_format.alpha_mode;
    SizeU size = { desc.width, desc.height };
    Bitmap *b = bitmap_new(dc->res.factory, size, format, props ? props->dpi_x : 0, props ? props->dpi_y : 0,
                           props ? props->options : 0);
    b->surface = surface;
    unk_add(surface);
    *out = b;
    return S_OK;
}

static HRESULT context_CreateBitmapBrush(void *self, void *bitmap, const void *bitmap_props,
                                         const BrushProperties *props, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    if (!out) return E_POINTER;
    BitmapBrush *b = (BitmapBrush *)resource_new(sizeof(BitmapBrush), bitmap_brush_vt, bitmap_brush_iids,
                                                 bitmap_brush_destroy, dc->res.factory);
    brush_init(&b->brush, props);
    if (bitmap) {
        b->bitmap = com_owner(bitmap);
        com_AddRef(b->bitmap);
    }
    *out = b;
    return S_OK;
}

static HRESULT context_CreateSolidColorBrush(void *self, const Color *color, const BrushProperties *props, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (!color) return E_INVALIDARG;
    SolidColorBrush *b = (SolidColorBrush *)resource_new(sizeof(SolidColorBrush), solid_vt, solid_iids, NULL,
                                                         dc->res.factory);
    brush_init(&b->brush, props);
    b->color = *color;
    *out = b;
    return S_OK;
}

static HRESULT context_CreateGradientStopCollection(void *self, const GradientStop *stops, uint32_t count,
                                                    int32_t gamma, int32_t extend_mode, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (!stops || !count) return E_INVALIDARG;
    GradientStopCollection *g = (GradientStopCollection *)resource_new(sizeof(GradientStopCollection), stops_vt,
                                                                       stops_iids, stops_destroy, dc->res.factory);
    g->stops = (GradientStop *)malloc(count * sizeof(GradientStop));
    memcpy(g->stops, stops, count * sizeof(GradientStop));
    g->count = count;
    g->gamma = gamma;
    g->extend_mode = extend_mode;
    *out = g;
    return S_OK;
}

static HRESULT context_CreateLinearGradientBrush(void *self, const LinearGradientBrushProperties *linear,
                                                 const BrushProperties *props, void *stops, void **out)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (!linear || !stops) return E_INVALIDARG;
    LinearGradientBrush *b = (LinearGradientBrush *)resource_new(sizeof(LinearGradientBrush), linear_vt, linear_iids,
                                                                 linear_destroy, dc->res.factory);
    brush_init(&b->brush, props);
    b->start = linear->start;
    b->end = linear->end;
    b->stops = com_owner(stops);
    com_AddRef(b->stops);
    *out = b;
    return S_OK;
}

static void context_SetTransform(void *self, const Matrix *m) { if (m) ((DeviceContext *)com_owner(self))->transform = *m; }
static void context_GetTransform(void *self, Matrix *m) { if (m) *m = ((DeviceContext *)com_owner(self))->transform; }

static HRESULT context_EndDraw(void *self, uint64_t *tag1, uint64_t *tag2)
{
    if (tag1) *tag1 = 0;
    if (tag2) *tag2 = 0;
    return S_OK;
}

static void context_SetTarget(void *self, void *image)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    unk_add(image);
    unk_release(dc->target);
    dc->target = image;
}

static void context_GetTarget(void *self, void **image)
{
    DeviceContext *dc = (DeviceContext *)com_owner(self);
    unk_add(dc->target);
    if (image) *image = dc->target;
}

/* ---- the device and the factory ---- */

static void device_destroy(Com *c)
{
    unk_release(((Device *)c)->dxgi_device);
    resource_destroy(c);
}

static HRESULT device_CreateDeviceContext(void *self, int32_t options, void **out)
{
    Device *d = (Device *)com_owner(self);
    if (!out) return E_POINTER;
    DeviceContext *dc = (DeviceContext *)resource_new(sizeof(DeviceContext), context_vt, context_iids, context_destroy,
                                                      d->res.factory);
    dc->device = &d->res.com;
    com_AddRef(dc->device);
    dc->transform = identity;
    *out = dc;
    return S_OK;
}

static HRESULT factory_CreateTransformedGeometry(void *self, void *source, const Matrix *m, void **out)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!source || !m) return E_INVALIDARG;
    TransformedGeometry *t = (TransformedGeometry *)resource_new(sizeof(TransformedGeometry), transformed_vt,
                                                                 transformed_iids, transformed_destroy, self);
    t->source = source;
    unk_add(source);
    t->transform = *m;
    *out = t;
    return S_OK;
}

static HRESULT factory_CreatePathGeometry(void *self, void **out)
{
    if (!out) return E_POINTER;
    *out = resource_new(sizeof(PathGeometry), path_vt, path_iids, NULL, self);
    return S_OK;
}

static HRESULT factory_CreateDevice(void *self, void *dxgi_device, void **out)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!dxgi_device) return E_INVALIDARG;
    Device *d = (Device *)resource_new(sizeof(Device), device_vt, device_iids, device_destroy, self);
    d->dxgi_device = dxgi_device;
    unk_add(dxgi_device);
    *out = d;
    return S_OK;
}

/* Every resource table answers GetFactory in slot 3. */
static void **resource_vtable(void)
{
    void **v = com_vtable();
    v[3] = (void *)resource_GetFactory;
    return v;
}

static void **brush_vtable(void)
{
    void **v = resource_vtable();
    v[5] = (void *)brush_SetTransform;
    v[7] = (void *)brush_GetTransform;
    return v;
}

__attribute__((constructor)) static void d2d1_init(void)
{
    factory_vt = com_vtable();
    factory_vt[9] = (void *)factory_CreateTransformedGeometry;
    factory_vt[10] = (void *)factory_CreatePathGeometry;
    factory_vt[17] = (void *)factory_CreateDevice;

    device_vt = resource_vtable();
    device_vt[4] = (void *)device_CreateDeviceContext;

    context_vt = resource_vtable();
    context_vt[4] = (void *)context_CreateBitmap;
    context_vt[7] = (void *)context_CreateBitmapBrush;
    context_vt[8] = (void *)context_CreateSolidColorBrush;
    context_vt[9] = (void *)context_CreateGradientStopCollection;
    context_vt[10] = (void *)context_CreateLinearGradientBrush;
    context_vt[30] = (void *)context_SetTransform;
    context_vt[31] = (void *)context_GetTransform;
    context_vt[49] = (void *)context_EndDraw;
    context_vt[62] = (void *)context_CreateBitmapFromDxgiSurface;
    context_vt[74] = (void *)context_SetTarget;
    context_vt[75] = (void *)context_GetTarget;

    bitmap_vt = resource_vtable();
    bitmap_vt[4] = (void *)bitmap_GetSize;
    bitmap_vt[5] = (void *)bitmap_GetPixelSize;
    bitmap_vt[6] = (void *)bitmap_GetPixelFormat;
    bitmap_vt[7] = (void *)bitmap_GetDpi;

    solid_vt = brush_vtable();
    solid_vt[8] = (void *)solid_SetColor;
    solid_vt[9] = (void *)solid_GetColor;

    linear_vt = brush_vtable();
    linear_vt[12] = (void *)linear_GetGradientStopCollection;

    bitmap_brush_vt = brush_vtable();

    stops_vt = resource_vtable();
    stops_vt[4] = (void *)stops_GetGradientStopCount;
    stops_vt[5] = (void *)stops_GetGradientStops;

    path_vt = resource_vtable();
    path_vt[17] = (void *)path_Open;

    transformed_vt = resource_vtable();
    transformed_vt[17] = (void *)transformed_GetSourceGeometry;
    transformed_vt[18] = (void *)transformed_GetTransform;

    sink_vt = com_vtable();
}

/* The factory answers ID2D1Factory and ID2D1Factory1, whatever the threading type and options. */
HRESULT D2D1CreateFactory(int32_t type, const GUID *riid, const void *options, void **out)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!riid) return E_INVALIDARG;
    Com *f = (Com *)com_new(sizeof(Com), factory_vt, factory_iids, NULL);
    HRESULT hr = com_QueryInterface(f, riid, out);
    com_Release(f);
    return hr;
}
