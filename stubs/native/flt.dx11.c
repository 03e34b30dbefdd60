/* Stand-in for the player's own native Direct3D 11 helper (flt.dx11.dll): the batched binding calls
 * (resource tables, geometry views), constant buffer writes through Map/Unmap and input layout creation. It talks to
 * the device and the context only through their COM vtables (the standard ID3D11Device / ID3D11DeviceContext slots),
 * so over the stand-in device it binds and draws nothing. Compiled effects (flt_fx11_*): data that starts with a
 * compiled effect's tag makes an effect of one technique holding one pass, with no variable and no annotation, whose
 * names are empty and whose pass applies nothing; other data is an error result, as the real call answers. */
#include "com.h"

typedef uint32_t UINT;

/* ID3D11Device and ID3D11DeviceContext slots */
enum { DEV_CREATE_INPUT_LAYOUT = 11 };
enum {
    CTX_MAP = 14, CTX_UNMAP = 15, CTX_IA_SET_INPUT_LAYOUT = 17, CTX_IA_SET_VERTEX_BUFFERS = 18,
    CTX_IA_SET_INDEX_BUFFER = 19, CTX_IA_SET_PRIMITIVE_TOPOLOGY = 24, CTX_CS_SET_UNORDERED_ACCESS_VIEWS = 68
};

#define SLOT(obj, n) ((*(void ***)(obj))[n])

enum { D3D11_MAP_WRITE_DISCARD = 4 };
enum { DXGI_FORMAT_R32_UINT = 42, DXGI_FORMAT_R16_UINT = 57 };
enum { SLOT_COUNT = 128 }; /* D3D11_COMMONSHADER_INPUT_RESOURCE_SLOT_COUNT, the most any stage binds at once */

typedef struct { void *pData; UINT RowPitch, DepthPitch; } D3D11_MAPPED_SUBRESOURCE;

/* ResourceBindingStageFlags */
enum { STAGE_VERTEX = 1, STAGE_HULL = 2, STAGE_DOMAIN = 4, STAGE_GEOMETRY = 8, STAGE_PIXEL = 16, STAGE_COMPUTE = 32 };

/* The C# structs, field for field (sequential layout, 64-bit pointers). */
typedef struct {
    int32_t BeginSlot;
    int32_t Count;
    void **Resources;
    int32_t Flags;
} ResourceBindingEntry;

typedef struct {
    int32_t BeginSlot;
    int32_t Count;
    void **Resources;
    int32_t *InitialCount;
} WriteViewBindingEntry;

typedef struct {
    int32_t ShaderViewLocation, ShaderViewEntryCount;
    int32_t CBufferLocation, CBufferEntryCount;
    int32_t SamplerLocation, SamplerEntryCount;
    int32_t totalElementCount;
    ResourceBindingEntry *Bindings;
    int32_t uav_count;
    WriteViewBindingEntry *WriteViewBindings;
} ResourceBindingTable;

typedef struct {
    int32_t Topology;
    int32_t VertexBufferCount;
    void *VertexBuffers[8];
    int32_t Strides[8];
    void *IndexBuffer;
    int32_t Index_Small_Format; /* 1: 16-bit indices, 0: 32-bit */
} GeometryView;

/* Each stage's SetShaderResources, SetSamplers and SetConstantBuffers slots in ID3D11DeviceContext. */
typedef struct { int stage, views, samplers, cbuffers; } StageSlots;
static const StageSlots stages[] = {
    { STAGE_VERTEX, 25, 26, 7 },
    { STAGE_HULL, 59, 61, 62 },
    { STAGE_DOMAIN, 63, 65, 66 },
    { STAGE_GEOMETRY, 31, 32, 22 },
    { STAGE_PIXEL, 8, 10, 16 },
    { STAGE_COMPUTE, 67, 70, 71 },
};

typedef void (*SetArray)(void *ctx, UINT start, UINT count, void *const *items);

static void *const null_items[SLOT_COUNT];

/* Binds (or, with unbind set, clears) `count` entries of one kind (0 views, 1 constant buffers, 2 samplers) through
 * each stage that their flags name. */
static void bind_entries(void *ctx, const ResourceBindingEntry *entries, int count, int kind, int unbind)
{
    for (int e = 0; e < count; e++) {
        const ResourceBindingEntry *b = &entries[e];
        UINT n = b->Count < 0 ? 0 : b->Count > SLOT_COUNT ? SLOT_COUNT : (UINT)b->Count;
        if (n == 0) continue;
        for (size_t s = 0; s < sizeof stages / sizeof stages[0]; s++) {
            if (!(b->Flags & stages[s].stage)) continue;
            int slot = kind == 0 ? stages[s].views : kind == 1 ? stages[s].cbuffers : stages[s].samplers;
            ((SetArray)SLOT(ctx, slot))(ctx, (UINT)b->BeginSlot, n, unbind ? null_items : b->Resources);
        }
    }
}

static void bind_table(void *ctx, const ResourceBindingTable *t, int unbind)
{
    static const UINT keep_counts[SLOT_COUNT] = { 0 };
    if (!ctx || !t || !t->Bindings) return;
    bind_entries(ctx, t->Bindings + t->ShaderViewLocation, t->ShaderViewEntryCount, 0, unbind);
    bind_entries(ctx, t->Bindings + t->CBufferLocation, t->CBufferEntryCount, 1, unbind);
    bind_entries(ctx, t->Bindings + t->SamplerLocation, t->SamplerEntryCount, 2, unbind);
    for (int u = 0; t->WriteViewBindings && u < t->uav_count; u++) {
        const WriteViewBindingEntry *w = &t->WriteViewBindings[u];
        UINT n = w->Count < 0 ? 0 : w->Count > SLOT_COUNT ? SLOT_COUNT : (UINT)w->Count;
        if (n == 0) continue;
        ((void (*)(void *, UINT, UINT, void *const *, const UINT *))SLOT(ctx, CTX_CS_SET_UNORDERED_ACCESS_VIEWS))(
            ctx, (UINT)w->BeginSlot, n, unbind ? null_items : w->Resources,
            unbind ? keep_counts : (const UINT *)w->InitialCount);
    }
}

void flt_dx11_attach_resource_table(void *context, ResourceBindingTable *table) { bind_table(context, table, 0); }

void flt_dx11_detach_resource_table(void *context, ResourceBindingTable *table) { bind_table(context, table, 1); }

void flt_dx11_attach_geometry_view(void *context, GeometryView *view)
{
    static const UINT offsets[8] = { 0 };
    if (!context || !view) return;
    UINT n = view->VertexBufferCount < 0 ? 0 : view->VertexBufferCount > 8 ? 8 : (UINT)view->VertexBufferCount;
    ((void (*)(void *, int32_t))SLOT(context, CTX_IA_SET_PRIMITIVE_TOPOLOGY))(context, view->Topology);
    ((void (*)(void *, UINT, UINT, void *const *, const UINT *, const UINT *))SLOT(context, CTX_IA_SET_VERTEX_BUFFERS))(
        context, 0, n, view->VertexBuffers, (const UINT *)view->Strides, offsets);
    ((void (*)(void *, void *, UINT, UINT))SLOT(context, CTX_IA_SET_INDEX_BUFFER))(
        context, view->IndexBuffer, view->Index_Small_Format ? DXGI_FORMAT_R16_UINT : DXGI_FORMAT_R32_UINT, 0);
}

/* Maps subresource 0 of a dynamic buffer with WRITE_DISCARD; NULL when the map fails. */
void *flt_dx11_map_cbuffer_data(void *context, void *buffer)
{
    D3D11_MAPPED_SUBRESOURCE mapped = { 0 };
    if (!context || !buffer) return NULL;
    HRESULT hr = ((HRESULT(*)(void *, void *, UINT, int, UINT, D3D11_MAPPED_SUBRESOURCE *))SLOT(context, CTX_MAP))(
        context, buffer, 0, D3D11_MAP_WRITE_DISCARD, 0, &mapped);
    return hr < 0 ? NULL : mapped.pData;
}

void flt_dx11_unmap_cbuffer_data(void *context, void *buffer)
{
    if (!context || !buffer) return;
    ((void (*)(void *, void *, UINT))SLOT(context, CTX_UNMAP))(context, buffer, 0);
}

void flt_dx11_write_cbuffer_data(void *context, void *buffer, const void *data, int length)
{
    void *p = flt_dx11_map_cbuffer_data(context, buffer);
    if (!p) return;
    if (data && length > 0) memcpy(p, data, (size_t)length);
    flt_dx11_unmap_cbuffer_data(context, buffer);
}

/* ID3D11Device::CreateInputLayout; its result is the answer. */
HRESULT flt_dx11_try_create_input_layout(void *device, const void *elements, int numElements, const void *byteCode,
                                         int bytecodeSize, void **result)
{
    if (result) *result = NULL;
    if (!device || !result) return E_POINTER;
    return ((HRESULT(*)(void *, const void *, UINT, const void *, size_t, void **))SLOT(device, DEV_CREATE_INPUT_LAYOUT))(
        device, elements, (UINT)numElements, byteCode, (size_t)bytecodeSize, result);
}

/* The first dword of a compiled effect (fx_4_0, fx_4_1, fx_5_0). */
static int is_effect_binary(const uint8_t *data, size_t size)
{
    if (!data || size < 4) return 0;
    uint32_t tag = (uint32_t)data[0] | (uint32_t)data[1] << 8 | (uint32_t)data[2] << 16 | (uint32_t)data[3] << 24;
    return tag == 0xFEFF1001 || tag == 0xFEFF1011 || tag == 0xFEFF2001;
}

/* The effect that is handed out: its technique and pass are handles into it. The stand-in reads no more of the data
 * than its tag, so the pass has no input signature and is not a compute pass. */
typedef struct { int32_t is_compute; } Fx11Pass;
typedef struct { Fx11Pass pass; } Fx11Technique;
typedef struct { Fx11Technique technique; } Fx11Effect;

static const char empty_name[] = "";

HRESULT flt_fx11_create_effect(const void *data, int size, int flags, void *device, void **effect)
{
    (void)flags;
    (void)device;
    if (effect) *effect = NULL;
    if (!is_effect_binary((const uint8_t *)data, size < 0 ? 0 : (size_t)size)) return E_FAIL;
    if (!effect) return E_POINTER;
    *effect = calloc(1, sizeof(Fx11Effect));
    return *effect ? S_OK : E_OUTOFMEMORY;
}

void flt_fx11_release_effect(void *effect) { free(effect); }

int flt_fx11_get_techniques_count(void *effect) { return effect ? 1 : 0; }

int flt_fx11_get_variables_count(void *effect) { (void)effect; return 0; }

int flt_fx11_get_pass_count(void *technique) { return technique ? 1 : 0; }

void *flt_fx11_get_variable_by_index(void *effect, int index) { (void)effect; (void)index; return NULL; }

void *flt_fx11_get_technique_by_index(void *effect, int index)
{
    return effect && index == 0 ? &((Fx11Effect *)effect)->technique : NULL;
}

void *flt_fx11_get_pass_by_index(void *technique, int index)
{
    return technique && index == 0 ? &((Fx11Technique *)technique)->pass : NULL;
}

int flt_fx11_get_pass_annotation_count(void *pass) { (void)pass; return 0; }

void *flt_fx11_get_pass_annotation_by_index(void *pass, int index) { (void)pass; (void)index; return NULL; }

const char *flt_fx11_get_technique_name(void *technique) { (void)technique; return empty_name; }

const char *flt_fx11_get_pass_name(void *pass) { (void)pass; return empty_name; }

int flt_fx11_get_pass_signature_size(void *pass) { (void)pass; return 0; }

void flt_fx11_copy_signature_data(void *pass, uint8_t *data) { (void)pass; (void)data; }

int flt_fx11_pass_is_compute(void *pass) { return pass ? ((Fx11Pass *)pass)->is_compute : 0; }

void flt_fx11_pass_apply(void *pass, void *context) { (void)pass; (void)context; }

/* Variables: the effect has none, so these are reached for no variable of it; names are empty, there is no annotation,
 * and every read and write is an error result. */
const char *flt_fx11_get_variable_name(void *variable) { (void)variable; return empty_name; }

const char *flt_fx11_get_variable_semantic(void *variable) { (void)variable; return empty_name; }

const char *flt_fx11_get_variable_typename(void *variable) { (void)variable; return empty_name; }

int flt_fx11_get_variable_annotation_count(void *variable) { (void)variable; return 0; }

void *flt_fx11_get_variable_annotation_by_index(void *variable, int index) { (void)variable; (void)index; return NULL; }

HRESULT flt_fx11_variable_try_get_bool(void *variable, int32_t *result) { (void)variable; *result = 0; return E_FAIL; }

HRESULT flt_fx11_variable_try_get_int(void *variable, int32_t *result) { (void)variable; *result = 0; return E_FAIL; }

HRESULT flt_fx11_variable_try_get_uint(void *variable, uint32_t *result) { (void)variable; *result = 0; return E_FAIL; }

HRESULT flt_fx11_variable_try_get_float(void *variable, float *result) { (void)variable; *result = 0; return E_FAIL; }

HRESULT flt_fx11_variable_try_get_string(void *variable, const char **result)
{
    (void)variable;
    *result = NULL;
    return E_FAIL;
}

/* Four floats. */
HRESULT flt_fx11_variable_try_get_float_vector(void *variable, float *result)
{
    (void)variable;
    memset(result, 0, 4 * sizeof(float));
    return E_FAIL;
}

/* Sixteen floats. */
HRESULT flt_fx11_variable_try_get_matrix(void *variable, float *result)
{
    (void)variable;
    memset(result, 0, 16 * sizeof(float));
    return E_FAIL;
}

HRESULT flt_fx11_variable_try_set_bool(void *variable, int32_t value) { (void)variable; (void)value; return E_FAIL; }

HRESULT flt_fx11_variable_try_set_int(void *variable, int32_t value) { (void)variable; (void)value; return E_FAIL; }

HRESULT flt_fx11_variable_try_set_uint(void *variable, uint32_t value) { (void)variable; (void)value; return E_FAIL; }

HRESULT flt_fx11_variable_try_set_float(void *variable, float value) { (void)variable; (void)value; return E_FAIL; }

HRESULT flt_fx11_variable_try_set_float_vector(void *variable, const float *value)
{
    (void)variable;
    (void)value;
    return E_FAIL;
}

HRESULT flt_fx11_variable_try_set_matrix(void *variable, const float *value)
{
    (void)variable;
    (void)value;
    return E_FAIL;
}

HRESULT flt_fx11_variable_try_set_sampler(void *variable, void *sampler)
{
    (void)variable;
    (void)sampler;
    return E_FAIL;
}

HRESULT flt_fx11_variable_try_set_shader_view(void *variable, void *view) { (void)variable; (void)view; return E_FAIL; }

HRESULT flt_fx11_variable_try_set_unordered_view(void *variable, void *view)
{
    (void)variable;
    (void)view;
    return E_FAIL;
}
