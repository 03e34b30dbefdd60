using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Raw P/Invoke declarations for the Flex native API. Every library, solver and buffer is an
    /// opaque IntPtr handle, so the compiler cannot catch a solver passed where a buffer is
    /// expected. Buffer parameters take handles from NvFlexAllocBuffer or NvFlexRegisterD3DBuffer.
    /// copyDescription parameters are addresses of CopyDescription values, and managed memory
    /// behind them must stay pinned for the whole call.
    /// </summary>
    public class FlexImports
    {
        /// <summary>
        /// Module name shared by every import here, so changing it retargets all of them. P/Invoke
        /// resolves it at the first call, so a missing DLL shows up as DllNotFoundException there
        /// rather than when this class loads. Being an x64 build, it needs a 64-bit host process.
        /// </summary>
        private const string FLEX_DLL = "NvFlexReleaseD3D_x64";
        /// <summary>
        /// Version number this binding was written against. NvFlexGetVersion reports what the
        /// loaded DLL provides.
        /// </summary>
        public const int FlexVersion = 120;

        #region Life

        /// <summary>
        /// Creates the library handle that every solver, buffer and mesh call below depends on.
        /// desc is passed by reference, so the field order and sizes of FlexInitDescription must
        /// match the native description exactly.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexInit(
            int version,
            IntPtr errorCallBack, 
            ref FlexInitDescription desc);

        /// <summary>
        /// Releases a handle returned by NvFlexInit. Call it last, after the solvers, buffers and
        /// meshes created from that library are destroyed.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexShutdown(IntPtr library);  // void NvFlexShutdown(NvFlexLibrary* lib);

        /// <summary>
        /// Reports the version of the loaded native library, for comparison with FlexVersion before
        /// calling NvFlexInit.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern int NvFlexGetVersion();

        #endregion

        #region Solver

        /// <summary>
        /// Returns a solver handle owned by the caller and released with NvFlexDestroySolver. The
        /// description is read by reference, so keep its layout matched to the native struct, for
        /// example by building it with SolverDescription.Default.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexCreateSolver(IntPtr library, ref SolverDescription solverDescription);

        /// <summary>
        /// Fills solverDescription from the handle passed first. Because it is an out parameter,
        /// whatever the caller's struct held before is not read.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexGetSolverDesc(IntPtr library, out SolverDescription solverDescription);
        //FLEX_API void NvFlexGetSolverDesc(NvFlexSolver* solver, NvFlexSolverDesc* outDesc);

        [DllImport(FLEX_DLL)]
        public static extern int NvFlexDestroySolver(IntPtr solver);

        /// <summary>
        /// Recovers the library handle from a solver, for code that holds only the solver but must
        /// allocate buffers or meshes.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexGetSolverLibrary(IntPtr solver);
        //FLEX_API NvFlexLibrary* NvFlexGetSolverLibrary(NvFlexSolver* solver);

        [DllImport(FLEX_DLL)]
        public static extern FlexSolverCallback NvFlexRegisterSolverCallback(IntPtr solver, FlexSolverCallback function, SolverCallbackStage stage);
        //FLEX_API NvFlexSolverCallback NvFlexRegisterSolverCallback(NvFlexSolver* solver, NvFlexSolverCallback function, NvFlexSolverCallbackStage stage);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexUpdateSolver(IntPtr solver, float dt, int substeps, bool enableTimers);
        //FLEX_API void NvFlexUpdateSolver(NvFlexSolver* solver, float dt, int substeps, bool enableTimers);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetParams(IntPtr solver, IntPtr p);
        //FLEX_API void NvFlexSetParams(NvFlexSolver* solver, const NvFlexParams* params);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetParams(IntPtr solver, IntPtr p);
        //FLEX_API void NvFlexGetParams(NvFlexSolver* solver, NvFlexParams* params);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetActive(IntPtr solver, IntPtr indicesBuffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetActive(NvFlexSolver* solver, const int* activeIndices, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetActive(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetActive(NvFlexSolver* solver, int* indices, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetActiveCount(IntPtr solver, int n);
        //FLEX_API void NvFlexSetActiveCount(NvFlexSolver* solver, int n);
        
        [DllImport(FLEX_DLL)]
        public static extern int NvFlexGetActiveCount(IntPtr solver);
        //FLEX_API int NvFlexGetActiveCount(NvFlexSolver* solver);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetParticles(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetParticles(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetParticles(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetParticles(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetRestParticles(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetRestParticles(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetRestParticles(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetRestParticles(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetSmoothParticles(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetSmoothParticles(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetVelocities(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetVelocities(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetVelocities(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetVelocities(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetPhases(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetPhases(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetPhases(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetPhases(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetNormals(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexSetNormals(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetNormals(IntPtr solver, IntPtr buffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetNormals(NvFlexSolver* solver, NvFlexBuffer* buffer, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetSprings(IntPtr solver, IntPtr indicesBuffer, IntPtr restLengthsBuffer, IntPtr stiffnessBuffer, int n);
        //FLEX_API void NvFlexSetSprings(NvFlexSolver* solver, NvFlexBuffer* indices, NvFlexBuffer* restLengths, NvFlexBuffer* stiffness, int n);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetSprings(IntPtr solver, IntPtr indicesBuffer, IntPtr restLengthsBuffer, IntPtr stiffnessBuffer, int n);
        //FLEX_API void NvFlexGetSprings(NvFlexSolver* solver, NvFlexBuffer* indices, NvFlexBuffer* restLengths, NvFlexBuffer* stiffness, int n);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetRigids(IntPtr solver, IntPtr offsets, IntPtr indices, IntPtr restPositions, IntPtr restNormals, IntPtr stiffness, IntPtr thresholds, IntPtr creeps, IntPtr rotations, IntPtr translations, int numRigids, int numIndices);
        //FLEX_API void NvFlexSetRigids(NvFlexSolver* solver, NvFlexBuffer* offsets, NvFlexBuffer* indices, NvFlexBuffer* restPositions, NvFlexBuffer* restNormals, NvFlexBuffer* stiffness, NvFlexBuffer* thresholds, NvFlexBuffer* creeps, NvFlexBuffer* rotations, NvFlexBuffer* translations, int numRigids, int numIndices);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetRigids(IntPtr solver, IntPtr offsets, IntPtr indices, IntPtr restPositions, IntPtr restNormals, IntPtr stiffness, IntPtr thresholds, IntPtr creeps, IntPtr rotations, IntPtr translations);
        //FLEX_API void NvFlexGetRigids(NvFlexSolver* solver, NvFlexBuffer* offsets, NvFlexBuffer* indices, NvFlexBuffer* restPositions, NvFlexBuffer* restNormals, NvFlexBuffer* stiffness, NvFlexBuffer* thresholds, NvFlexBuffer* creeps, NvFlexBuffer* rotations, NvFlexBuffer* translations);
        
        [DllImport(FLEX_DLL)]
        public static extern TriangleMeshId NvFlexCreateTriangleMesh(IntPtr lib);
        //FLEX_API NvFlexTriangleMeshId NvFlexCreateTriangleMesh(NvFlexLibrary* lib);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexDestroyTriangleMesh(IntPtr lib, TriangleMeshId id);
        //FLEX_API void NvFlexDestroyTriangleMesh(NvFlexLibrary* lib, NvFlexTriangleMeshId id);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexUpdateTriangleMesh(IntPtr lib, TriangleMeshId id, IntPtr vertexBuffer, IntPtr indexBuffer, int numVertices, int numTriangles, ref Vector3 lower, ref Vector3 upper);
        //FLEX_API void NvFlexUpdateTriangleMesh(NvFlexLibrary* lib, NvFlexTriangleMeshId id, NvFlexBuffer* vertices, NvFlexBuffer* indices, int numVertices, int numTriangles, float lower[3], float upper[3]);
        
        [DllImport(FLEX_DLL)]
        public static unsafe extern void NvFlexGetTriangleMeshBounds(IntPtr lib, TriangleMeshId id, Vector3* lower, Vector3* upper);
        //FLEX_API void NvFlexGetTriangleMeshBounds(NvFlexLibrary* lib, NvFlexTriangleMeshId id, float lower[3], float upper[3]);
        
        [DllImport(FLEX_DLL)]
        public static extern int NvFlexGetTriangleMeshes(IntPtr lib, IntPtr meshes, int n);
        //FLEX_API int NvFlexGetTriangleMeshes(NvFlexLibrary* lib, NvFlexTriangleMeshId* meshes, int n);
        
        [DllImport(FLEX_DLL)]
        public static extern DistanceFieldId NvFlexCreateDistanceField(IntPtr lib);
        //FLEX_API NvFlexDistanceFieldId NvFlexCreateDistanceField(NvFlexLibrary* lib);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexDestroyDistanceField(IntPtr library, DistanceFieldId distanceField);
        //FLEX_API void NvFlexDestroyDistanceField(NvFlexLibrary* lib, NvFlexDistanceFieldId sdf);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexUpdateDistanceField(IntPtr lib, DistanceFieldId distanceField, int dimx, int dimy, int dimz, IntPtr buffer);
        //FLEX_API void NvFlexUpdateDistanceField(NvFlexLibrary* lib, NvFlexDistanceFieldId sdf, int dimx, int dimy, int dimz, NvFlexBuffer* buffer);
        
        [DllImport(FLEX_DLL)]
        public static extern ConvexMeshId NvFlexCreateConvexMesh(IntPtr lib);
        //FLEX_API NvFlexConvexMeshId NvFlexCreateConvexMesh(NvFlexLibrary* lib);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexDestroyConvexMesh(IntPtr library, ConvexMeshId convexMeshId);
        //FLEX_API void NvFlexDestroyConvexMesh(NvFlexLibrary* lib, NvFlexConvexMeshId id);
        
        [DllImport(FLEX_DLL)]
        public static unsafe extern void NvFlexUpdateConvexMesh(IntPtr library, ConvexMeshId id, IntPtr planesBuffer, int numPlanes, Vector3* lower, Vector3* upper);
        //FLEX_API void NvFlexUpdateConvexMesh(NvFlexLibrary* lib, NvFlexConvexMeshId id, NvFlexBuffer* planes, int numPlanes, float lower[3], float upper[3]);
        
        [DllImport(FLEX_DLL)]
        public static unsafe extern void NvFlexGetConvexMeshBounds(IntPtr library, ConvexMeshId id, Vector3* lower, Vector3* upper);
        //FLEX_API void NvFlexGetConvexMeshBounds(NvFlexLibrary* lib, NvFlexConvexMeshId id, float lower[3], float upper[3]);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetShapes(IntPtr solver, IntPtr geometry, IntPtr shapePositions, IntPtr shapeRotations, IntPtr shapePrevPositions, IntPtr shapePrevRotations, IntPtr shapeFlags, int numShapes);
        //FLEX_API void NvFlexSetShapes(NvFlexSolver* solver, NvFlexBuffer* geometry, NvFlexBuffer* shapePositions, NvFlexBuffer* shapeRotations, NvFlexBuffer* shapePrevPositions, NvFlexBuffer* shapePrevRotations, NvFlexBuffer* shapeFlags, int numShapes);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetDynamicTriangles(IntPtr solver, IntPtr indicesbuffer, IntPtr normals, int numTris);
        //FLEX_API void NvFlexSetDynamicTriangles(NvFlexSolver* solver, NvFlexBuffer* triangles, NvFlexBuffer* normals, int numTris);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetDynamicTriangles(IntPtr solver, IntPtr indicesbuffer, IntPtr normals, int numTris);
        //FLEX_API void NvFlexGetDynamicTriangles(NvFlexSolver* solver, NvFlexBuffer* triangles, NvFlexBuffer* normals, int numTris);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetInflatables(IntPtr solver, IntPtr startTris, IntPtr numTris, IntPtr restVolumes, IntPtr overPressures, IntPtr constraintScales, int numInflatables);
        //FLEX_API void NvFlexSetInflatables(NvFlexSolver* solver, NvFlexBuffer* startTris, NvFlexBuffer* numTris, NvFlexBuffer* restVolumes, NvFlexBuffer* overPressures, NvFlexBuffer* constraintScales, int numInflatables);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetDensities(IntPtr solver, IntPtr densityBuffer, IntPtr copyDescription);
        //FLEX_API void NvFlexGetDensities(NvFlexSolver* solver, NvFlexBuffer* densities, const NvFlexCopyDesc* desc);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetAnisotropy(IntPtr solver, IntPtr q1, IntPtr q2, IntPtr q3, IntPtr copyDescription);
        //FLEX_API void NvFlexGetAnisotropy(NvFlexSolver* solver, NvFlexBuffer* q1, NvFlexBuffer* q2, NvFlexBuffer* q3, const NvFlexCopyDesc* desc);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetDeviceLatency(IntPtr solver, out ulong begin, out ulong end, out ulong frequency);
        
        /// <summary>
        /// count is a buffer handle rather than an int, so the number written there is read back by
        /// mapping that buffer with NvFlexMap.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern int NvFlexGetDiffuseParticles(IntPtr solver, IntPtr p, IntPtr v, IntPtr count);
        //FLEX_API int NvFlexGetDiffuseParticles(NvFlexSolver* solver, NvFlexBuffer* p, NvFlexBuffer* v, NvFlexBuffer* count);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexSetDiffuseParticles(IntPtr solver, IntPtr p, IntPtr v, int n);
        //FLEX_API void NvFlexSetDiffuseParticles(NvFlexSolver* solver, NvFlexBuffer* p, NvFlexBuffer* v, int n);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetContacts(IntPtr solver, IntPtr planes, IntPtr velocities, IntPtr indices, IntPtr counts);
        //FLEX_API void NvFlexGetContacts(NvFlexSolver* solver, NvFlexBuffer* planes, NvFlexBuffer* velocities, NvFlexBuffer* indices, NvFlexBuffer* counts);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetNeighbors(IntPtr solver, IntPtr neighbors, IntPtr counts, IntPtr apiToInternal, IntPtr internalToApi);
        //FLEX_API void NvFlexGetNeighbors(NvFlexSolver* solver, NvFlexBuffer* neighbors, NvFlexBuffer* counts, NvFlexBuffer* apiToInternal, NvFlexBuffer* internalToApi);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetBounds(IntPtr solver, IntPtr lowerBuffer, IntPtr upperBuffer);
        //FLEX_API void NvFlexGetBounds(NvFlexSolver* solver, NvFlexBuffer* lower, NvFlexBuffer* upper);
        
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetTimers(IntPtr solver, IntPtr timers);
        //FLEX_API void NvFlexGetTimers(NvFlexSolver* solver, NvFlexTimers* timers);

        #endregion

        #region Buffer

        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexAllocBuffer(IntPtr library, int elementCount, int stride, BufferType bufferType);
        //FLEX_API NvFlexBuffer* NvFlexAllocBuffer(NvFlexLibrary* lib, int elementCount, int stride, NvFlexBufferType type);
        
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexFreeBuffer(IntPtr buffer);
        //FLEX_API void NvFlexFreeBuffer(NvFlexBuffer* buffer);
        
        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexMap(IntPtr buffer, FlexMapFlags flags);
        //FLEX_API void* NvFlexMap(NvFlexBuffer* buffer, int flags);

        [DllImport(FLEX_DLL)]
        public static extern void NvFlexUnmap(IntPtr buffer);
        //FLEX_API void NvFlexUnmap(NvFlexBuffer* buffer);

        [DllImport(FLEX_DLL)]
        public static extern IntPtr NvFlexRegisterD3DBuffer(IntPtr library, IntPtr buffer, int elementCount, int stride);

        /// <summary>
        /// Takes the handle returned by NvFlexRegisterD3DBuffer, not the Direct3D buffer itself.
        /// Each registration pairs with one call here.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexUnregisterD3DBuffer(IntPtr buffer);

        /// <summary>
        /// Get the device name of library.
        /// </summary>
        public static string NvFlexGetDeviceName(IntPtr library)
        {
            return Marshal.PtrToStringAnsi(NvFlexGetDeviceNameNative(library));
        }

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDeviceName")]
        private static extern IntPtr NvFlexGetDeviceNameNative(IntPtr library);


        /// <summary>
        /// Both outputs are raw native pointers. Nothing here wraps them in SharpDX objects or
        /// changes their reference counts.
        /// </summary>
        [DllImport(FLEX_DLL)]
        public static extern void NvFlexGetDeviceAndContext(IntPtr library, out IntPtr device, out IntPtr context);
        #endregion
        /// <summary>
        /// Packs a phase word from three fields, each masked to its own bits: group in bits 0-19,
        /// particleFlags in bits 20-23, shapeChannels in bits 24-30. Bits outside a mask are
        /// dropped, so group 0x100005 keeps only 0x5. Flags must already sit in bits 20-23: passing
        /// 1 instead of 0x100000 yields no flags. Example: group 5, flags 0x100000 and channels
        /// 0x7f000000 give 0x7f100005.
        /// </summary>
        public static uint NvFlexMakePhaseWithChannels(uint group, uint particleFlags, uint shapeChannels)
        {
            return (((group) & 0xfffff) | ((particleFlags) & 0xf00000) | ((shapeChannels) & 0x7f000000));
        }

        /// <summary>
        /// Sets all seven channel bits (24-30). Example: group 2 with flags 0 gives 0x7f000002.
        /// </summary>
        public static uint NvFlexMakePhase(uint group, uint particleFlags)
        {
            return NvFlexMakePhaseWithChannels(group, particleFlags, 0x7f000000);
        }
    }
}
