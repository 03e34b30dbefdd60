/* DirectXMeshLib_x64: a working replacement for the native mesh maths that MeshProcUtils imports.
 * ComputeNormals: per-vertex normals from the faces' normals, weighted by corner angle (default), by face area or
 * equally, counter-clockwise faces unless the clockwise flag is set. ComputeTangentFrame: per-triangle tangents and
 * bitangents from the texture coordinates' derivatives, summed per vertex, then made orthonormal against the normal.
 * Indices are 32-bit, one triangle per three; vectors are packed floats (Vector3, Vector2); a negative index marks an
 * unused face. Both return 0 (S_OK) or E_INVALIDARG. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

enum { CNORM_WEIGHT_BY_AREA = 0x1, CNORM_WEIGHT_EQUAL = 0x2, CNORM_WIND_CW = 0x4 };

typedef struct { float x, y, z; } V3;
typedef struct { float u, v; } V2;

static V3 v3(float x, float y, float z) { V3 r = { x, y, z }; return r; }
static V3 sub(V3 a, V3 b) { return v3(a.x - b.x, a.y - b.y, a.z - b.z); }
static V3 add(V3 a, V3 b) { return v3(a.x + b.x, a.y + b.y, a.z + b.z); }
static V3 scale(V3 a, float s) { return v3(a.x * s, a.y * s, a.z * s); }
static float dot(V3 a, V3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static float len(V3 a) { return sqrtf(dot(a, a)); }
static V3 cross(V3 a, V3 b) { return v3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

static V3 normalize(V3 a)
{
    float l = len(a);
    return l > 1e-12f ? scale(a, 1.0f / l) : v3(0, 0, 0);
}

/* The angle between two edges leaving a corner. */
static float corner_angle(V3 a, V3 b)
{
    float c = dot(normalize(a), normalize(b));
    return acosf(c < -1.0f ? -1.0f : c > 1.0f ? 1.0f : c);
}

/* Whether face f uses only indices in [0, nVerts); nVerts < 0 only rejects negative ones. */
static int face_ok(const int32_t *idx, int f, int nVerts)
{
    for (int k = 0; k < 3; k++)
        if (idx[3 * f + k] < 0 || (nVerts >= 0 && idx[3 * f + k] >= nVerts))
            return 0;
    return 1;
}

int ComputeNormals(const int32_t *indices, int nFaces, const V3 *positions, int flags, V3 *normals)
{
    if (!indices || !positions || !normals || nFaces < 0)
        return E_INVALIDARG;

    /* The signature has no vertex count: the normals cover every vertex the faces name. */
    int nVerts = 0;
    for (int f = 0; f < nFaces; f++)
        for (int k = 0; k < 3; k++)
            if (indices[3 * f + k] >= nVerts)
                nVerts = indices[3 * f + k] + 1;
    memset(normals, 0, sizeof(V3) * nVerts);

    for (int f = 0; f < nFaces; f++) {
        if (!face_ok(indices, f, -1))
            continue;
        const int32_t *t = indices + 3 * f;
        V3 p[3] = { positions[t[0]], positions[t[1]], positions[t[2]] };
        V3 c = cross(sub(p[1], p[0]), sub(p[2], p[0]));
        if (flags & CNORM_WIND_CW)
            c = scale(c, -1.0f);
        V3 n = normalize(c);
        for (int k = 0; k < 3; k++) {
            float w;
            if (flags & CNORM_WEIGHT_EQUAL)
                w = 1.0f;
            else if (flags & CNORM_WEIGHT_BY_AREA)
                w = 0.5f * len(c);
            else
                w = corner_angle(sub(p[(k + 1) % 3], p[k]), sub(p[(k + 2) % 3], p[k]));
            normals[t[k]] = add(normals[t[k]], scale(n, w));
        }
    }

    for (int i = 0; i < nVerts; i++)
        normals[i] = normalize(normals[i]);
    return S_OK;
}

/* Some unit vector perpendicular to n, for vertices whose texture coordinates give no direction. */
static V3 any_perpendicular(V3 n)
{
    V3 axis = fabsf(n.x) < 0.9f ? v3(1, 0, 0) : v3(0, 1, 0);
    return normalize(sub(axis, scale(n, dot(n, axis))));
}

int ComputeTangentFrame(const int32_t *indices, int nFaces, const V3 *positions, const V3 *normals, const V2 *texcoords,
                        int nVerts, V3 *tangents, V3 *bitangents)
{
    if (!indices || !positions || !normals || !texcoords || (!tangents && !bitangents) || nFaces < 0 || nVerts < 0)
        return E_INVALIDARG;
    for (int f = 0; f < nFaces; f++)
        for (int k = 0; k < 3; k++)
            if (indices[3 * f + k] >= nVerts)
                return E_INVALIDARG;

    V3 *tan = calloc(nVerts ? nVerts : 1, sizeof(V3));
    V3 *bit = calloc(nVerts ? nVerts : 1, sizeof(V3));
    if (!tan || !bit) {
        free(tan);
        free(bit);
        return E_INVALIDARG;
    }

    for (int f = 0; f < nFaces; f++) {
        if (!face_ok(indices, f, nVerts))
            continue;
        const int32_t *t = indices + 3 * f;
        V3 e1 = sub(positions[t[1]], positions[t[0]]), e2 = sub(positions[t[2]], positions[t[0]]);
        float du1 = texcoords[t[1]].u - texcoords[t[0]].u, dv1 = texcoords[t[1]].v - texcoords[t[0]].v;
        float du2 = texcoords[t[2]].u - texcoords[t[0]].u, dv2 = texcoords[t[2]].v - texcoords[t[0]].v;
        float det = du1 * dv2 - du2 * dv1;
        if (fabsf(det) < 1e-12f)
            continue;
        float r = 1.0f / det;
        V3 ft = scale(sub(scale(e1, dv2), scale(e2, dv1)), r);
        V3 fb = scale(sub(scale(e2, du1), scale(e1, du2)), r);
        for (int k = 0; k < 3; k++) {
            tan[t[k]] = add(tan[t[k]], ft);
            bit[t[k]] = add(bit[t[k]], fb);
        }
    }

    /* Gram-Schmidt: the tangent loses its part along the normal, the bitangent its parts along both. */
    for (int i = 0; i < nVerts; i++) {
        V3 n = normalize(normals[i]);
        V3 ti = normalize(sub(tan[i], scale(n, dot(n, tan[i]))));
        if (len(ti) == 0.0f)
            ti = any_perpendicular(n);
        V3 bi = sub(bit[i], add(scale(n, dot(n, bit[i])), scale(ti, dot(ti, bit[i]))));
        bi = normalize(bi);
        if (len(bi) == 0.0f)
            bi = cross(n, ti);
        if (tangents)
            tangents[i] = ti;
        if (bitangents)
            bitangents[i] = bi;
    }

    free(tan);
    free(bit);
    return S_OK;
}
