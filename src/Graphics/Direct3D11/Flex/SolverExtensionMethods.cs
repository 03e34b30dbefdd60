/*
 * Wraps a Flex solver's native buffer API so callers can work with plain managed arrays. Most
 * array helpers copy the array into a temporary FlexHostBuffer created from solver.Library and
 * pass it, with an element count, to a buffer-taking overload. The host buffer is disposed when
 * its using block ends, even if the call throws. The read helpers run the other way: they allocate
 * an empty host buffer, have the solver fill it, then copy it back into the caller's array in
 * place. The buffer-taking overloads at the end hand each buffer's NativePointer, together with
 * the solver's NativePointer, to FlexImports. Initializers such as the spring and uniform-mass
 * helpers compose these steps to build Vector4 particles, rest lengths and active index lists
 * before uploading them.
 */
using System;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Extension methods for Solver, mainly helpers to setup Solver.
    /// </summary>
    public static class SolverExtensionMethods
    {
        /// <summary>
        /// Marks exactly the particle indices listed in activeBuffer as active, and every entry is
        /// used because the count passed is the array length.
        /// </summary>
        public static void SetActiveIndices(this Solver solver, int[] activeBuffer)
        {
            using (var activeIndices = FlexHostBuffer.CreateWithInitialData(solver.Library, activeBuffer))
                solver.SetActiveIndices(activeIndices, activeBuffer.Length);
        }

        /// <summary>
        /// Forwards with particles.Length as the count, so the whole array is uploaded.
        /// </summary>
        public static void SetParticles(this Solver solver, Vector4[] particles)
        {
            solver.SetParticles(particles, particles.Length);
        }

        /// <summary>
        /// Copies and reports only the first particleCount elements, so particles can be a larger
        /// reusable array. particleCount must not exceed its length.
        /// </summary>
        public static void SetParticles(this Solver solver, Vector4[] particles, int particleCount)
        {
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles, particleCount))
                solver.SetParticles(hostBuffer, particleCount);
        }

        /// <summary>
        /// Uploads the same way as SetParticles with a count, but the buffer goes to SetRestState,
        /// so this sets rest positions rather than current ones.
        /// </summary>
        public static void SetRestParticles(this Solver solver, Vector4[] particles, int particleCount)
        {
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles, particleCount))
                solver.SetRestState(hostBuffer, particleCount);
        }

        public static void SetParticles(this Solver solver, Vector3[] particles, float mass)
        {
            // Each position gains the shared mass value as W. For example, (1,2,3) with mass 0.5
            // becomes (1,2,3,0.5). The LINQ projection allocates a new array on every call.
            var extended = particles.Select(p => new Vector4(p, mass)).ToArray();
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, extended))
                solver.SetParticles(hostBuffer, particles.Length);
        }

        public static void SetNormals(this Solver solver, Vector4[] particles)
        {

            // The whole array is uploaded as normals, and its length is the count.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles))
                solver.SetNormals(hostBuffer, particles.Length);
        }

        /// <summary>
        /// trianglesCount is passed through unchanged and is not checked against either array's
        /// length. The two nested buffers are disposed in reverse order of creation.
        /// </summary>
        public static void SetDynamicTriangles(this Solver solver, int[] indices, Vector3[] normals, int trianglesCount)
        {
            using (var iBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            using (var nBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, normals))
                solver.SetDynamicTriangles(iBuffer, nBuffer, trianglesCount);
        }

        public static void SetDynamicTriangles(this Solver solver, int[] indices, int trianglesCount)
        {
            // Passing null for the normals makes the buffer overload send IntPtr.Zero in that
            // slot.
            using (var iBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
                solver.SetDynamicTriangles(iBuffer, null, trianglesCount);
        }

        public static void GetNormals(this Solver solver, Vector4[] particles)
        {
            // The host buffer is sized to the caller's array, and that same length is the count
            // requested from the solver.
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetNormals(hostBuffer, particles.Length);
                // The solver's output overwrites the caller's array in place, and nothing is
                // returned.
                hostBuffer.ReadData(particles);
            }
        }

        public static void SetRestState(this Solver solver, Vector4[] restState)
        {
            // Uploads the full restState array, using its length as the count.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restState))
                solver.SetRestState(hostBuffer, restState.Length);
        }

        public static void SetRestParticles(this Solver solver, Vector3[] restState, float mass)
        {
            // Works like SetParticles(Vector3[], float): the mass fills W, but the result is sent
            // as rest state instead of current positions.
            var extended = restState.Select(p => new Vector4(p, mass)).ToArray();
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, extended))
                solver.SetRestState(hostBuffer, restState.Length);
        }

        public static void SetDifferentPhase(this Solver solver, int count)
        {
            // Each of the count entries gets its own phase value equal to its index, so count 4
            // gives {0,1,2,3}.
            var zeros = new int[count];
            for (int i = 0; i < zeros.Length; i++)
                zeros[i] = i;

            using (var buffer = FlexHostBuffer.CreateWithInitialData(solver.Library, zeros))
                solver.SetPhases(buffer, zeros.Length);
        }

        public static void SetPhase(this Solver solver, int phase, int count)
        {
            // Every entry gets the same phase value. A count of 0 uploads an empty buffer with
            // count 0.
            var zeros = new int[count];
            for (int i = 0; i < zeros.Length; i++)
                zeros[i] = phase;

            using (var buffer = FlexHostBuffer.CreateWithInitialData(solver.Library, zeros))
                solver.SetPhases(buffer, zeros.Length);
        }

        /// <summary>
        /// Small helper to tell a solver with mismatch between velocity count and particle count
        /// that all particles share the same velocity.
        /// </summary>
        public static void SetVelocity(this Solver solver, Vector3 velocity, int count)
        {
            // Builds count copies of the one velocity so the solver receives an entry per
            // particle. For example, (0,-1,0) with count 3 gives three identical entries.
            var array = new Vector3[count];
            for (int i = 0; i < array.Length; i++)
                array[i] = velocity;

            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, array))
                solver.SetVelocities(hostBuffer, count);
            
        }

        public static void SetPhases(this Solver solver, int[] phases, int elementCount)
        {
            // Copies and reports only the first elementCount phases.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, phases, elementCount))
                solver.SetPhases(hostBuffer, elementCount);
        }

        public static void GetParticles(this Solver solver, Vector4[] particles, int count)
        {
            // The host buffer is sized to the full array, but only count elements are requested
            // and read back. Entries at index count and beyond keep their previous values.
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetParticles(hostBuffer, count);
                hostBuffer.ReadData(particles, count);
            }
        }

        public static void GetSmoothParticles(this Solver solver, Vector4[] particles, int count)
        {
            // Works like GetParticles but reads smoothed positions. Only the first count entries
            // of particles change.
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetSmoothParticles(hostBuffer, count);
                hostBuffer.ReadData(particles, count);
            }
        }

        public static void SetVelocities(this Solver solver, Vector3[] velocities)
        {
            // Forwards the whole array with its length as the count.
            solver.SetVelocities(velocities, velocities.Length);
        }

        public static void SetVelocities(this Solver solver, Vector3[] velocities, int count)
        {
            // The whole velocities array is copied into the host buffer regardless of count. count
            // only tells the solver how many entries to read from it.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, velocities))
                solver.SetVelocities(hostBuffer, count);
        }

        public static void GetVelocities(this Solver solver, Vector3[] velocities, int count)
        {
            // The buffer is sized to velocities.Length, but only count entries are filled and
            // copied back.
            using (var hostBuffer = FlexHostBuffer.Create<Vector3>(solver.Library, velocities.Length))
            {
                solver.GetVelocities(hostBuffer, count);
                hostBuffer.ReadData(velocities, count);
            }
        }

        /// <summary>
        /// Setups all particles without rest state.
        /// </summary>
        public static void InitializeParticlesUniformMass(this Solver solver, Vector3[] positions, float invMass)
        {
            // Packs each position with invMass in W, then uploads through SetParticles(Vector4[]),
            // so positions.Length becomes the particle count.
            var particles = new Vector4[positions.Length];
            for (int i = 0; i < particles.Length; i++)
                particles[i] = new Vector4(positions[i], invMass);
            solver.SetParticles(particles);
        }

        /// <summary>
        /// Setups all particles with rest state.
        /// </summary>
        public static void InitializeParticlesUniformMassWithRestState(this Solver solver, Vector3[] positions, float invMass)
        {
            var particles = new Vector4[positions.Length];
            for (int i = 0; i < particles.Length; i++)
                particles[i] = new Vector4(positions[i], invMass);
            // The same Vector4 array is uploaded twice, first as current particles and then as
            // rest state, so both start identical.
            solver.SetParticles(particles);
            solver.SetRestState(particles);
        }

        public static void InitializeActiveParticles(this Solver solver, Vector4[] particles)
        {
            // Uploads the particles, then activates indices 0 through Length-1, so every uploaded
            // particle is simulated.
            solver.SetParticles(particles);
            solver.SetActive(particles.Length);
        }

        public static void SetActive(this Solver solver, int count)
        {
            // Builds the identity index list, so count 3 gives {0,1,2}. A count of 0 uploads an
            // empty active list.
            var indices = new int[count];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = i;
            solver.SetActiveIndices(indices);
        }

        public static int[] GetActiveIndices(this Solver solver)
        {
            // The current active count sizes both the managed array and the host buffer, so the
            // read-back holds exactly that many indices. A count of 0 returns an empty array.
            var count = solver.GetActiveCount();
            var indices = new int[count];
            using (var indicesHostBuffer = FlexHostBuffer.Create<int>(solver.Library, indices.Length))
            {
                solver.GetActiveIndices(indicesHostBuffer);
                indicesHostBuffer.ReadData<int>(indices);
            }
            return indices;
        }

        public static void SetSprings(this Solver solver, int[] springs, float[] restLengths, float[] stiffness)
        {
            // The spring count passed is restLengths.Length. springs is uploaded whole, and the
            // InitializeSprings helpers fill it with two particle indices per spring.
            using (var indices = FlexHostBuffer.CreateWithInitialData(solver.Library, springs))
            using (var restLength = FlexHostBuffer.CreateWithInitialData(solver.Library, restLengths))
            using (var stiffnesss = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness))
                solver.SetSprings(indices, restLength, stiffnesss, restLengths.Length);
        }

        public static void SetSprings(this Solver solver, int[] springs, float[] restLengths, float[] stiffness, int count)
        {
            // Each array is uploaded whole, and only the explicit count tells the solver how many
            // springs to use.
            using (var indices = FlexHostBuffer.CreateWithInitialData(solver.Library, springs))
            using (var restLength = FlexHostBuffer.CreateWithInitialData(solver.Library, restLengths))
            using (var stiffnesss = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness))
                solver.SetSprings(indices, restLength, stiffnesss, count);
        }

        public static void SetRigids(this Solver solver, int[] offsets, int[] indices, Vector3[] restPositions, Vector4[] restNormals,
            float[] stiffness, float[] thresholds, float[] creeps, Vector3[] translations, Quaternion[] rotations,
            int rigidCount, int indicesCount)
        {
            // offsets gets rigidCount + 1 entries, per-rigid arrays get rigidCount entries, and
            // per-particle arrays get indicesCount entries. For example, two rigids over 3 and 5
            // particles use offsets {0,3,8} and indicesCount 8.
            using (var offsetsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using (var indicesBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using (var restPositionsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using (var restNormalsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restNormals, indicesCount))
            using (var stiffnessBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using (var thresholdBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, thresholds, rigidCount))
            using (var creepsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, creeps, rigidCount))
            using (var translationBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using (var rotationsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                // The buffer overload takes rotations before translations, so the argument order
                // here differs from this method's parameter order.
                solver.SetRigidBodies(offsetsBuffer, indicesBuffer,
                    restPositionsBuffer, restNormalsBuffer,
                    stiffnessBuffer, thresholdBuffer,
                    creepsBuffer, rotationsBuffer, translationBuffer,
                    rigidCount, indicesCount);
            }
        }

        public static void SetRigids(this Solver solver, int[] offsets, int[] indices, Vector3[] restPositions, Vector4[] restNormals,
            float[] stiffness, Vector3[] translations, Quaternion[] rotations,
            int rigidCount, int indicesCount)
        {
            // Same layout as the full overload, but without thresholds and creeps. Those two slots
            // are passed as null and reach the native call as IntPtr.Zero.
            using (var offsetsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using (var indicesBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using (var restPositionsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using (var restNormalsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restNormals, indicesCount))
            using (var stiffnessBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using (var translationBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using (var rotationsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                solver.SetRigidBodies(offsetsBuffer, indicesBuffer,
                    restPositionsBuffer, restNormalsBuffer,
                    stiffnessBuffer, null,
                    null, rotationsBuffer, translationBuffer,
                    rigidCount, indicesCount);
            }
        }

        public static void SetRigids(this Solver solver, int[] offsets, int[] indices, Vector3[] restPositions, 
            float[] stiffness, Vector3[] translations, Quaternion[] rotations,
            int rigidCount, int indicesCount)
        {
            // Rest normals are also omitted here, so four buffer slots go to the native call as
            // IntPtr.Zero.
            using (var offsetsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using (var indicesBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using (var restPositionsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using (var stiffnessBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using (var translationBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using (var rotationsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                solver.SetRigidBodies(offsetsBuffer, indicesBuffer,
                    restPositionsBuffer, null,
                    stiffnessBuffer, null,
                    null, rotationsBuffer, translationBuffer,
                    rigidCount, indicesCount);
            }
        }

        public static void InitializeSprings(this Solver solver, Vector4[] particles, int[] springsFrom, int[] springsTo, float stiffness)
        {
            // springsFrom[i] and springsTo[i] together form spring i. A length mismatch throws
            // before anything is uploaded.
            if (springsFrom.Length != springsTo.Length)
                throw new InvalidOperationException("Spings array must match");

            var restLegth = new float[springsFrom.Length];
            var indices = new int[springsTo.Length * 2];
            var stiffnessArray = new float[springsFrom.Length];

            for (int i = 0; i < springsTo.Length; i++)
            {
                // The explicit Vector3 cast drops W, so rest length uses xyz only. For example,
                // (0,0,0,1) and (3,4,0,1) give 5.
                var from = (Vector3)particles[springsFrom[i]];
                var to = (Vector3)particles[springsTo[i]];
                restLegth[i] = Vector3.Distance(from, to);
                // Interleaves each pair so spring i occupies indices 2i and 2i+1. For example,
                // springsFrom {0,2} and springsTo {1,3} give {0,1,2,3}.
                indices[i * 2] = springsFrom[i];
                indices[i * 2 + 1] = springsTo[i];
                stiffnessArray[i] = stiffness;
            }

            // Particles are uploaded before springs, both as whole arrays. Every stiffness entry
            // holds the same value.
            solver.SetParticles(particles);
            solver.SetSprings(indices, restLegth, stiffnessArray);
        }

        public static void InitializeSprings(this Solver solver, Vector4[] particles, int[] springs, float stiffness)
        {
            // springs is already interleaved, and integer division sets the spring count. A length
            // of 5 gives 2 springs, and the trailing index is ignored by the loop and by the
            // count.
            var restLegth = new float[springs.Length / 2];
            var stiffnessArray = new float[springs.Length / 2];

            for (int i = 0; i < springs.Length / 2; i++)
            {
                var from = (Vector3)particles[springs[i * 2]];
                var to = (Vector3)particles[springs[i * 2 + 1]];
                restLegth[i] = Vector3.Distance(from, to);
                stiffnessArray[i] = stiffness;
            }

            solver.SetParticles(particles);
            solver.SetSprings(springs, restLegth, stiffnessArray);
        }

        public static void GetSprings(this Solver solver, int[] springs, float[] restLengths, float[] stiffness)
        {
            // Each host buffer is sized from its own output array, while the spring count
            // requested is restLengths.Length. springs must therefore hold at least twice that
            // many entries for the interleaved pairs.
            using (var indices = FlexHostBuffer.Create<int>(solver.Library, springs.Length))
            using (var restLength = FlexHostBuffer.Create<float>(solver.Library, restLengths.Length))
            using (var stiffnesss = FlexHostBuffer.Create<float>(solver.Library, stiffness.Length))
            {
                solver.GetSprings(indices, restLength, stiffnesss, restLengths.Length);
                // Each ReadData overwrites the corresponding caller array in place.
                indices.ReadData(springs);
                restLength.ReadData(restLengths);
                stiffnesss.ReadData(stiffness);
            }
        }

        public static void SetInflatables(this Solver solver,
            int[] trioffsets, int[] triCount, float[] restVolumes, 
            float[] pressure, float[] scale, int count)
        {
            // Each of the five arrays is uploaded whole, independent of count.
            using(var trioffsetsBuf = FlexHostBuffer.CreateWithInitialData(solver.Library, trioffsets))
            using(var triCountBuf = FlexHostBuffer.CreateWithInitialData(solver.Library, triCount))
            using(var restVolumesBuf = FlexHostBuffer.CreateWithInitialData(solver.Library, restVolumes))
            using(var pressureBuf = FlexHostBuffer.CreateWithInitialData(solver.Library, pressure))
            using(var scaleBuf = FlexHostBuffer.CreateWithInitialData(solver.Library, scale))
            {
                // The number of inflatables comes from count, so all five arrays need at least
                // that many entries.
                solver.SetInflatables(trioffsetsBuf, triCountBuf,
                    restVolumesBuf, pressureBuf, scaleBuf, count);
            }
        }

        #region Flex library methods wrappers

        public static void SetInflatables(this Solver solver, IFlexBuffer startTri, IFlexBuffer numTris, IFlexBuffer restVolume, 
            IFlexBuffer overPressure, IFlexBuffer scale, int count)
        {
            // Every buffer argument is dereferenced directly, so a null one throws
            // NullReferenceException before the native call is made.
            FlexImports.NvFlexSetInflatables(solver.NativePointer, startTri.NativePointer, numTris.NativePointer, restVolume.NativePointer, 
                overPressure.NativePointer, scale.NativePointer, count);
        }

        public static void GetActiveIndices(this Solver solver, IFlexBuffer activeBuffer)
        {
            // activeBuffer must hold at least GetActiveCount() entries, which
            // GetActiveIndices(Solver) arranges by sizing its buffer from that count.
            FlexImports.NvFlexGetActive(solver.NativePointer, activeBuffer.NativePointer, IntPtr.Zero);
        }

        public static void SetActiveCount(this Solver solver, int activeCount)
        {
            // Changes only the active count; the active index list is left as the solver already
            // has it.
            FlexImports.NvFlexSetActiveCount(solver.NativePointer, activeCount);
        }

        public static int GetActiveCount(this Solver solver)
        {
            // Used by GetActiveIndices(Solver) to size its array and host buffer before reading.
            return FlexImports.NvFlexGetActiveCount(solver.NativePointer);
        }

        public static void GetPhases(this Solver solver, int[] phases, int count)
        {
            // The buffer is sized to phases.Length, but only count entries are requested and
            // copied back.
            using(var hostBuffer = FlexHostBuffer.Create<int>(solver.Library, phases.Length))
            {
                solver.GetPhases(hostBuffer, count);
                hostBuffer.ReadData(phases, count);
            }
        }

        

        public static void SetDynamicTriangles(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer normalsBuffer, int numTris)
        {
            // Only the normals buffer may be null, in which case IntPtr.Zero is sent. A null
            // indicesBuffer throws NullReferenceException.
            FlexImports.NvFlexSetDynamicTriangles(
                solver.NativePointer,
                indicesBuffer.NativePointer,
                normalsBuffer == null ? IntPtr.Zero : normalsBuffer.NativePointer,
                numTris);
        }

        public static void GetDynamicTriangles(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer normalsBuffer, int numTris)
        {
            // Mirrors the setter: normals are optional, and the indices buffer must be non-null.
            FlexImports.NvFlexGetDynamicTriangles(
                solver.NativePointer,
                indicesBuffer.NativePointer,
                normalsBuffer == null ? IntPtr.Zero : normalsBuffer.NativePointer,
                numTris);
        }

        /// <summary>
        /// Setups the springs that define position-based constraints that are projected during the solve.
        /// </summary>
        public static void SetSprings(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer restLengthBuffer, IFlexBuffer stiffnessBuffer, int count)
        {
            // Unlike the rigid-body wrappers, a null buffer here is dereferenced rather than
            // mapped to IntPtr.Zero, so all three must be non-null.
            FlexImports.NvFlexSetSprings(solver.NativePointer, indicesBuffer.NativePointer, restLengthBuffer.NativePointer, stiffnessBuffer.NativePointer, count);
        }

        public static void SetRigidBodies(this Solver solver, IFlexBuffer offsetBuffer, IFlexBuffer indicesBuffer,
            IFlexBuffer restPositionBuffer, IFlexBuffer restNormalBuffer,
            IFlexBuffer stiffnessBuffer, IFlexBuffer thresholdBuffer,
            IFlexBuffer creepsBuffer, IFlexBuffer rotationBuffer, IFlexBuffer translationBuffer,
            int count, int indicesCount)
        {
            // Every buffer may be null and is sent as IntPtr.Zero, which lets the shorter
            // SetRigids overloads skip normals, thresholds and creeps. count is the number of
            // rigids and indicesCount the total particle indices.
            FlexImports.NvFlexSetRigids(solver.NativePointer,
                offsetBuffer == null ? IntPtr.Zero : offsetBuffer.NativePointer,
                indicesBuffer == null ? IntPtr.Zero: indicesBuffer.NativePointer,
                restPositionBuffer == null ? IntPtr.Zero : restPositionBuffer.NativePointer,
                restNormalBuffer == null ? IntPtr.Zero : restNormalBuffer.NativePointer,
                stiffnessBuffer == null ? IntPtr.Zero : stiffnessBuffer.NativePointer,
                thresholdBuffer == null ? IntPtr.Zero : thresholdBuffer.NativePointer,
                creepsBuffer == null ? IntPtr.Zero : creepsBuffer.NativePointer,
                rotationBuffer == null ? IntPtr.Zero : rotationBuffer.NativePointer,
                translationBuffer == null ? IntPtr.Zero : translationBuffer.NativePointer,
                count, indicesCount);
        }

        public static void GetRigidBodies(this Solver solver, IFlexBuffer offsetBuffer, IFlexBuffer indicesBuffer,
            IFlexBuffer restPositionBuffer, IFlexBuffer restNormalBuffer,
            IFlexBuffer stiffnessBuffer, IFlexBuffer thresholdBuffer,
            IFlexBuffer creepsBuffer, IFlexBuffer rotationBuffer, IFlexBuffer translationBuffer)
        {
            // No counts are passed, so each non-null buffer must already be large enough for the
            // solver's current rigid data.
            FlexImports.NvFlexGetRigids(solver.NativePointer,
                offsetBuffer == null ? IntPtr.Zero : offsetBuffer.NativePointer,
                indicesBuffer == null ? IntPtr.Zero : indicesBuffer.NativePointer,
                restPositionBuffer == null ? IntPtr.Zero : restPositionBuffer.NativePointer,
                restNormalBuffer == null ? IntPtr.Zero : restNormalBuffer.NativePointer,
                stiffnessBuffer == null ? IntPtr.Zero : stiffnessBuffer.NativePointer,
                thresholdBuffer == null ? IntPtr.Zero : thresholdBuffer.NativePointer,
                creepsBuffer == null ? IntPtr.Zero : creepsBuffer.NativePointer,
                rotationBuffer == null ? IntPtr.Zero : rotationBuffer.NativePointer,
                translationBuffer == null ? IntPtr.Zero : translationBuffer.NativePointer);
        }

        public static void GetSprings(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer restLengthBuffer, IFlexBuffer stiffnessBuffer, int count)
        {
            FlexImports.NvFlexGetSprings(solver.NativePointer, indicesBuffer.NativePointer, restLengthBuffer.NativePointer, stiffnessBuffer.NativePointer, count);
        }

        public static void GetDiffuseParticles(this Solver solver, IFlexBuffer positionBuffer, IFlexBuffer velocityBuffer, IFlexBuffer indicesBuffer)
        {
            // All three buffers are dereferenced, so none may be null.
            FlexImports.NvFlexGetDiffuseParticles(solver.NativePointer, positionBuffer.NativePointer, velocityBuffer.NativePointer, indicesBuffer.NativePointer);
        }

        public static void GetAnisotropy(this Solver solver, IFlexBuffer q1Buffer, IFlexBuffer q2Buffer, IFlexBuffer q3Buffer)
        {
            // IntPtr.Zero is always sent as the final native argument. The three buffers must be
            // non-null.
            FlexImports.NvFlexGetAnisotropy(solver.NativePointer, q1Buffer.NativePointer, q2Buffer.NativePointer, q3Buffer.NativePointer, IntPtr.Zero);
        }

        public static void GetContacts(this Solver solver, IFlexBuffer planesBuffer, IFlexBuffer velocityBuffer, IFlexBuffer indicesBuffer, IFlexBuffer contactCountBuffer)
        {
            // All four buffers are dereferenced directly, so none may be null.
            FlexImports.NvFlexGetContacts(solver.NativePointer, planesBuffer.NativePointer, velocityBuffer.NativePointer, indicesBuffer.NativePointer, contactCountBuffer.NativePointer);
        }

        public static void GetNeighbors(this Solver solver, IFlexBuffer neigborBuffer, IFlexBuffer countBuffer, IFlexBuffer apiToInternal, IFlexBuffer internalToApi)
        {
            // All four buffers must be non-null, because each NativePointer is read before the
            // native call.
            FlexImports.NvFlexGetNeighbors(solver.NativePointer, neigborBuffer.NativePointer, countBuffer.NativePointer, apiToInternal.NativePointer, internalToApi.NativePointer);
        }

        #endregion

    }
}
