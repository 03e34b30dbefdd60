/* Shared by the stand-ins in this folder for Windows' renderer (d3d11, dxgi, d2d1, dwrite) and the native libraries
 * over it: the plumbing of a plain COM object. An object is a vtable pointer, a reference count and the interfaces
 * that its vtable answers; an interface whose slots differ from the main one is a "face" (a tear-off embedded in the
 * object, sharing its count). Every slot that a stand-in does not fill answers S_OK and does nothing. */
#ifndef STUB_COM_H
#define STUB_COM_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK ((HRESULT)0)
#define S_FALSE ((HRESULT)1)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)

/* static const GUID name = {...} from the usual 11 numbers */
#define COM_IID(name, a, b, c, d0, d1, d2, d3, d4, d5, d6, d7) \
    static const GUID name = { a, b, c, { d0, d1, d2, d3, d4, d5, d6, d7 } }

COM_IID(IID_IUnknown, 0x00000000, 0x0000, 0x0000, 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46);

/* The vtables are as large as the largest interface that the stand-ins serve (ID3D11DeviceContext4 has 150). */
#define COM_SLOTS 160

typedef struct Com Com;
struct Com {
    void **vtbl;                /* first: the pointer that is handed out is the object (or the face) itself */
    volatile long refs;         /* a face counts on its owner's */
    const GUID *const *iids;    /* what vtbl answers beside IUnknown, NULL-terminated */
    Com *owner;                 /* a face's object; NULL for the object itself */
    Com *faces;                 /* the object's faces, linked through next */
    Com *next;
    void (*destroy)(Com *self); /* frees what the object holds beside itself; may be NULL */
};

static inline Com *com_owner(void *self) { Com *c = (Com *)self; return c->owner ? c->owner : c; }

static inline int com_guid_eq(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static long com_AddRef(void *self) { return __atomic_add_fetch(&com_owner(self)->refs, 1, __ATOMIC_SEQ_CST); }

static long com_Release(void *self)
{
    Com *o = com_owner(self);
    long n = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
    if (n == 0) {
        if (o->destroy) o->destroy(o);
        free(o);
    }
    return n;
}

static int com_answers(Com *c, const GUID *iid)
{
    for (const GUID *const *i = c->iids; i && *i; i++)
        if (com_guid_eq(*i, iid)) return 1;
    return 0;
}

static HRESULT com_QueryInterface(void *self, const GUID *iid, void **out)
{
    Com *o = com_owner(self);
    if (!out) return E_POINTER;
    *out = NULL;
    if (com_guid_eq(iid, &IID_IUnknown) || com_answers(o, iid)) *out = o;
    for (Com *f = o->faces; f && !*out; f = f->next)
        if (com_answers(f, iid)) *out = f;
    if (!*out) return E_NOINTERFACE;
    com_AddRef(o);
    return S_OK;
}

static HRESULT com_nop(void) { return S_OK; }

/* A vtable of COM_SLOTS slots: IUnknown in 0 to 2, the rest answering S_OK; the caller fills its own slots. */
static void **com_vtable(void)
{
    void **v = (void **)malloc(COM_SLOTS * sizeof(void *));
    for (int i = 0; i < COM_SLOTS; i++) v[i] = (void *)com_nop;
    v[0] = (void *)com_QueryInterface;
    v[1] = (void *)com_AddRef;
    v[2] = (void *)com_Release;
    return v;
}

/* A new object of `size` bytes (a struct that starts with Com), zeroed, with one reference. */
static void *com_new(size_t size, void **vtbl, const GUID *const *iids, void (*destroy)(Com *))
{
    Com *c = (Com *)calloc(1, size);
    c->vtbl = vtbl;
    c->refs = 1;
    c->iids = iids;
    c->destroy = destroy;
    return c;
}

/* Joins a face embedded in the object `owner` that answers `iids` through `vtbl`. */
static void com_add_face(void *owner, Com *face, void **vtbl, const GUID *const *iids)
{
    Com *o = (Com *)owner;
    face->vtbl = vtbl;
    face->iids = iids;
    face->owner = o;
    face->next = o->faces;
    o->faces = face;
}

/* Hands `obj` out through an out parameter with a reference of its own, as COM getters do. */
static inline void com_out(void **out, void *obj)
{
    if (obj) com_AddRef(obj);
    if (out) *out = obj;
}

#endif
