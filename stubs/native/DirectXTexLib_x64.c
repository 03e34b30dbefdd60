/* Stand-in for the native DirectXTex helper (DirectXTexLib_x64.dll) that loads images into textures. It reads only
 * the image's header: size, dimension, array size, mip count and DXGI format from a DDS header (and its DX10
 * extension), width and height from a PNG's IHDR or a JPEG's frame header (both as R8G8B8A8_UNORM, as DirectXTex
 * converts them). It then creates a texture of that description on the device through ID3D11Device's
 * CreateTexture1D/2D/3D, without initial data: no pixel is decoded, and over the stand-in device nothing is drawn. An
 * image whose header it can't read is an error result. */
#include <stdio.h>
#include "com.h"

typedef uint32_t UINT;

enum { DEV_CREATE_TEXTURE1D = 4, DEV_CREATE_TEXTURE2D = 5, DEV_CREATE_TEXTURE3D = 6 };

#define SLOT(obj, n) ((*(void ***)(obj))[n])

#define E_INVALID_DATA ((HRESULT)0x8007000D)  /* HRESULT_FROM_WIN32(ERROR_INVALID_DATA) */
#define E_NOT_SUPPORTED ((HRESULT)0x80070032) /* HRESULT_FROM_WIN32(ERROR_NOT_SUPPORTED) */
#define E_FILE_NOT_FOUND ((HRESULT)0x80070002)

enum { D3D11_USAGE_DEFAULT = 0, D3D11_BIND_SHADER_RESOURCE = 0x8, D3D11_RESOURCE_MISC_TEXTURECUBE = 0x4 };

/* the DXGI formats that a header names here */
enum {
    F_R32G32B32A32_FLOAT = 2, F_R16G16B16A16_FLOAT = 10, F_R16G16B16A16_UNORM = 11, F_R16G16B16A16_SNORM = 13,
    F_R32G32_FLOAT = 16, F_R10G10B10A2_UNORM = 24, F_R8G8B8A8_UNORM = 28, F_R16G16_FLOAT = 34, F_R16G16_UNORM = 35,
    F_R32_FLOAT = 41, F_R8G8_UNORM = 49, F_R16_FLOAT = 54, F_R16_UNORM = 56, F_R8_UNORM = 61, F_A8_UNORM = 65,
    F_R8G8_B8G8_UNORM = 68, F_G8R8_G8B8_UNORM = 69, F_BC1_UNORM = 71, F_BC2_UNORM = 74, F_BC3_UNORM = 77,
    F_BC4_UNORM = 80, F_BC4_SNORM = 81, F_BC5_UNORM = 83, F_BC5_SNORM = 84, F_B5G6R5_UNORM = 85,
    F_B5G5R5A1_UNORM = 86, F_B8G8R8A8_UNORM = 87, F_B8G8R8X8_UNORM = 88, F_B4G4R4A4_UNORM = 115, F_END = 192 /* past the last DXGI format */
};

typedef struct { UINT Width, MipLevels, ArraySize, Format, Usage, BindFlags, CPUAccessFlags, MiscFlags; } Texture1DDesc;
typedef struct {
    UINT Width, Height, MipLevels, ArraySize, Format, SampleCount, SampleQuality, Usage, BindFlags, CPUAccessFlags, MiscFlags;
} Texture2DDesc;
typedef struct { UINT Width, Height, Depth, MipLevels, Format, Usage, BindFlags, CPUAccessFlags, MiscFlags; } Texture3DDesc;

typedef HRESULT (*CreateTexture)(void *device, const void *desc, const void *initialData, void **texture);

/* img_load_options */
typedef struct { int32_t mipLevels; } LoadOptions;

/* What the header says: dimension 1, 2 or 3 (D3D11_RESOURCE_DIMENSION minus one), sizes, mips (0: none given). */
typedef struct { int dim; UINT width, height, depth, arraySize, mips, format, misc; } Image;

static UINT rd32le(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (UINT)p[3] << 24; }
static UINT rd32be(const uint8_t *p) { return (UINT)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static UINT rd16be(const uint8_t *p) { return (UINT)p[0] << 8 | p[1]; }

static UINT four_cc(const char *s) { return rd32le((const uint8_t *)s); }

static HRESULT read_png(const uint8_t *d, size_t n, Image *img)
{
    static const uint8_t sig[8] = { 0x89, 'P', 'N', 'G', '\r', '\n', 0x1a, '\n' };
    if (n < 24 || memcmp(d, sig, 8) != 0 || memcmp(d + 12, "IHDR", 4) != 0) return E_INVALID_DATA;
    img->dim = 2;
    img->width = rd32be(d + 16);
    img->height = rd32be(d + 20);
    img->format = F_R8G8B8A8_UNORM;
    return S_OK;
}

/* Walks the JPEG's segments to the first start-of-frame (SOF0..SOF15 but DHT, JPG and DAC). */
static HRESULT read_jpeg(const uint8_t *d, size_t n, Image *img)
{
    size_t p = 2;
    while (p + 4 <= n && d[p] == 0xff) {
        uint8_t m = d[p + 1];
        if (m == 0xff) { p++; continue; }
        if (m == 0x01 || (m >= 0xd0 && m <= 0xd7)) { p += 2; continue; }
        if (m == 0xda || m == 0xd9) break;
        size_t len = rd16be(d + p + 2);
        if (m >= 0xc0 && m <= 0xcf && m != 0xc4 && m != 0xc8 && m != 0xcc) {
            if (len < 7 || p + 9 > n) break;
            img->dim = 2;
            img->height = rd16be(d + p + 5);
            img->width = rd16be(d + p + 7);
            img->format = F_R8G8B8A8_UNORM;
            return S_OK;
        }
        p += 2 + len;
    }
    return E_INVALID_DATA;
}

/* DDS_PIXELFORMAT without the DX10 extension, as DirectXTex maps it. */
static UINT dds_legacy_format(const uint8_t *pf)
{
    UINT flags = rd32le(pf + 4), cc = rd32le(pf + 8), bits = rd32le(pf + 12);
    UINT r = rd32le(pf + 16), g = rd32le(pf + 20), b = rd32le(pf + 24), a = rd32le(pf + 28);
    if (flags & 0x4) { /* DDPF_FOURCC */
        static const struct { const char *cc; UINT f; } ccs[] = {
            { "DXT1", F_BC1_UNORM }, { "DXT2", F_BC2_UNORM }, { "DXT3", F_BC2_UNORM }, { "DXT4", F_BC3_UNORM },
            { "DXT5", F_BC3_UNORM }, { "ATI1", F_BC4_UNORM }, { "BC4U", F_BC4_UNORM }, { "BC4S", F_BC4_SNORM },
            { "ATI2", F_BC5_UNORM }, { "BC5U", F_BC5_UNORM }, { "BC5S", F_BC5_SNORM }, { "RGBG", F_R8G8_B8G8_UNORM },
            { "GRGB", F_G8R8_G8B8_UNORM },
        };
        static const UINT numeric[][2] = {
            { 36, F_R16G16B16A16_UNORM }, { 110, F_R16G16B16A16_SNORM }, { 111, F_R16_FLOAT },
            { 112, F_R16G16_FLOAT }, { 113, F_R16G16B16A16_FLOAT }, { 114, F_R32_FLOAT }, { 115, F_R32G32_FLOAT },
            { 116, F_R32G32B32A32_FLOAT },
        };
        for (size_t i = 0; i < sizeof ccs / sizeof ccs[0]; i++)
            if (cc == four_cc(ccs[i].cc)) return ccs[i].f;
        for (size_t i = 0; i < sizeof numeric / sizeof numeric[0]; i++)
            if (cc == numeric[i][0]) return numeric[i][1];
        return 0;
    }
    static const UINT masks[][6] = { /* bit count, r, g, b, a masks, format */
        { 32, 0xff, 0xff00, 0xff0000, 0xff000000, F_R8G8B8A8_UNORM },
        { 32, 0xff0000, 0xff00, 0xff, 0xff000000, F_B8G8R8A8_UNORM },
        { 32, 0xff0000, 0xff00, 0xff, 0, F_B8G8R8X8_UNORM },
        { 32, 0x3ff, 0xffc00, 0x3ff00000, 0xc0000000, F_R10G10B10A2_UNORM },
        { 32, 0xffff, 0xffff0000, 0, 0, F_R16G16_UNORM },
        { 32, 0xffffffff, 0, 0, 0, F_R32_FLOAT },
        { 16, 0x7c00, 0x3e0, 0x1f, 0x8000, F_B5G5R5A1_UNORM },
        { 16, 0xf800, 0x7e0, 0x1f, 0, F_B5G6R5_UNORM },
        { 16, 0xf00, 0xf0, 0xf, 0xf000, F_B4G4R4A4_UNORM },
        { 16, 0xffff, 0, 0, 0, F_R16_UNORM },
        { 16, 0xff, 0, 0, 0xff00, F_R8G8_UNORM },
        { 8, 0xff, 0, 0, 0, F_R8_UNORM },
        { 8, 0, 0, 0, 0xff, F_A8_UNORM },
    };
    for (size_t i = 0; i < sizeof masks / sizeof masks[0]; i++)
        if (bits == masks[i][0] && r == masks[i][1] && g == masks[i][2] && b == masks[i][3] && a == masks[i][4])
            return masks[i][5];
    return 0;
}

/* "DDS ", DDS_HEADER (124 bytes) and, for the FourCC "DX10", DDS_HEADER_DXT10 (20 bytes). */
static HRESULT read_dds(const uint8_t *d, size_t n, Image *img)
{
    if (n < 128 || memcmp(d, "DDS ", 4) != 0 || rd32le(d + 4) != 124 || rd32le(d + 76) != 32) return E_INVALID_DATA;
    const uint8_t *h = d + 4, *pf = h + 72;
    UINT flags = rd32le(h + 4), caps2 = rd32le(h + 108);
    img->height = rd32le(h + 8);
    img->width = rd32le(h + 12);
    img->depth = (flags & 0x800000) ? rd32le(h + 20) : 1; /* DDSD_DEPTH */
    img->mips = (flags & 0x20000) ? rd32le(h + 24) : 1;   /* DDSD_MIPMAPCOUNT */
    img->arraySize = 1;
    if ((rd32le(pf + 4) & 0x4) && rd32le(pf + 8) == four_cc("DX10")) {
        if (n < 148) return E_INVALID_DATA;
        const uint8_t *x = d + 128;
        UINT dim = rd32le(x + 4);
        img->format = rd32le(x);
        img->arraySize = rd32le(x + 12);
        if (dim < 2 || dim > 4 || img->arraySize == 0) return E_INVALID_DATA;
        img->dim = (int)dim - 1;
        if (dim == 3 && (rd32le(x + 8) & D3D11_RESOURCE_MISC_TEXTURECUBE)) {
            img->misc = D3D11_RESOURCE_MISC_TEXTURECUBE;
            img->arraySize *= 6;
        }
        if (img->dim == 1) img->height = 1;
        if (img->dim != 3) img->depth = 1;
    } else {
        img->format = dds_legacy_format(pf);
        if (caps2 & 0x200000) { /* DDSCAPS2_VOLUME */
            img->dim = 3;
        } else {
            img->dim = 2;
            img->depth = 1;
            if (caps2 & 0x200) { /* DDSCAPS2_CUBEMAP: DirectXTex reads only complete cube maps */
                if ((caps2 & 0xfc00) != 0xfc00) return E_NOT_SUPPORTED;
                img->misc = D3D11_RESOURCE_MISC_TEXTURECUBE;
                img->arraySize = 6;
            }
        }
    }
    if (img->format == 0 || img->format >= F_END) return E_NOT_SUPPORTED;
    return S_OK;
}

static UINT full_mip_chain(UINT w, UINT h, UINT d)
{
    UINT m = w > h ? w : h, levels = 1;
    if (d > m) m = d;
    while (m > 1) { m >>= 1; levels++; }
    return levels;
}

/* A texture of the header's description on the device (no initial data), handed out with its one reference. */
static HRESULT create_texture(void *device, const Image *img, const LoadOptions *options, void **resource)
{
    UINT mips = img->mips > 1 ? img->mips : 1;
    /* an image without a chain of its own gets the one the options ask for: 0 is the full chain */
    if (mips == 1 && options && options->mipLevels != 1)
        mips = options->mipLevels > 0 ? (UINT)options->mipLevels : full_mip_chain(img->width, img->height, img->depth);
    if (img->dim == 1) {
        Texture1DDesc desc = { img->width, mips, img->arraySize, img->format, D3D11_USAGE_DEFAULT,
                               D3D11_BIND_SHADER_RESOURCE, 0, img->misc };
        return ((CreateTexture)SLOT(device, DEV_CREATE_TEXTURE1D))(device, &desc, NULL, resource);
    }
    if (img->dim == 3) {
        Texture3DDesc desc = { img->width, img->height, img->depth, mips, img->format, D3D11_USAGE_DEFAULT,
                               D3D11_BIND_SHADER_RESOURCE, 0, img->misc };
        return ((CreateTexture)SLOT(device, DEV_CREATE_TEXTURE3D))(device, &desc, NULL, resource);
    }
    Texture2DDesc desc = { img->width, img->height, mips, img->arraySize, img->format, 1, 0, D3D11_USAGE_DEFAULT,
                           D3D11_BIND_SHADER_RESOURCE, 0, img->misc };
    return ((CreateTexture)SLOT(device, DEV_CREATE_TEXTURE2D))(device, &desc, NULL, resource);
}

int img_load_from_memory(void *device, void *context, const void *data, int size, LoadOptions *options, void **resource)
{
    (void)context;
    if (resource) *resource = NULL;
    if (!device || !data || !resource || size <= 0) return E_INVALIDARG;
    const uint8_t *d = (const uint8_t *)data;
    size_t n = (size_t)size;
    Image img = { .height = 1, .depth = 1, .arraySize = 1 };
    HRESULT hr = n >= 4 && memcmp(d, "DDS ", 4) == 0 ? read_dds(d, n, &img)
               : n >= 8 && d[0] == 0x89 && d[1] == 'P' ? read_png(d, n, &img)
               : n >= 3 && d[0] == 0xff && d[1] == 0xd8 && d[2] == 0xff ? read_jpeg(d, n, &img)
               : E_INVALID_DATA;
    if (hr < 0) return hr;
    if (img.width == 0 || img.height == 0 || img.depth == 0) return E_INVALID_DATA;
    return create_texture(device, &img, options, resource);
}

/* The path comes as UTF-16 (CharSet.Unicode); fopen wants UTF-8. */
static char *utf8_path(const uint16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *s = (char *)malloc(4 * n + 1), *o = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xd800 && c < 0xdc00 && i + 1 < n && w[i + 1] >= 0xdc00 && w[i + 1] < 0xe000)
            c = 0x10000 + ((c - 0xd800) << 10) + (w[++i] - 0xdc00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = (char)(0xc0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3f)); }
        else if (c < 0x10000) { *o++ = (char)(0xe0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3f)); *o++ = (char)(0x80 | (c & 0x3f)); }
        else { *o++ = (char)(0xf0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3f)); *o++ = (char)(0x80 | (c >> 6 & 0x3f)); *o++ = (char)(0x80 | (c & 0x3f)); }
    }
    *o = 0;
    return s;
}

int img_load_from_file(void *device, void *context, const uint16_t *path, LoadOptions *options, void **resource)
{
    if (resource) *resource = NULL;
    if (!path) return E_INVALIDARG;
    char *p = utf8_path(path);
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f) return E_FILE_NOT_FOUND;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    HRESULT hr = E_INVALID_DATA;
    uint8_t *data = size > 0 && size <= 0x7fffffff ? (uint8_t *)malloc((size_t)size) : NULL;
    if (data && fread(data, 1, (size_t)size, f) == (size_t)size)
        hr = img_load_from_memory(device, context, data, (int)size, options, resource);
    free(data);
    fclose(f);
    return hr;
}
