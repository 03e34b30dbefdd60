/* NvFlexReleaseD3D_x64: a plain stand-in for the Flex GPU physics solver that FlexImports declares; it simulates
 * nothing. The library, solvers and buffers are handles; a buffer (allocated, or registered over a Direct3D buffer)
 * is host memory of elementCount * stride bytes that Map hands out while the buffer lives. A solver keeps the
 * particle data set into it (positions, rest positions, velocities, phases, normals, active indices and count,
 * parameters, rigid poses) and its getters copy that back, so after an update the particles are where they were
 * put. Meshes keep the bounds they were given. Everything else succeeds doing nothing. BOOLs are 32-bit ints and
 * structs are laid out as the C# declares them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int32_t deviceIndex;
    int32_t enableExtensions;
    void *renderDevice;
    void *renderContext;
    void *computeContext;
    int32_t runOnRenderContext;
    int32_t computeType;
} FlexInitDesc;

typedef struct {
    int32_t featureMode;
    int32_t maxParticles;
    int32_t maxDiffuseParticles;
    int32_t maxNeighborsPerParticle;
    int32_t maxContactsPerParticle;
} SolverDesc;

typedef struct {
    int32_t srcOffset;
    int32_t dstOffset;
    int32_t elementCount;
} CopyDesc;

typedef struct {
    int32_t numIterations;
    float gravity[3];
    float radius, solidRestDistance, fluidRestDistance;
    float dynamicFriction, staticFriction, particleFriction;
    float restitution, adhesion, sleepThreshold, maxSpeed, maxAcceleration, shockPropagation, dissipation, damping;
    float wind[3];
    float drag, lift, cohesion, surfaceTension, viscosity, vorticityConfinement;
    float anisotropyScale, anisotropyMin, anisotropyMax, smoothing, solidPressure, freeSurfaceDrag, buoyancy;
    float diffuseThreshold, diffuseBuoyancy, diffuseDrag;
    int32_t diffuseBallistic;
    float diffuseLifetime, collisionDistance, particleCollisionMargin, shapeCollisionMargin;
    float planes[8][4];
    int32_t numPlanes;
    int32_t relaxationMode;
    float relaxationFactor;
} FlexParams;
_Static_assert(sizeof(FlexParams) == 308, "FlexParams as the C# lays it out");

/* TriangleMeshId, ConvexMeshId and DistanceFieldId: a struct holding one uint, passed and returned by value. */
typedef struct { uint32_t id; } MeshId;

typedef struct {
    int used;
    float lower[3], upper[3];
} Mesh;

typedef struct {
    FlexInitDesc desc;
    Mesh *meshes; /* by id - 1, for triangle meshes, convex meshes and distance fields alike */
    uint32_t mesh_count;
} Library;

typedef struct {
    uint8_t *data;
    int32_t count, stride;
} Buffer;

/* One per-particle array of a solver: capacity elements of size bytes. */
typedef struct {
    uint8_t *data;
    int32_t size;
} Array;

typedef struct {
    Library *library;
    SolverDesc desc;
    FlexParams params;
    Array particles, rest, velocities, phases, normals, active;
    int32_t active_count;
    Array rotations, translations; /* rigid poses, grown to the rigid count */
    int32_t rigid_count;
} Solver;

/* ---- library ---- */

void *NvFlexInit(int32_t version, void *errorCallback, FlexInitDesc *desc)
{
    Library *lib = calloc(1, sizeof(Library));
    if (lib && desc)
        lib->desc = *desc;
    return lib;
}

void NvFlexShutdown(Library *lib)
{
    if (lib)
        free(lib->meshes);
    free(lib);
}

/* ---- buffers ---- */

void *NvFlexAllocBuffer(Library *lib, int32_t elementCount, int32_t stride, int32_t type)
{
    if (elementCount < 0 || stride < 0)
        return NULL;
    Buffer *b = calloc(1, sizeof(Buffer));
    if (!b)
        return NULL;
    b->data = calloc((size_t)elementCount * stride + 1, 1);
    if (!b->data) {
        free(b);
        return NULL;
    }
    b->count = elementCount;
    b->stride = stride;
    return b;
}

void *NvFlexFreeBuffer(Buffer *b)
{
    if (b) {
        free(b->data);
        free(b);
    }
    return NULL;
}

void *NvFlexMap(Buffer *b, int32_t flags)
{
    return b ? b->data : NULL;
}

void NvFlexUnmap(Buffer *b)
{
}

/* A Direct3D buffer registered with Flex: host memory of its size stands in for the GPU memory. */
void *NvFlexRegisterD3DBuffer(Library *lib, void *d3dBuffer, int32_t elementCount, int32_t stride)
{
    return NvFlexAllocBuffer(lib, elementCount, stride, 1);
}

void NvFlexUnregisterD3DBuffer(Buffer *b)
{
    NvFlexFreeBuffer(b);
}

/* ---- solver ---- */

static int array_init(Array *a, int32_t capacity, int32_t size)
{
    a->size = size;
    a->data = calloc((size_t)capacity + 1, size);
    return a->data != NULL;
}

int32_t NvFlexDestroySolver(Solver *s)
{
    if (!s)
        return 0;
    free(s->particles.data);
    free(s->rest.data);
    free(s->velocities.data);
    free(s->phases.data);
    free(s->normals.data);
    free(s->active.data);
    free(s->rotations.data);
    free(s->translations.data);
    free(s);
    return 0;
}

void *NvFlexCreateSolver(Library *lib, SolverDesc *desc)
{
    Solver *s = calloc(1, sizeof(Solver));
    if (!s || !desc || desc->maxParticles < 0) {
        free(s);
        return NULL;
    }
    s->library = lib;
    s->desc = *desc;
    int32_t n = desc->maxParticles;
    if (!array_init(&s->particles, n, 16) || !array_init(&s->rest, n, 16) || !array_init(&s->velocities, n, 12) ||
        !array_init(&s->phases, n, 4) || !array_init(&s->normals, n, 16) || !array_init(&s->active, n, 4)) {
        NvFlexDestroySolver(s);
        return NULL;
    }
    s->rotations.size = 16;
    s->translations.size = 12;
    return s;
}

void NvFlexUpdateSolver(Solver *s, float dt, int32_t substeps, int32_t enableTimers)
{
}

void NvFlexSetParams(Solver *s, const FlexParams *p)
{
    if (s && p)
        s->params = *p;
}

void NvFlexGetParams(Solver *s, FlexParams *p)
{
    if (s && p)
        *p = s->params;
}

/* The copy region: elements [src, src + n) of the source to [dst, dst + n) of the destination. Without a
 * description the whole solver capacity is meant. Both sides are clamped to what they hold. */
static void copy(uint8_t *to, int64_t to_count, const uint8_t *from, int64_t from_count, int32_t size,
                 const CopyDesc *d, int32_t max)
{
    int64_t src = d ? d->srcOffset : 0, dst = d ? d->dstOffset : 0, n = d ? d->elementCount : max;
    if (src < 0 || dst < 0 || n <= 0)
        return;
    if (n > from_count - src)
        n = from_count - src;
    if (n > to_count - dst)
        n = to_count - dst;
    if (n > 0)
        memmove(to + dst * size, from + src * size, n * size);
}

static int64_t elements(const Buffer *b, int32_t size)
{
    return size ? (int64_t)b->count * b->stride / size : 0;
}

/* Buffer to solver array. */
static void set_array(Solver *s, Array *a, const Buffer *b, const CopyDesc *d)
{
    if (s && b)
        copy(a->data, s->desc.maxParticles, b->data, elements(b, a->size), a->size, d, s->desc.maxParticles);
}

/* Solver array to buffer. */
static void get_array(Solver *s, const Array *a, Buffer *b, const CopyDesc *d)
{
    if (s && b)
        copy(b->data, elements(b, a->size), a->data, s->desc.maxParticles, a->size, d, s->desc.maxParticles);
}

void NvFlexSetActive(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->active, b, d); }
void NvFlexGetActive(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->active, b, d); }
void NvFlexSetParticles(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->particles, b, d); }
void NvFlexGetParticles(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->particles, b, d); }
/* Nothing moves, so the smoothed positions are the positions. */
void NvFlexGetSmoothParticles(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->particles, b, d); }
void NvFlexSetRestParticles(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->rest, b, d); }
void NvFlexSetVelocities(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->velocities, b, d); }
void NvFlexGetVelocities(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->velocities, b, d); }
void NvFlexSetPhases(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->phases, b, d); }
void NvFlexGetPhases(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->phases, b, d); }
void NvFlexSetNormals(Solver *s, Buffer *b, const CopyDesc *d) { if (s) set_array(s, &s->normals, b, d); }
void NvFlexGetNormals(Solver *s, Buffer *b, const CopyDesc *d) { if (s) get_array(s, &s->normals, b, d); }

void NvFlexSetActiveCount(Solver *s, int32_t n)
{
    if (s)
        s->active_count = n < 0 ? 0 : n > s->desc.maxParticles ? s->desc.maxParticles : n;
}

int32_t NvFlexGetActiveCount(Solver *s)
{
    return s ? s->active_count : 0;
}

/* Rigid poses: rotations (quaternions) and translations as set, read back unchanged. A null buffer leaves its part
 * as it was. */
void NvFlexSetRigids(Solver *s, Buffer *offsets, Buffer *indices, Buffer *restPositions, Buffer *restNormals,
                     Buffer *stiffness, Buffer *thresholds, Buffer *creeps, Buffer *rotations, Buffer *translations,
                     int32_t numRigids, int32_t numIndices)
{
    if (!s || numRigids < 0)
        return;
    if (numRigids > s->rigid_count) {
        uint8_t *r = realloc(s->rotations.data, (size_t)numRigids * 16);
        if (r)
            s->rotations.data = r;
        uint8_t *t = realloc(s->translations.data, (size_t)numRigids * 12);
        if (t)
            s->translations.data = t;
        if (!r || !t)
            return;
        memset(r + (size_t)s->rigid_count * 16, 0, (size_t)(numRigids - s->rigid_count) * 16);
        memset(t + (size_t)s->rigid_count * 12, 0, (size_t)(numRigids - s->rigid_count) * 12);
    }
    s->rigid_count = numRigids;
    CopyDesc all = { 0, 0, numRigids };
    if (rotations)
        copy(s->rotations.data, numRigids, rotations->data, elements(rotations, 16), 16, &all, numRigids);
    if (translations)
        copy(s->translations.data, numRigids, translations->data, elements(translations, 12), 12, &all, numRigids);
}

void NvFlexGetRigids(Solver *s, Buffer *offsets, Buffer *indices, Buffer *restPositions, Buffer *restNormals,
                     Buffer *stiffness, Buffer *thresholds, Buffer *creeps, Buffer *rotations, Buffer *translations)
{
    if (!s)
        return;
    CopyDesc all = { 0, 0, s->rigid_count };
    if (rotations)
        copy(rotations->data, elements(rotations, 16), s->rotations.data, s->rigid_count, 16, &all, s->rigid_count);
    if (translations)
        copy(translations->data, elements(translations, 12), s->translations.data, s->rigid_count, 12, &all,
             s->rigid_count);
}

/* The solver's other inputs are taken and ignored; its other outputs are left as the buffers hold them. */
void NvFlexGetDensities(Solver *s, Buffer *densities, const CopyDesc *d) {}
void NvFlexGetAnisotropy(Solver *s, Buffer *q1, Buffer *q2, Buffer *q3, const CopyDesc *d) {}
void NvFlexSetSprings(Solver *s, Buffer *indices, Buffer *restLengths, Buffer *stiffness, int32_t n) {}
void NvFlexGetSprings(Solver *s, Buffer *indices, Buffer *restLengths, Buffer *stiffness, int32_t n) {}
void NvFlexSetDynamicTriangles(Solver *s, Buffer *indices, Buffer *normals, int32_t numTris) {}
void NvFlexGetDynamicTriangles(Solver *s, Buffer *indices, Buffer *normals, int32_t numTris) {}
void NvFlexSetInflatables(Solver *s, Buffer *startTris, Buffer *numTris, Buffer *restVolumes, Buffer *overPressures,
                          Buffer *constraintScales, int32_t numInflatables) {}
void NvFlexSetShapes(Solver *s, Buffer *geometry, Buffer *positions, Buffer *rotations, Buffer *prevPositions,
                     Buffer *prevRotations, Buffer *flags, int32_t numShapes) {}
void NvFlexGetContacts(Solver *s, Buffer *planes, Buffer *velocities, Buffer *indices, Buffer *counts) {}
void NvFlexGetNeighbors(Solver *s, Buffer *neighbors, Buffer *counts, Buffer *apiToInternal, Buffer *internalToApi) {}

/* No diffuse particles are ever made. */
int32_t NvFlexGetDiffuseParticles(Solver *s, Buffer *positions, Buffer *velocities, Buffer *count)
{
    return 0;
}

/* ---- meshes and distance fields: ids with the bounds they were given ---- */

static MeshId mesh_create(Library *lib)
{
    MeshId id = { 0 };
    if (!lib)
        return id;
    uint32_t i = 0;
    while (i < lib->mesh_count && lib->meshes[i].used)
        i++;
    if (i == lib->mesh_count) {
        Mesh *grown = realloc(lib->meshes, sizeof(Mesh) * (lib->mesh_count + 1));
        if (!grown)
            return id;
        lib->meshes = grown;
        lib->mesh_count++;
    }
    memset(&lib->meshes[i], 0, sizeof(Mesh));
    lib->meshes[i].used = 1;
    id.id = i + 1;
    return id;
}

static Mesh *mesh_find(Library *lib, MeshId id)
{
    if (!lib || id.id == 0 || id.id > lib->mesh_count || !lib->meshes[id.id - 1].used)
        return NULL;
    return &lib->meshes[id.id - 1];
}

static void mesh_destroy(Library *lib, MeshId id)
{
    Mesh *m = mesh_find(lib, id);
    if (m)
        m->used = 0;
}

static void mesh_set_bounds(Library *lib, MeshId id, const float *lower, const float *upper)
{
    Mesh *m = mesh_find(lib, id);
    if (m && lower && upper) {
        memcpy(m->lower, lower, sizeof m->lower);
        memcpy(m->upper, upper, sizeof m->upper);
    }
}

static void mesh_get_bounds(Library *lib, MeshId id, float *lower, float *upper)
{
    Mesh *m = mesh_find(lib, id);
    if (lower)
        memcpy(lower, m ? m->lower : (float[3]){ 0 }, 3 * sizeof(float));
    if (upper)
        memcpy(upper, m ? m->upper : (float[3]){ 0 }, 3 * sizeof(float));
}

MeshId NvFlexCreateTriangleMesh(Library *lib) { return mesh_create(lib); }
void NvFlexDestroyTriangleMesh(Library *lib, MeshId id) { mesh_destroy(lib, id); }

void NvFlexUpdateTriangleMesh(Library *lib, MeshId id, Buffer *vertices, Buffer *indices, int32_t numVertices,
                              int32_t numTriangles, const float *lower, const float *upper)
{
    mesh_set_bounds(lib, id, lower, upper);
}

void NvFlexGetTriangleMeshBounds(Library *lib, MeshId id, float *lower, float *upper)
{
    mesh_get_bounds(lib, id, lower, upper);
}

MeshId NvFlexCreateConvexMesh(Library *lib) { return mesh_create(lib); }
void NvFlexDestroyConvexMesh(Library *lib, MeshId id) { mesh_destroy(lib, id); }

void NvFlexUpdateConvexMesh(Library *lib, MeshId id, Buffer *planes, int32_t numPlanes, const float *lower,
                            const float *upper)
{
    mesh_set_bounds(lib, id, lower, upper);
}

void NvFlexGetConvexMeshBounds(Library *lib, MeshId id, float *lower, float *upper)
{
    mesh_get_bounds(lib, id, lower, upper);
}

MeshId NvFlexCreateDistanceField(Library *lib) { return mesh_create(lib); }
void NvFlexDestroyDistanceField(Library *lib, MeshId id) { mesh_destroy(lib, id); }
void NvFlexUpdateDistanceField(Library *lib, MeshId id, int32_t dimx, int32_t dimy, int32_t dimz, Buffer *field) {}
