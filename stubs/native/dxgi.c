/* Stand-in for Windows' DXGI (dxgi.dll): a factory with one adapter and swap chains whose back buffers are plain
 * Direct3D 11 textures made through the device given to the swap chain. It shows nothing: Present succeeds and
 * does nothing. A window's client size (for a swap chain of width or height 0) is read through Xlib when there is
 * one: Mono's window handles are X windows. */
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include "com.h"

COM_IID(IID_IDXGIObject, 0xaec22fb8, 0x76f3, 0x4639, 0x9b, 0xe0, 0x28, 0xeb, 0x43, 0xa6, 0x7a, 0x2e);
COM_IID(IID_IDXGIDeviceSubObject, 0x3d3e0379, 0xf9de, 0x4d58, 0xbb, 0x6c, 0x18, 0xd6, 0x29, 0x92, 0xf1, 0xa6);
COM_IID(IID_IDXGIFactory, 0x7b7166ec, 0x21c7, 0x44ae, 0xb2, 0x1a, 0xc9, 0xae, 0x32, 0x1a, 0xe3, 0x69);
COM_IID(IID_IDXGIFactory1, 0x770aae78, 0xf26f, 0x4dba, 0xa8, 0x29, 0x25, 0x3c, 0x83, 0xd1, 0xb3, 0x87);
COM_IID(IID_IDXGIFactory2, 0x50c83a1c, 0xe072, 0x4c48, 0x87, 0xb0, 0x36, 0x30, 0xfa, 0x36, 0xa6, 0xd0);
COM_IID(IID_IDXGIAdapter, 0x2411e7e1, 0x12ac, 0x4ccf, 0xbd, 0x14, 0x97, 0x98, 0xe8, 0x53, 0x4d, 0xc0);
COM_IID(IID_IDXGIAdapter1, 0x29038f61, 0x3839, 0x4626, 0x91, 0xfd, 0x08, 0x68, 0x79, 0x01, 0x1a, 0x05);
COM_IID(IID_IDXGISwapChain, 0x310d36a0, 0xd2e7, 0x4c0a, 0xaa, 0x04, 0x6a, 0x9d, 0x23, 0xb8, 0x88, 0x6a);
COM_IID(IID_IDXGISwapChain1, 0x790a45f7, 0x0d42, 0x4876, 0x98, 0x3a, 0x0a, 0x55, 0xcf, 0xe6, 0xf4, 0xaa);
COM_IID(IID_ID3D11Device, 0xdb6f6ddb, 0xac77, 0x4e88, 0x82, 0x53, 0x81, 0x9d, 0xf9, 0xbb, 0xf1, 0x40);

#define DXGI_ERROR_INVALID_CALL ((HRESULT)0x887A0001)
#define DXGI_ERROR_NOT_FOUND ((HRESULT)0x887A0002)

typedef struct { uint32_t Count, Quality; } SampleDesc;
typedef struct {
    uint32_t Width, Height, RefreshNum, RefreshDen, Format, ScanlineOrdering, Scaling;
} ModeDesc;
typedef struct {
    ModeDesc BufferDesc;
    SampleDesc Sample;
    uint32_t BufferUsage, BufferCount;
    void *OutputWindow;
    int32_t Windowed;
    uint32_t SwapEffect, Flags;
} SwapChainDesc;
typedef struct {
    uint32_t Width, Height, Format;
    int32_t Stereo;
    SampleDesc Sample;
    uint32_t BufferUsage, BufferCount, Scaling, SwapEffect, AlphaMode, Flags;
} SwapChainDesc1;
typedef struct {
    uint16_t Description[128];
    uint32_t VendorId, DeviceId, SubSysId, Revision;
    size_t DedicatedVideoMemory, DedicatedSystemMemory, SharedSystemMemory;
    uint32_t LuidLow;
    int32_t LuidHigh;
    uint32_t Flags;
} AdapterDesc1;
/* D3D11_TEXTURE2D_DESC, for the back buffers */
typedef struct {
    uint32_t Width, Height, MipLevels, ArraySize, Format;
    SampleDesc Sample;
    uint32_t Usage, BindFlags, CPUAccessFlags, MiscFlags;
} Texture2DDesc;

#define BIND_SHADER_RESOURCE 0x8
#define BIND_RENDER_TARGET 0x20
#define MAX_BUFFERS 16

typedef HRESULT (*QueryFn)(void *, const GUID *, void **);
typedef long (*RefFn)(void *);
typedef HRESULT (*CreateTexture2DFn)(void *, const Texture2DDesc *, const void *, void **);

/* Calls through another object's vtable (the device, a back buffer) */
#define VT(obj, slot) ((*(void ***)(obj))[slot])
static HRESULT query(void *obj, const GUID *iid, void **out) { return ((QueryFn)VT(obj, 0))(obj, iid, out); }
static long add_ref(void *obj) { return ((RefFn)VT(obj, 1))(obj); }
static long release(void *obj) { return ((RefFn)VT(obj, 2))(obj); }

typedef struct { Com com; } Factory;
typedef struct { Com com; Factory *factory; } Adapter;
typedef struct {
    Com com;
    Factory *factory;
    void *device;                   /* what was passed to CreateSwapChain */
    SwapChainDesc desc;
    SwapChainDesc1 desc1;
    uint32_t nbuffers;
    void *buffers[MAX_BUFFERS];     /* ID3D11Texture2D */
} SwapChain;

static const GUID *const factory_iids[] = { &IID_IDXGIObject, &IID_IDXGIFactory, &IID_IDXGIFactory1,
                                            &IID_IDXGIFactory2, NULL };
static const GUID *const adapter_iids[] = { &IID_IDXGIObject, &IID_IDXGIAdapter, &IID_IDXGIAdapter1, NULL };
static const GUID *const swapchain_iids[] = { &IID_IDXGIObject, &IID_IDXGIDeviceSubObject, &IID_IDXGISwapChain,
                                              &IID_IDXGISwapChain1, NULL };

static void **factory_vtbl, **adapter_vtbl, **swapchain_vtbl;

/* ---- the window's client size ---- */

typedef void *(*XOpenDisplayFn)(const char *);
typedef int (*XErrorHandler)(void *, void *);
typedef XErrorHandler (*XSetErrorHandlerFn)(XErrorHandler);
typedef int (*XGetGeometryFn)(void *, unsigned long, unsigned long *, int *, int *, unsigned *, unsigned *, unsigned *,
                              unsigned *);

static int ignore_x_error(void *display, void *event) { return 0; }

/* The size of the window's client area, or 0 x 0 when it can't be read */
static void client_size(void *window, uint32_t *width, uint32_t *height)
{
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    static void *x11, *display;
    static XSetErrorHandlerFn set_handler;
    static XGetGeometryFn get_geometry;
    unsigned long root;
    int x, y;
    unsigned w = 0, h = 0, border, depth;
    pthread_mutex_lock(&lock);
    if (!x11 && (x11 = dlopen("libX11.so.6", RTLD_NOW))) {
        XOpenDisplayFn open_display = (XOpenDisplayFn)dlsym(x11, "XOpenDisplay");
        set_handler = (XSetErrorHandlerFn)dlsym(x11, "XSetErrorHandler");
        get_geometry = (XGetGeometryFn)dlsym(x11, "XGetGeometry");
        display = open_display && set_handler && get_geometry ? open_display(NULL) : NULL;
    }
    if (display && window) {
        XErrorHandler old = set_handler(ignore_x_error); /* a handle that is no window gives an error, not an exit */
        if (!get_geometry(display, (unsigned long)window, &root, &x, &y, &w, &h, &border, &depth)) w = h = 0;
        set_handler(old);
    }
    pthread_mutex_unlock(&lock);
    *width = w;
    *height = h;
}

/* A width or height of 0 takes the window's client size; DXGI makes 8 where there is no client area */
static void fill_size(SwapChain *s, void *window, uint32_t width, uint32_t height)
{
    uint32_t w = 0, h = 0;
    if (!width || !height) client_size(window, &w, &h);
    s->desc.BufferDesc.Width = s->desc1.Width = width ? width : w ? w : 8;
    s->desc.BufferDesc.Height = s->desc1.Height = height ? height : h ? h : 8;
}

/* ---- swap chain ---- */

static void release_buffers(SwapChain *s)
{
    for (uint32_t i = 0; i < s->nbuffers; i++) release(s->buffers[i]);
    s->nbuffers = 0;
}

/* One texture per buffer, made by the swap chain's device, of the size and format of the description */
static HRESULT make_buffers(SwapChain *s)
{
    void *device;
    HRESULT hr = query(s->device, &IID_ID3D11Device, &device);
    if (hr < 0) return hr;
    Texture2DDesc t = { s->desc1.Width, s->desc1.Height, 1, 1, s->desc1.Format, s->desc1.Sample,
                        0, BIND_RENDER_TARGET | BIND_SHADER_RESOURCE, 0, 0 };
    uint32_t n = s->desc1.BufferCount ? s->desc1.BufferCount : 1;
    if (n > MAX_BUFFERS) n = MAX_BUFFERS;
    for (s->nbuffers = 0; s->nbuffers < n; s->nbuffers++) {
        hr = ((CreateTexture2DFn)VT(device, 5))(device, &t, NULL, &s->buffers[s->nbuffers]);
        if (hr < 0) break;
    }
    release(device);
    if (hr < 0) release_buffers(s);
    return hr;
}

static void swapchain_destroy(Com *c)
{
    SwapChain *s = (SwapChain *)c;
    release_buffers(s);
    release(s->device);
    com_Release(s->factory);
}

static HRESULT swapchain_GetParent(void *self, const GUID *iid, void **out)
{
    return com_QueryInterface(((SwapChain *)com_owner(self))->factory, iid, out);
}

static HRESULT swapchain_GetDevice(void *self, const GUID *iid, void **out)
{
    return query(((SwapChain *)com_owner(self))->device, iid, out);
}

static HRESULT swapchain_GetBuffer(void *self, uint32_t index, const GUID *iid, void **out)
{
    SwapChain *s = (SwapChain *)com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (index >= s->nbuffers) return DXGI_ERROR_INVALID_CALL;
    return query(s->buffers[index], iid, out);
}

static HRESULT swapchain_GetDesc(void *self, SwapChainDesc *desc)
{
    if (!desc) return E_INVALIDARG;
    *desc = ((SwapChain *)com_owner(self))->desc;
    return S_OK;
}

static HRESULT swapchain_GetDesc1(void *self, SwapChainDesc1 *desc)
{
    if (!desc) return E_INVALIDARG;
    *desc = ((SwapChain *)com_owner(self))->desc1;
    return S_OK;
}

/* As in DXGI, the buffers may not be held elsewhere while they are replaced */
static HRESULT swapchain_ResizeBuffers(void *self, uint32_t count, uint32_t width, uint32_t height, uint32_t format,
                                       uint32_t flags)
{
    SwapChain *s = (SwapChain *)com_owner(self);
    for (uint32_t i = 0; i < s->nbuffers; i++) {
        add_ref(s->buffers[i]);
        if (release(s->buffers[i]) > 1) return DXGI_ERROR_INVALID_CALL;
    }
    if (count) s->desc.BufferCount = s->desc1.BufferCount = count;
    fill_size(s, s->desc.OutputWindow, width, height);
    if (format) s->desc.BufferDesc.Format = s->desc1.Format = format;
    s->desc.Flags = s->desc1.Flags = flags;
    release_buffers(s);
    return make_buffers(s);
}

static HRESULT new_swapchain(Factory *f, void *device, const SwapChainDesc *desc, const SwapChainDesc1 *desc1,
                             void **out)
{
    if (!out) return E_INVALIDARG;
    *out = NULL;
    if (!device || !desc || !desc1) return E_INVALIDARG;
    SwapChain *s = com_new(sizeof(SwapChain), swapchain_vtbl, swapchain_iids, swapchain_destroy);
    s->factory = f;
    com_AddRef(f);
    s->device = device;
    add_ref(device);
    s->desc = *desc;
    s->desc1 = *desc1;
    fill_size(s, desc->OutputWindow, desc1->Width, desc1->Height);
    HRESULT hr = make_buffers(s);
    if (hr < 0) {
        com_Release(s);
        return hr;
    }
    *out = s;
    return S_OK;
}

/* ---- factory ---- */

static void adapter_destroy(Com *c) { com_Release(((Adapter *)c)->factory); }

static HRESULT factory_EnumAdapters(void *self, uint32_t index, void **out)
{
    if (!out) return E_INVALIDARG;
    *out = NULL;
    if (index > 0) return DXGI_ERROR_NOT_FOUND;
    Adapter *a = com_new(sizeof(Adapter), adapter_vtbl, adapter_iids, adapter_destroy);
    a->factory = (Factory *)com_owner(self);
    com_AddRef(a->factory);
    *out = a;
    return S_OK;
}

static HRESULT factory_CreateSwapChain(void *self, void *device, const SwapChainDesc *desc, void **out)
{
    if (!desc) return E_INVALIDARG;
    SwapChainDesc1 d1 = { desc->BufferDesc.Width, desc->BufferDesc.Height, desc->BufferDesc.Format, 0,
                          desc->Sample, desc->BufferUsage, desc->BufferCount, desc->BufferDesc.Scaling,
                          desc->SwapEffect, 0, desc->Flags };
    return new_swapchain((Factory *)com_owner(self), device, desc, &d1, out);
}

static void desc_from_desc1(SwapChainDesc *d, const SwapChainDesc1 *d1, void *window)
{
    memset(d, 0, sizeof(*d));
    d->BufferDesc.Width = d1->Width;
    d->BufferDesc.Height = d1->Height;
    d->BufferDesc.Format = d1->Format;
    d->BufferDesc.Scaling = d1->Scaling;
    d->Sample = d1->Sample;
    d->BufferUsage = d1->BufferUsage;
    d->BufferCount = d1->BufferCount;
    d->OutputWindow = window;
    d->Windowed = 1;
    d->SwapEffect = d1->SwapEffect;
    d->Flags = d1->Flags;
}

static HRESULT factory_CreateSwapChainForHwnd(void *self, void *device, void *window, const SwapChainDesc1 *desc1,
                                              const void *fullscreen, void *output, void **out)
{
    SwapChainDesc d;
    if (!desc1) return E_INVALIDARG;
    desc_from_desc1(&d, desc1, window);
    return new_swapchain((Factory *)com_owner(self), device, &d, desc1, out);
}

static HRESULT factory_CreateSwapChainForComposition(void *self, void *device, const SwapChainDesc1 *desc1,
                                                     void *output, void **out)
{
    SwapChainDesc d;
    if (!desc1) return E_INVALIDARG;
    desc_from_desc1(&d, desc1, NULL);
    return new_swapchain((Factory *)com_owner(self), device, &d, desc1, out);
}

static int32_t factory_IsCurrent(void *self) { return 1; }

/* ---- adapter ---- */

static HRESULT adapter_GetParent(void *self, const GUID *iid, void **out)
{
    return com_QueryInterface(((Adapter *)com_owner(self))->factory, iid, out);
}

static HRESULT adapter_EnumOutputs(void *self, uint32_t index, void **out)
{
    if (out) *out = NULL;
    return DXGI_ERROR_NOT_FOUND;
}

/* GetDesc and GetDesc1: DXGI_ADAPTER_DESC is DXGI_ADAPTER_DESC1 without its last field (Flags) */
static void adapter_desc(AdapterDesc1 *d, size_t size)
{
    static const char name[] = "Stand-in adapter (draws nothing)";
    AdapterDesc1 a;
    memset(&a, 0, sizeof(a));
    for (size_t i = 0; name[i]; i++) a.Description[i] = (uint16_t)name[i];
    memcpy(d, &a, size);
}

static HRESULT adapter_GetDesc(void *self, AdapterDesc1 *desc)
{
    if (!desc) return E_INVALIDARG;
    adapter_desc(desc, offsetof(AdapterDesc1, Flags));
    return S_OK;
}

static HRESULT adapter_GetDesc1(void *self, AdapterDesc1 *desc)
{
    if (!desc) return E_INVALIDARG;
    adapter_desc(desc, sizeof(AdapterDesc1));
    return S_OK;
}

/* ---- entry points ---- */

__attribute__((constructor)) static void dxgi_init(void)
{
    factory_vtbl = com_vtable();
    factory_vtbl[7] = (void *)factory_EnumAdapters;
    factory_vtbl[10] = (void *)factory_CreateSwapChain;
    factory_vtbl[12] = (void *)factory_EnumAdapters;
    factory_vtbl[13] = (void *)factory_IsCurrent;
    factory_vtbl[15] = (void *)factory_CreateSwapChainForHwnd;
    factory_vtbl[24] = (void *)factory_CreateSwapChainForComposition;

    adapter_vtbl = com_vtable();
    adapter_vtbl[6] = (void *)adapter_GetParent;
    adapter_vtbl[7] = (void *)adapter_EnumOutputs;
    adapter_vtbl[8] = (void *)adapter_GetDesc;
    adapter_vtbl[10] = (void *)adapter_GetDesc1;

    swapchain_vtbl = com_vtable();
    swapchain_vtbl[6] = (void *)swapchain_GetParent;
    swapchain_vtbl[7] = (void *)swapchain_GetDevice;
    swapchain_vtbl[9] = (void *)swapchain_GetBuffer;
    swapchain_vtbl[12] = (void *)swapchain_GetDesc;
    swapchain_vtbl[13] = (void *)swapchain_ResizeBuffers;
    swapchain_vtbl[18] = (void *)swapchain_GetDesc1;
}

HRESULT CreateDXGIFactory2(uint32_t flags, const GUID *iid, void **out)
{
    if (!out) return E_INVALIDARG;
    Factory *f = com_new(sizeof(Factory), factory_vtbl, factory_iids, NULL);
    HRESULT hr = com_QueryInterface(f, iid, out);
    com_Release(f);
    return hr;
}

HRESULT CreateDXGIFactory1(const GUID *iid, void **out) { return CreateDXGIFactory2(0, iid, out); }

HRESULT CreateDXGIFactory(const GUID *iid, void **out) { return CreateDXGIFactory2(0, iid, out); }
