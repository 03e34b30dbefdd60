/* Stand-in for Windows' Direct3D 11 (d3d11.dll): D3D11CreateDevice hands out a device and its immediate context,
 * whose objects keep the descriptions they were made from. It draws nothing: Draw*, Dispatch*, Clear*, copies and
 * state setters succeed and do nothing; Map hands out memory kept per subresource; queries answer at once.
 * The device answers IDXGIDevice too, with DXGI's adapter 0 (from libdxgi), and textures answer IDXGISurface. */
#include "com.h"

COM_IID(IID_ID3D11Device, 0xdb6f6ddb, 0xac77, 0x4e88, 0x82, 0x53, 0x81, 0x9d, 0xf9, 0xbb, 0xf1, 0x40);
COM_IID(IID_ID3D11Device1, 0xa04bfb29, 0x08ef, 0x43d6, 0xa4, 0x9c, 0xa9, 0xbd, 0xbd, 0xcb, 0xe6, 0x86);
COM_IID(IID_ID3D11DeviceChild, 0x1841e5c8, 0x16b0, 0x489b, 0xbc, 0xc8, 0x44, 0xcf, 0xb0, 0xd5, 0xde, 0xae);
COM_IID(IID_ID3D11DeviceContext, 0xc0bfa96c, 0xe089, 0x44fb, 0x8e, 0xaf, 0x26, 0xf8, 0x79, 0x61, 0x90, 0xda);
COM_IID(IID_ID3D11DeviceContext1, 0xbb2c6faa, 0xb5fb, 0x4082, 0x8e, 0x6b, 0x38, 0x8b, 0x8c, 0xfa, 0x90, 0xe1);
COM_IID(IID_ID3D11Resource, 0xdc8e63f3, 0xd12b, 0x4952, 0xb4, 0x7b, 0x5e, 0x45, 0x02, 0x6a, 0x86, 0x2d);
COM_IID(IID_ID3D11Buffer, 0x48570b85, 0xd1ee, 0x4fcd, 0xa2, 0x50, 0xeb, 0x35, 0x07, 0x22, 0xb0, 0x37);
COM_IID(IID_ID3D11Texture1D, 0xf8fb5c27, 0xc6b3, 0x4f75, 0xa4, 0xc8, 0x43, 0x9a, 0xf2, 0xef, 0x56, 0x4c);
COM_IID(IID_ID3D11Texture2D, 0x6f15aaf2, 0xd208, 0x4e89, 0x9a, 0xb4, 0x48, 0x95, 0x35, 0xd3, 0x4f, 0x9c);
COM_IID(IID_ID3D11Texture3D, 0x037e866e, 0xf56d, 0x4357, 0xa8, 0xaf, 0x9d, 0xab, 0xbe, 0x6e, 0x25, 0x0e);
COM_IID(IID_ID3D11View, 0x839d1216, 0xbb2e, 0x412b, 0xb7, 0xf4, 0xa9, 0xdb, 0xeb, 0xe0, 0x8e, 0xd1);
COM_IID(IID_ID3D11ShaderResourceView, 0xb0e06fe0, 0x8192, 0x4e1a, 0xb1, 0xca, 0x36, 0xd7, 0x41, 0x47, 0x10, 0xb2);
COM_IID(IID_ID3D11RenderTargetView, 0xdfdba067, 0x0b8d, 0x4865, 0x87, 0x5b, 0xd7, 0xb4, 0x51, 0x6c, 0xc1, 0x64);
COM_IID(IID_ID3D11UnorderedAccessView, 0x28acf509, 0x7f5c, 0x48f6, 0x86, 0x11, 0xf3, 0x16, 0x01, 0x0a, 0x63, 0x80);
COM_IID(IID_ID3D11DepthStencilView, 0x9fdac92a, 0x1876, 0x48c3, 0xaf, 0xad, 0x25, 0xb9, 0x4f, 0x84, 0xa9, 0xb6);
COM_IID(IID_ID3D11InputLayout, 0xe4819ddc, 0x4cf0, 0x4025, 0xbd, 0x26, 0x5d, 0xe8, 0x2a, 0x3e, 0x07, 0xb7);
COM_IID(IID_ID3D11VertexShader, 0x3b301d64, 0xd678, 0x4289, 0x88, 0x97, 0x22, 0xf8, 0x92, 0x8b, 0x72, 0xf3);
COM_IID(IID_ID3D11GeometryShader, 0x38325b96, 0xeffb, 0x4022, 0xba, 0x02, 0x2e, 0x79, 0x5b, 0x70, 0x27, 0x5c);
COM_IID(IID_ID3D11PixelShader, 0xea82e40d, 0x51dc, 0x4f33, 0x93, 0xd4, 0xdb, 0x7c, 0x91, 0x25, 0xae, 0x8c);
COM_IID(IID_ID3D11HullShader, 0x8e5c6061, 0x628a, 0x4c8e, 0x82, 0x64, 0xbb, 0xe4, 0x5c, 0xb3, 0xd5, 0xdd);
COM_IID(IID_ID3D11DomainShader, 0xf582c508, 0x0f36, 0x490c, 0x99, 0x77, 0x31, 0xee, 0xce, 0x26, 0x8c, 0xfa);
COM_IID(IID_ID3D11ComputeShader, 0x4f5b196e, 0xc2bd, 0x495e, 0xbd, 0x01, 0x1f, 0xde, 0xd3, 0x8e, 0x49, 0x69);
COM_IID(IID_ID3D11ClassLinkage, 0xddf57cba, 0x9543, 0x46e4, 0xa1, 0x2b, 0xf2, 0x07, 0xa0, 0xfe, 0x7f, 0xed);
COM_IID(IID_ID3D11BlendState, 0x75b68faa, 0x347d, 0x4159, 0x8f, 0x45, 0xa0, 0x64, 0x0f, 0x01, 0xcd, 0x9a);
COM_IID(IID_ID3D11BlendState1, 0xcc86fabe, 0xda55, 0x401d, 0x85, 0xe7, 0xe3, 0xc9, 0xde, 0x28, 0x77, 0xe9);
COM_IID(IID_ID3D11DepthStencilState, 0x03823efb, 0x8d8f, 0x4e1c, 0x9a, 0xa2, 0xf6, 0x4b, 0xb2, 0xcb, 0xfd, 0xf1);
COM_IID(IID_ID3D11RasterizerState, 0x9bb4ab81, 0xab1a, 0x4d8f, 0xb5, 0x06, 0xfc, 0x04, 0x20, 0x0b, 0x6e, 0xe7);
COM_IID(IID_ID3D11RasterizerState1, 0x1217d7a6, 0x5039, 0x418c, 0xb0, 0x42, 0x9c, 0xbe, 0x25, 0x6a, 0xfd, 0x6e);
COM_IID(IID_ID3D11SamplerState, 0xda6fea51, 0x564c, 0x4487, 0x98, 0x10, 0xf0, 0xd0, 0xf9, 0xb4, 0xe3, 0xa5);
COM_IID(IID_ID3D11Asynchronous, 0x4b35d0cd, 0x1e15, 0x4258, 0x9c, 0x98, 0x1b, 0x13, 0x33, 0xf6, 0xdd, 0x3b);
COM_IID(IID_ID3D11Query, 0xd6c00747, 0x87b7, 0x425e, 0xb8, 0x4d, 0x44, 0xd1, 0x08, 0x56, 0x0a, 0xfd);
COM_IID(IID_IDXGIObject, 0xaec22fb8, 0x76f3, 0x4639, 0x9b, 0xe0, 0x28, 0xeb, 0x43, 0xa6, 0x7a, 0x2e);
COM_IID(IID_IDXGIDeviceSubObject, 0x3d3e0379, 0xf9de, 0x4d58, 0xbb, 0x6c, 0x18, 0xd6, 0x29, 0x92, 0xf1, 0xa6);
COM_IID(IID_IDXGIDevice, 0x54ec77fa, 0x1377, 0x44e6, 0x8c, 0x32, 0x88, 0xfd, 0x5f, 0x44, 0xc8, 0x4c);
COM_IID(IID_IDXGIDevice1, 0x77db970f, 0x6276, 0x48ba, 0xba, 0x28, 0x07, 0x01, 0x43, 0xb4, 0x39, 0x2c);
COM_IID(IID_IDXGIFactory1, 0x770aae78, 0xf26f, 0x4dba, 0xa8, 0x29, 0x25, 0x3c, 0x83, 0xd1, 0xb3, 0x87);
COM_IID(IID_IDXGIAdapter, 0x2411e7e1, 0x12ac, 0x4ccf, 0xbd, 0x14, 0x97, 0x98, 0xe8, 0x53, 0x4d, 0xc0);
COM_IID(IID_IDXGISurface, 0xcafcb56c, 0x6ac3, 0x4889, 0xbf, 0x47, 0x9e, 0x23, 0xbb, 0xd2, 0x60, 0xec);
COM_IID(IID_IDXGISurface1, 0x4ae63092, 0x6327, 0x4c1b, 0x80, 0xae, 0xbf, 0xe1, 0x2e, 0xa3, 0x2b, 0x86);
COM_IID(IID_IDXGIResource, 0x035f3ab4, 0x482e, 0x4e50, 0xb4, 0x1f, 0x8a, 0x7f, 0x8b, 0xd8, 0x96, 0x0b);

HRESULT CreateDXGIFactory1(const GUID *iid, void **out); /* libdxgi */

/* ---- the descriptions, as in d3d11.h ---- */

typedef struct { uint32_t Count, Quality; } SampleDesc;
typedef struct { uint32_t ByteWidth, Usage, BindFlags, CPUAccessFlags, MiscFlags, StructureByteStride; } BufferDesc;
typedef struct { uint32_t Width, MipLevels, ArraySize, Format, Usage, BindFlags, CPUAccessFlags, MiscFlags; } Tex1DDesc;
typedef struct {
    uint32_t Width, Height, MipLevels, ArraySize, Format;
    SampleDesc Sample;
    uint32_t Usage, BindFlags, CPUAccessFlags, MiscFlags;
} Tex2DDesc;
typedef struct { uint32_t Width, Height, Depth, MipLevels, Format, Usage, BindFlags, CPUAccessFlags, MiscFlags; } Tex3DDesc;
typedef struct { uint32_t Width, Height, Format; SampleDesc Sample; } SurfaceDesc; /* DXGI_SURFACE_DESC */
typedef struct { int32_t BlendEnable; uint32_t Src, Dest, Op, SrcAlpha, DestAlpha, OpAlpha; uint8_t WriteMask; } RTBlend;
typedef struct {
    int32_t BlendEnable, LogicOpEnable;
    uint32_t Src, Dest, Op, SrcAlpha, DestAlpha, OpAlpha, LogicOp;
    uint8_t WriteMask;
} RTBlend1;
typedef struct { int32_t AlphaToCoverage, IndependentBlend; RTBlend RenderTarget[8]; } BlendDesc;
typedef struct { int32_t AlphaToCoverage, IndependentBlend; RTBlend1 RenderTarget[8]; } BlendDesc1;
typedef struct { float X, Y, Width, Height, MinDepth, MaxDepth; } Viewport;
typedef struct { void *Data; uint32_t RowPitch, DepthPitch; } Mapped;        /* D3D11_MAPPED_SUBRESOURCE */
typedef struct { int32_t Pitch; uint8_t *Bits; } MappedRect;                   /* DXGI_MAPPED_RECT */

enum { DIM_BUFFER = 1, DIM_TEX1D, DIM_TEX2D, DIM_TEX3D };
enum { VIEW_SRV, VIEW_RTV, VIEW_UAV, VIEW_DSV };
enum { QUERY_EVENT = 0, QUERY_TIMESTAMP_DISJOINT = 3 };
#define DEPTH_STENCIL_DESC_SIZE 52
#define RASTERIZER_DESC_SIZE 40
#define RASTERIZER_DESC1_SIZE 44
#define SAMPLER_DESC_SIZE 52
#define MISC_TEXTURECUBE 0x4
#define LOGIC_OP_NOOP 4
#define MAX_VIEWPORTS 16

/* ---- objects ---- */

typedef struct Child Child;

typedef struct {
    Com com;
    Com dxgi;               /* IDXGIDevice1 */
    Com ctx;                /* the immediate context, sharing the device's count */
    void *adapter;          /* IDXGIAdapter */
    int32_t level;
    uint32_t flags;
    /* what the context had set last; the objects are not held (they unbind themselves when freed) */
    Child *blend, *depth, *raster;
    float blend_factor[4];
    uint32_t sample_mask, stencil_ref, nviewports;
    Viewport viewports[MAX_VIEWPORTS];
} Device;

struct Child { Com com; Device *dev; };

typedef struct {
    Child c;
    Com surface;            /* IDXGISurface1 */
    Com dxgi_resource;      /* IDXGIResource */
    uint32_t dim;
    union { BufferDesc b; Tex1DDesc t1; Tex2DDesc t2; Tex3DDesc t3; } desc;
    uint32_t width, height, depth, mips, array, format;
    uint32_t nsub;
    void **mem;             /* what Map handed out, per subresource */
} Resource;

typedef struct { Child c; Resource *res; uint32_t size; uint32_t desc[6]; } View;
typedef struct { Child c; uint32_t size, size1; union { BlendDesc1 blend; uint8_t bytes[sizeof(BlendDesc1)]; } desc; } State;
typedef struct { Child c; uint32_t desc[2]; } Query;

static const GUID *const device_iids[] = { &IID_ID3D11Device, &IID_ID3D11Device1, NULL };
static const GUID *const dxgi_device_iids[] = { &IID_IDXGIObject, &IID_IDXGIDevice, &IID_IDXGIDevice1, NULL };
static const GUID *const context_iids[] = { &IID_ID3D11DeviceChild, &IID_ID3D11DeviceContext,
                                            &IID_ID3D11DeviceContext1, NULL };
static const GUID *const surface_iids[] = { &IID_IDXGIObject, &IID_IDXGIDeviceSubObject, &IID_IDXGISurface,
                                            &IID_IDXGISurface1, NULL };
static const GUID *const dxgi_resource_iids[] = { &IID_IDXGIResource, NULL };
#define CHILD_IIDS(name, ...) static const GUID *const name[] = { &IID_ID3D11DeviceChild, __VA_ARGS__, NULL }
CHILD_IIDS(buffer_iids, &IID_ID3D11Resource, &IID_ID3D11Buffer);
CHILD_IIDS(tex1d_iids, &IID_ID3D11Resource, &IID_ID3D11Texture1D);
CHILD_IIDS(tex2d_iids, &IID_ID3D11Resource, &IID_ID3D11Texture2D);
CHILD_IIDS(tex3d_iids, &IID_ID3D11Resource, &IID_ID3D11Texture3D);
CHILD_IIDS(srv_iids, &IID_ID3D11View, &IID_ID3D11ShaderResourceView);
CHILD_IIDS(rtv_iids, &IID_ID3D11View, &IID_ID3D11RenderTargetView);
CHILD_IIDS(uav_iids, &IID_ID3D11View, &IID_ID3D11UnorderedAccessView);
CHILD_IIDS(dsv_iids, &IID_ID3D11View, &IID_ID3D11DepthStencilView);
CHILD_IIDS(input_layout_iids, &IID_ID3D11InputLayout);
CHILD_IIDS(vs_iids, &IID_ID3D11VertexShader);
CHILD_IIDS(gs_iids, &IID_ID3D11GeometryShader);
CHILD_IIDS(ps_iids, &IID_ID3D11PixelShader);
CHILD_IIDS(hs_iids, &IID_ID3D11HullShader);
CHILD_IIDS(ds_iids, &IID_ID3D11DomainShader);
CHILD_IIDS(cs_iids, &IID_ID3D11ComputeShader);
CHILD_IIDS(class_linkage_iids, &IID_ID3D11ClassLinkage);
CHILD_IIDS(blend_iids, &IID_ID3D11BlendState, &IID_ID3D11BlendState1);
CHILD_IIDS(depth_iids, &IID_ID3D11DepthStencilState);
CHILD_IIDS(raster_iids, &IID_ID3D11RasterizerState, &IID_ID3D11RasterizerState1);
CHILD_IIDS(sampler_iids, &IID_ID3D11SamplerState);
CHILD_IIDS(query_iids, &IID_ID3D11Asynchronous, &IID_ID3D11Query);

static void **device_vtbl, **dxgi_device_vtbl, **context_vtbl, **child_vtbl, **resource_vtbl, **surface_vtbl,
    **dxgi_resource_vtbl, **view_vtbl, **state_vtbl, **blend_vtbl, **query_vtbl;

/* Calls through another object's vtable (DXGI's factory and adapter) */
#define VT(obj, slot) ((*(void ***)(obj))[slot])
typedef HRESULT (*QueryFn)(void *, const GUID *, void **);
typedef long (*RefFn)(void *);
typedef HRESULT (*EnumAdaptersFn)(void *, uint32_t, void **);
static HRESULT query(void *obj, const GUID *iid, void **out) { return ((QueryFn)VT(obj, 0))(obj, iid, out); }

/* ---- device children ---- */

/* A child holds its device; the context forgets it when it goes */
static void child_destroy(Com *c)
{
    Child *ch = (Child *)c;
    Device *d = ch->dev;
    if (d->blend == ch) d->blend = NULL;
    if (d->depth == ch) d->depth = NULL;
    if (d->raster == ch) d->raster = NULL;
    com_Release(d);
}

static void *child_new(Device *d, size_t size, void **vtbl, const GUID *const *iids, void (*destroy)(Com *))
{
    Child *ch = com_new(size, vtbl, iids, destroy ? destroy : child_destroy);
    ch->dev = d;
    com_AddRef(d);
    return ch;
}

static HRESULT child_GetDevice(void *self, void **out)
{
    com_out(out, ((Child *)com_owner(self))->dev);
    return S_OK;
}

/* A plain child (shaders, input layouts, class linkages) through an out parameter; NULL only validates */
static HRESULT plain_child(Device *d, const GUID *const *iids, void **out)
{
    if (!out) return S_FALSE;
    *out = child_new(d, sizeof(Child), child_vtbl, iids, NULL);
    return S_OK;
}

/* ---- resources ---- */

/* Bits per element (per 4x4 block for the block-compressed formats) of a DXGI_FORMAT */
static uint32_t format_bits(uint32_t f, int *block)
{
    *block = (f >= 70 && f <= 84) || (f >= 94 && f <= 99);
    if (f >= 1 && f <= 4) return 128;
    if (f >= 5 && f <= 8) return 96;
    if (f >= 9 && f <= 22) return 64;
    if (f >= 23 && f <= 47) return 32;
    if ((f >= 48 && f <= 59) || f == 85 || f == 86 || f == 114 || f == 115) return 16;
    if ((f >= 60 && f <= 65) || (f >= 111 && f <= 113)) return 8;
    if (f == 66) return 1;
    if (f == 68 || f == 69) return 16;
    if ((f >= 70 && f <= 72) || (f >= 79 && f <= 81)) return 64;
    if (*block) return 128;
    if (f == 102) return 64;
    return 32;
}

static uint32_t mip_size(uint32_t size, uint32_t mip) { return size >> mip ? size >> mip : 1; }

/* Pitches and size of a subresource's memory */
static size_t sub_layout(const Resource *r, uint32_t sub, uint32_t *row, uint32_t *slice)
{
    if (r->dim == DIM_BUFFER) {
        *row = *slice = r->desc.b.ByteWidth;
        return r->desc.b.ByteWidth;
    }
    uint32_t mip = sub % r->mips;
    uint32_t w = mip_size(r->width, mip), h = mip_size(r->height, mip), dep = mip_size(r->depth, mip);
    int block;
    uint32_t bits = format_bits(r->format, &block);
    if (block) {
        w = (w + 3) / 4;
        h = (h + 3) / 4;
    }
    *row = (uint32_t)(((uint64_t)w * bits + 7) / 8);
    *slice = *row * h;
    return (size_t)*slice * dep;
}

static void resource_destroy(Com *c)
{
    Resource *r = (Resource *)c;
    for (uint32_t i = 0; i < r->nsub; i++) free(r->mem[i]);
    free(r->mem);
    child_destroy(c);
}

static uint32_t full_mips(uint32_t w, uint32_t h, uint32_t d)
{
    uint32_t m = w > h ? w : h, n = 1;
    if (d > m) m = d;
    while (m > 1) {
        m >>= 1;
        n++;
    }
    return n;
}

static const size_t desc_sizes[] = { 0, sizeof(BufferDesc), sizeof(Tex1DDesc), sizeof(Tex2DDesc), sizeof(Tex3DDesc) };

/* A buffer or texture keeping its description (with the count of mip levels made when it asked for all) */
static HRESULT create_resource(void *self, uint32_t dim, const void *desc, void **out)
{
    static const GUID *const *iids[] = { NULL, buffer_iids, tex1d_iids, tex2d_iids, tex3d_iids };
    if (!desc) return E_INVALIDARG;
    Resource *r = child_new((Device *)com_owner(self), sizeof(Resource), resource_vtbl, iids[dim], resource_destroy);
    uint32_t *mips = NULL;
    memcpy(&r->desc, desc, desc_sizes[dim]);
    r->dim = dim;
    r->width = r->height = r->depth = r->mips = r->array = 1;
    switch (dim) {
    case DIM_BUFFER:
        r->width = r->desc.b.ByteWidth;
        break;
    case DIM_TEX1D:
        r->width = r->desc.t1.Width;
        r->array = r->desc.t1.ArraySize;
        r->format = r->desc.t1.Format;
        mips = &r->desc.t1.MipLevels;
        break;
    case DIM_TEX2D:
        r->width = r->desc.t2.Width;
        r->height = r->desc.t2.Height;
        r->array = r->desc.t2.ArraySize;
        r->format = r->desc.t2.Format;
        mips = &r->desc.t2.MipLevels;
        break;
    case DIM_TEX3D:
        r->width = r->desc.t3.Width;
        r->height = r->desc.t3.Height;
        r->depth = r->desc.t3.Depth;
        r->format = r->desc.t3.Format;
        mips = &r->desc.t3.MipLevels;
        break;
    }
    if (!r->width || !r->height || !r->depth || !r->array || !out) {
        com_Release(r);
        return out ? E_INVALIDARG : S_FALSE;
    }
    if (mips && !*mips) *mips = full_mips(r->width, r->height, r->depth);
    if (mips) r->mips = *mips;
    r->nsub = r->mips * r->array;
    r->mem = calloc(r->nsub, sizeof(void *));
    if (dim != DIM_BUFFER) {
        com_add_face(r, &r->surface, surface_vtbl, surface_iids);
        com_add_face(r, &r->dxgi_resource, dxgi_resource_vtbl, dxgi_resource_iids);
    }
    *out = r;
    return S_OK;
}

static HRESULT device_CreateBuffer(void *self, const BufferDesc *desc, const void *init, void **out)
{
    return create_resource(self, DIM_BUFFER, desc, out);
}

static HRESULT device_CreateTexture1D(void *self, const Tex1DDesc *desc, const void *init, void **out)
{
    return create_resource(self, DIM_TEX1D, desc, out);
}

static HRESULT device_CreateTexture2D(void *self, const Tex2DDesc *desc, const void *init, void **out)
{
    return create_resource(self, DIM_TEX2D, desc, out);
}

static HRESULT device_CreateTexture3D(void *self, const Tex3DDesc *desc, const void *init, void **out)
{
    return create_resource(self, DIM_TEX3D, desc, out);
}

static HRESULT resource_GetType(void *self, uint32_t *dim)
{
    if (dim) *dim = ((Resource *)com_owner(self))->dim;
    return S_OK;
}

static HRESULT resource_GetDesc(void *self, void *desc)
{
    Resource *r = (Resource *)com_owner(self);
    if (desc) memcpy(desc, &r->desc, desc_sizes[r->dim]);
    return S_OK;
}

/* The memory of a subresource, made on first use and kept while the resource lives */
static HRESULT map_sub(Resource *r, uint32_t sub, Mapped *m)
{
    uint32_t row, slice;
    if (sub >= r->nsub) return E_INVALIDARG;
    size_t size = sub_layout(r, sub, &row, &slice);
    if (!r->mem[sub] && !(r->mem[sub] = calloc(1, size ? size : 1))) return E_OUTOFMEMORY;
    m->Data = r->mem[sub];
    m->RowPitch = row;
    m->DepthPitch = slice;
    return S_OK;
}

/* ---- IDXGISurface and IDXGIResource of a texture ---- */

static HRESULT dxgi_child_GetDevice(void *self, const GUID *iid, void **out)
{
    return com_QueryInterface(((Child *)com_owner(self))->dev, iid, out);
}

static HRESULT surface_GetDesc(void *self, SurfaceDesc *desc)
{
    Resource *r = (Resource *)com_owner(self);
    if (!desc) return E_INVALIDARG;
    desc->Width = r->width;
    desc->Height = r->height;
    desc->Format = r->format;
    desc->Sample.Count = r->dim == DIM_TEX2D ? r->desc.t2.Sample.Count : 1;
    desc->Sample.Quality = r->dim == DIM_TEX2D ? r->desc.t2.Sample.Quality : 0;
    return S_OK;
}

static HRESULT surface_Map(void *self, MappedRect *rect, uint32_t flags)
{
    Mapped m;
    if (!rect) return E_INVALIDARG;
    HRESULT hr = map_sub((Resource *)com_owner(self), 0, &m);
    rect->Pitch = (int32_t)m.RowPitch;
    rect->Bits = m.Data;
    return hr;
}

/* ---- views ---- */

static void view_destroy(Com *c)
{
    com_Release(((View *)c)->res);
    child_destroy(c);
}

/* The view of the whole resource in its own format, for a NULL description */
static HRESULT derive_view(const Resource *r, int kind, uint32_t *d)
{
    uint32_t *u = d + (kind == VIEW_DSV ? 3 : 2); /* the union; a DSV has Flags before it */
    int arr = r->array > 1, srv = kind == VIEW_SRV;
    d[0] = r->format;
    switch (r->dim) {
    case DIM_BUFFER:
        if (kind == VIEW_DSV || !r->desc.b.StructureByteStride) return E_INVALIDARG;
        d[1] = 1;
        u[1] = r->desc.b.ByteWidth / r->desc.b.StructureByteStride;
        return S_OK;
    case DIM_TEX1D:
        d[1] = kind == VIEW_DSV ? 1 + arr : 2 + arr;
        if (srv) u[1] = r->mips;
        if (arr) u[srv ? 3 : 2] = r->array;
        return S_OK;
    case DIM_TEX2D:
        if (srv && (r->desc.t2.MiscFlags & MISC_TEXTURECUBE)) {
            d[1] = r->array > 6 ? 10 : 9;
            u[1] = r->mips;
            if (r->array > 6) u[3] = r->array / 6;
        } else if (r->desc.t2.Sample.Count > 1 && kind != VIEW_UAV) {
            d[1] = (kind == VIEW_DSV ? 5 : 6) + arr;
            if (arr) u[1] = r->array;
        } else {
            d[1] = (kind == VIEW_DSV ? 3 : 4) + arr;
            if (srv) u[1] = r->mips;
            if (arr) u[srv ? 3 : 2] = r->array;
        }
        return S_OK;
    case DIM_TEX3D:
        if (kind == VIEW_DSV) return E_INVALIDARG;
        d[1] = 8;
        u[srv ? 1 : 2] = srv ? r->mips : r->depth;
        return S_OK;
    }
    return E_INVALIDARG;
}

static HRESULT create_view(void *self, void *resource, const void *desc, int kind, void **out)
{
    static const GUID *const *iids[] = { srv_iids, rtv_iids, uav_iids, dsv_iids };
    static const uint32_t sizes[] = { 24, 20, 20, 24 };
    uint32_t d[6] = { 0 };
    if (!resource) return E_INVALIDARG;
    Resource *r = (Resource *)com_owner(resource);
    if (desc) memcpy(d, desc, sizes[kind]);
    else if (derive_view(r, kind, d) < 0) return E_INVALIDARG;
    if (!out) return S_FALSE;
    View *v = child_new((Device *)com_owner(self), sizeof(View), view_vtbl, iids[kind], view_destroy);
    v->res = r;
    com_AddRef(r);
    v->size = sizes[kind];
    memcpy(v->desc, d, sizeof(d));
    *out = v;
    return S_OK;
}

static HRESULT device_CreateShaderResourceView(void *self, void *res, const void *desc, void **out)
{
    return create_view(self, res, desc, VIEW_SRV, out);
}

static HRESULT device_CreateUnorderedAccessView(void *self, void *res, const void *desc, void **out)
{
    return create_view(self, res, desc, VIEW_UAV, out);
}

static HRESULT device_CreateRenderTargetView(void *self, void *res, const void *desc, void **out)
{
    return create_view(self, res, desc, VIEW_RTV, out);
}

static HRESULT device_CreateDepthStencilView(void *self, void *res, const void *desc, void **out)
{
    return create_view(self, res, desc, VIEW_DSV, out);
}

static HRESULT view_GetResource(void *self, void **out)
{
    com_out(out, ((View *)com_owner(self))->res);
    return S_OK;
}

static HRESULT view_GetDesc(void *self, void *desc)
{
    View *v = (View *)com_owner(self);
    if (desc) memcpy(desc, v->desc, v->size);
    return S_OK;
}

/* ---- shaders and input layouts ---- */

static HRESULT device_CreateInputLayout(void *self, const void *elements, uint32_t n, const void *code, size_t len,
                                        void **out)
{
    return plain_child((Device *)com_owner(self), input_layout_iids, out);
}

#define SHADER(fn, iids)                                                                                   \
    static HRESULT fn(void *self, const void *code, size_t len, void *linkage, void **out)                 \
    {                                                                                                      \
        return plain_child((Device *)com_owner(self), iids, out);                                          \
    }
SHADER(device_CreateVertexShader, vs_iids)
SHADER(device_CreateGeometryShader, gs_iids)
SHADER(device_CreatePixelShader, ps_iids)
SHADER(device_CreateHullShader, hs_iids)
SHADER(device_CreateDomainShader, ds_iids)
SHADER(device_CreateComputeShader, cs_iids)

static HRESULT device_CreateGeometryShaderWithStreamOutput(void *self, const void *code, size_t len,
                                                           const void *decl, uint32_t nentries,
                                                           const uint32_t *strides, uint32_t nstrides,
                                                           uint32_t stream, void *linkage, void **out)
{
    return plain_child((Device *)com_owner(self), gs_iids, out);
}

static HRESULT device_CreateClassLinkage(void *self, void **out)
{
    return plain_child((Device *)com_owner(self), class_linkage_iids, out);
}

/* ---- state objects ---- */

static HRESULT create_state(void *self, const void *desc, uint32_t size, uint32_t size1, void **vtbl,
                            const GUID *const *iids, void **out)
{
    if (!desc) return E_INVALIDARG;
    if (!out) return S_FALSE;
    State *s = child_new((Device *)com_owner(self), sizeof(State), vtbl, iids, NULL);
    s->size = size;
    s->size1 = size1;
    memcpy(s->desc.bytes, desc, size1);
    *out = s;
    return S_OK;
}

/* A blend state keeps the version 1 description: a plain one gets no logic operation */
static HRESULT device_CreateBlendState(void *self, const BlendDesc *desc, void **out)
{
    BlendDesc1 d1;
    if (!desc) return E_INVALIDARG;
    memset(&d1, 0, sizeof(d1));
    d1.AlphaToCoverage = desc->AlphaToCoverage;
    d1.IndependentBlend = desc->IndependentBlend;
    for (int i = 0; i < 8; i++) {
        const RTBlend *s = &desc->RenderTarget[i];
        RTBlend1 *t = &d1.RenderTarget[i];
        t->BlendEnable = s->BlendEnable;
        t->Src = s->Src;
        t->Dest = s->Dest;
        t->Op = s->Op;
        t->SrcAlpha = s->SrcAlpha;
        t->DestAlpha = s->DestAlpha;
        t->OpAlpha = s->OpAlpha;
        t->LogicOp = LOGIC_OP_NOOP;
        t->WriteMask = s->WriteMask;
    }
    return create_state(self, &d1, sizeof(BlendDesc), sizeof(BlendDesc1), blend_vtbl, blend_iids, out);
}

static HRESULT device_CreateBlendState1(void *self, const BlendDesc1 *desc, void **out)
{
    return create_state(self, desc, sizeof(BlendDesc), sizeof(BlendDesc1), blend_vtbl, blend_iids, out);
}

static HRESULT device_CreateDepthStencilState(void *self, const void *desc, void **out)
{
    return create_state(self, desc, DEPTH_STENCIL_DESC_SIZE, DEPTH_STENCIL_DESC_SIZE, state_vtbl, depth_iids, out);
}

/* A rasterizer state keeps the version 1 description (ForcedSampleCount after the plain one) */
static HRESULT device_CreateRasterizerState(void *self, const void *desc, void **out)
{
    uint8_t d1[RASTERIZER_DESC1_SIZE] = { 0 };
    if (!desc) return E_INVALIDARG;
    memcpy(d1, desc, RASTERIZER_DESC_SIZE);
    return create_state(self, d1, RASTERIZER_DESC_SIZE, RASTERIZER_DESC1_SIZE, state_vtbl, raster_iids, out);
}

static HRESULT device_CreateRasterizerState1(void *self, const void *desc, void **out)
{
    return create_state(self, desc, RASTERIZER_DESC_SIZE, RASTERIZER_DESC1_SIZE, state_vtbl, raster_iids, out);
}

static HRESULT device_CreateSamplerState(void *self, const void *desc, void **out)
{
    return create_state(self, desc, SAMPLER_DESC_SIZE, SAMPLER_DESC_SIZE, state_vtbl, sampler_iids, out);
}

static HRESULT state_GetDesc(void *self, void *desc)
{
    State *s = (State *)com_owner(self);
    if (desc) memcpy(desc, s->desc.bytes, s->size);
    return S_OK;
}

static HRESULT state_GetDesc1(void *self, void *desc)
{
    State *s = (State *)com_owner(self);
    if (desc) memcpy(desc, s->desc.bytes, s->size1);
    return S_OK;
}

static HRESULT blend_GetDesc(void *self, BlendDesc *desc)
{
    const BlendDesc1 *d1 = &((State *)com_owner(self))->desc.blend;
    if (!desc) return S_OK;
    memset(desc, 0, sizeof(*desc));
    desc->AlphaToCoverage = d1->AlphaToCoverage;
    desc->IndependentBlend = d1->IndependentBlend;
    for (int i = 0; i < 8; i++) {
        const RTBlend1 *s = &d1->RenderTarget[i];
        RTBlend *t = &desc->RenderTarget[i];
        t->BlendEnable = s->BlendEnable;
        t->Src = s->Src;
        t->Dest = s->Dest;
        t->Op = s->Op;
        t->SrcAlpha = s->SrcAlpha;
        t->DestAlpha = s->DestAlpha;
        t->OpAlpha = s->OpAlpha;
        t->WriteMask = s->WriteMask;
    }
    return S_OK;
}

/* ---- queries ---- */

static HRESULT device_CreateQuery(void *self, const uint32_t *desc, void **out)
{
    if (!desc) return E_INVALIDARG;
    if (!out) return S_FALSE;
    Query *q = child_new((Device *)com_owner(self), sizeof(Query), query_vtbl, query_iids, NULL);
    q->desc[0] = desc[0];
    q->desc[1] = desc[1];
    *out = q;
    return S_OK;
}

static HRESULT query_GetDesc(void *self, uint32_t *desc)
{
    Query *q = (Query *)com_owner(self);
    if (desc) memcpy(desc, q->desc, sizeof(q->desc));
    return S_OK;
}

/* ---- the device ---- */

static void device_destroy(Com *c)
{
    Device *d = (Device *)c;
    if (d->adapter) ((RefFn)VT(d->adapter, 2))(d->adapter);
}

static int32_t device_GetFeatureLevel(void *self) { return ((Device *)com_owner(self))->level; }

static uint32_t device_GetCreationFlags(void *self) { return ((Device *)com_owner(self))->flags; }

static void device_GetImmediateContext(void *self, void **out) { com_out(out, &((Device *)com_owner(self))->ctx); }

static HRESULT dxgi_device_GetAdapter(void *self, void **out)
{
    Device *d = (Device *)com_owner(self);
    if (!out) return E_INVALIDARG;
    return query(d->adapter, &IID_IDXGIAdapter, out);
}

static HRESULT dxgi_device_GetParent(void *self, const GUID *iid, void **out)
{
    return query(((Device *)com_owner(self))->adapter, iid, out);
}

/* ---- the immediate context ---- */

static HRESULT context_Map(void *self, void *resource, uint32_t sub, uint32_t type, uint32_t flags, Mapped *m)
{
    if (!resource || !m) return E_INVALIDARG;
    return map_sub((Resource *)com_owner(resource), sub, m);
}

/* The data are ready at once: an event has happened, a disjoint timestamp query has a frequency, the rest is 0 */
static HRESULT context_GetData(void *self, void *async, void *data, uint32_t size, uint32_t flags)
{
    if (!async) return E_INVALIDARG;
    if (!data || !size) return S_OK;
    uint32_t type = ((Query *)com_owner(async))->desc[0];
    memset(data, 0, size);
    if (type == QUERY_EVENT && size >= sizeof(int32_t)) *(int32_t *)data = 1;
    if (type == QUERY_TIMESTAMP_DISJOINT && size >= sizeof(uint64_t)) *(uint64_t *)data = 1000000000;
    return S_OK;
}

static void context_OMSetBlendState(void *self, void *state, const float *factor, uint32_t mask)
{
    Device *d = (Device *)com_owner(self);
    d->blend = state ? (Child *)com_owner(state) : NULL;
    for (int i = 0; i < 4; i++) d->blend_factor[i] = factor ? factor[i] : 1.0f;
    d->sample_mask = mask;
}

static void context_OMSetDepthStencilState(void *self, void *state, uint32_t ref)
{
    Device *d = (Device *)com_owner(self);
    d->depth = state ? (Child *)com_owner(state) : NULL;
    d->stencil_ref = ref;
}

static void context_RSSetState(void *self, void *state)
{
    Device *d = (Device *)com_owner(self);
    d->raster = state ? (Child *)com_owner(state) : NULL;
}

static void context_RSSetViewports(void *self, uint32_t n, const Viewport *viewports)
{
    Device *d = (Device *)com_owner(self);
    if (n > MAX_VIEWPORTS || (n && !viewports)) return;
    memcpy(d->viewports, viewports, n * sizeof(Viewport));
    d->nviewports = n;
}

static void context_OMGetBlendState(void *self, void **state, float *factor, uint32_t *mask)
{
    Device *d = (Device *)com_owner(self);
    if (state) com_out(state, d->blend);
    if (factor) memcpy(factor, d->blend_factor, sizeof(d->blend_factor));
    if (mask) *mask = d->sample_mask;
}

static void context_OMGetDepthStencilState(void *self, void **state, uint32_t *ref)
{
    Device *d = (Device *)com_owner(self);
    if (state) com_out(state, d->depth);
    if (ref) *ref = d->stencil_ref;
}

static void context_RSGetState(void *self, void **state)
{
    if (state) com_out(state, ((Device *)com_owner(self))->raster);
}

/* With no array, the count of viewports set; with one, *n of them (zeroed past those set) */
static void context_RSGetViewports(void *self, uint32_t *n, Viewport *viewports)
{
    Device *d = (Device *)com_owner(self);
    if (!n) return;
    if (!viewports) {
        *n = d->nviewports;
        return;
    }
    for (uint32_t i = 0; i < *n; i++) {
        if (i < d->nviewports) viewports[i] = d->viewports[i];
        else memset(&viewports[i], 0, sizeof(Viewport));
    }
}

static void context_ClearState(void *self)
{
    Device *d = (Device *)com_owner(self);
    d->blend = d->depth = d->raster = NULL;
    for (int i = 0; i < 4; i++) d->blend_factor[i] = 1.0f;
    d->sample_mask = 0xffffffff;
    d->stencil_ref = 0;
    d->nviewports = 0;
}

/* ---- the entry point ---- */

__attribute__((constructor)) static void d3d11_init(void)
{
    child_vtbl = com_vtable();
    child_vtbl[3] = (void *)child_GetDevice;

    resource_vtbl = com_vtable();
    resource_vtbl[3] = (void *)child_GetDevice;
    resource_vtbl[7] = (void *)resource_GetType;
    resource_vtbl[10] = (void *)resource_GetDesc;

    surface_vtbl = com_vtable();
    surface_vtbl[6] = (void *)dxgi_child_GetDevice; /* GetParent */
    surface_vtbl[7] = (void *)dxgi_child_GetDevice;
    surface_vtbl[8] = (void *)surface_GetDesc;
    surface_vtbl[9] = (void *)surface_Map;

    dxgi_resource_vtbl = com_vtable();
    dxgi_resource_vtbl[6] = (void *)dxgi_child_GetDevice; /* GetParent */
    dxgi_resource_vtbl[7] = (void *)dxgi_child_GetDevice;

    view_vtbl = com_vtable();
    view_vtbl[3] = (void *)child_GetDevice;
    view_vtbl[7] = (void *)view_GetResource;
    view_vtbl[8] = (void *)view_GetDesc;

    state_vtbl = com_vtable();
    state_vtbl[3] = (void *)child_GetDevice;
    state_vtbl[7] = (void *)state_GetDesc;
    state_vtbl[8] = (void *)state_GetDesc1;

    blend_vtbl = com_vtable();
    blend_vtbl[3] = (void *)child_GetDevice;
    blend_vtbl[7] = (void *)blend_GetDesc;
    blend_vtbl[8] = (void *)state_GetDesc1;

    query_vtbl = com_vtable();
    query_vtbl[3] = (void *)child_GetDevice;
    query_vtbl[8] = (void *)query_GetDesc;

    void **v = device_vtbl = com_vtable();
    v[3] = (void *)device_CreateBuffer;
    v[4] = (void *)device_CreateTexture1D;
    v[5] = (void *)device_CreateTexture2D;
    v[6] = (void *)device_CreateTexture3D;
    v[7] = (void *)device_CreateShaderResourceView;
    v[8] = (void *)device_CreateUnorderedAccessView;
    v[9] = (void *)device_CreateRenderTargetView;
    v[10] = (void *)device_CreateDepthStencilView;
    v[11] = (void *)device_CreateInputLayout;
    v[12] = (void *)device_CreateVertexShader;
    v[13] = (void *)device_CreateGeometryShader;
    v[14] = (void *)device_CreateGeometryShaderWithStreamOutput;
    v[15] = (void *)device_CreatePixelShader;
    v[16] = (void *)device_CreateHullShader;
    v[17] = (void *)device_CreateDomainShader;
    v[18] = (void *)device_CreateComputeShader;
    v[19] = (void *)device_CreateClassLinkage;
    v[20] = (void *)device_CreateBlendState;
    v[21] = (void *)device_CreateDepthStencilState;
    v[22] = (void *)device_CreateRasterizerState;
    v[23] = (void *)device_CreateSamplerState;
    v[24] = (void *)device_CreateQuery;
    v[37] = (void *)device_GetFeatureLevel;
    v[38] = (void *)device_GetCreationFlags;
    v[40] = (void *)device_GetImmediateContext;
    v[43] = (void *)device_GetImmediateContext;
    v[45] = (void *)device_CreateBlendState1;
    v[46] = (void *)device_CreateRasterizerState1;

    dxgi_device_vtbl = com_vtable();
    dxgi_device_vtbl[6] = (void *)dxgi_device_GetParent;
    dxgi_device_vtbl[7] = (void *)dxgi_device_GetAdapter;

    v = context_vtbl = com_vtable();
    v[3] = (void *)child_GetDevice;
    v[14] = (void *)context_Map;
    v[29] = (void *)context_GetData;
    v[35] = (void *)context_OMSetBlendState;
    v[36] = (void *)context_OMSetDepthStencilState;
    v[43] = (void *)context_RSSetState;
    v[44] = (void *)context_RSSetViewports;
    v[91] = (void *)context_OMGetBlendState;
    v[92] = (void *)context_OMGetDepthStencilState;
    v[94] = (void *)context_RSGetState;
    v[95] = (void *)context_RSGetViewports;
    v[110] = (void *)context_ClearState;
}

/* DXGI's adapter 0, as Windows' d3d11 takes it when no adapter is given */
static HRESULT default_adapter(void **out)
{
    void *factory;
    HRESULT hr = CreateDXGIFactory1(&IID_IDXGIFactory1, &factory);
    if (hr < 0) return hr;
    hr = ((EnumAdaptersFn)VT(factory, 7))(factory, 0, out);
    ((RefFn)VT(factory, 2))(factory);
    return hr;
}

HRESULT D3D11CreateDevice(void *adapter, int32_t driver, void *software, uint32_t flags, const int32_t *levels,
                          uint32_t nlevels, uint32_t sdk, void **device, int32_t *level, void **context)
{
    int32_t chosen = levels && nlevels ? levels[0] : 0xb000; /* D3D_FEATURE_LEVEL_11_0 */
    if (device) *device = NULL;
    if (context) *context = NULL;
    if (level) *level = chosen;
    if (!device && !context) return S_FALSE;
    void *a;
    HRESULT hr = adapter ? query(adapter, &IID_IDXGIAdapter, &a) : default_adapter(&a);
    if (hr < 0) return hr;
    Device *d = com_new(sizeof(Device), device_vtbl, device_iids, device_destroy);
    com_add_face(d, &d->dxgi, dxgi_device_vtbl, dxgi_device_iids);
    com_add_face(d, &d->ctx, context_vtbl, context_iids);
    d->adapter = a;
    d->level = chosen;
    d->flags = flags;
    context_ClearState(&d->ctx);
    if (context) com_out(context, &d->ctx);
    if (device) *device = d;
    else com_Release(d);
    return S_OK;
}
