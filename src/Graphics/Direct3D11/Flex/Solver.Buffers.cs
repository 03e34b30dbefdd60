/*
 * Wraps a native Flex solver handle. The constructor records the limits in solverDescription,
 * creates the solver from them and copies the solver's default parameters into solverParameters.
 * UpdateParameters sends that struct back, so edits to solverParameters reach the solver only
 * after that call. The remaining methods move per-particle data between the solver and a caller's
 * Flex buffer, describing each transfer with a CopyDescription built from count.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public partial class Solver
    {
        /// <summary>
        /// Creates the native solver and reads back its default parameters.
        /// </summary>
        public Solver(FlexLibrary library, int maxParticles, int maxDiffuseParticles, int maxNeighborsPerParticle, int maxContactsPerParticle, FeatureMode featureMode)
        {
            this.library = library;
            // The stored description lets MaxParticles and MaxNeighborsPerParticle answer without
            // a native call.
            this.solverDescription = new SolverDescription()
            {
                featureMode = featureMode,
                maxParticles = maxParticles,
                maxDiffuseParticles = maxDiffuseParticles,
                maxNeighborsPerParticle = maxNeighborsPerParticle,
                maxContactsPerParticle = maxContactsPerParticle
            };

            // The native call receives a local copy by ref, so whatever it writes back leaves
            // solverDescription unchanged.
            var description = this.solverDescription;
            nativePointer = FlexImports.NvFlexCreateSolver(library.LibraryPointer, ref description);

            unsafe
            {
                // solverParameters is a field of a heap object, so it must be pinned with fixed
                // while the native call writes the default parameters into it.
                fixed (FlexParams* parameters = &solverParameters)
                    FlexImports.NvFlexGetParams(nativePointer, (IntPtr)parameters);
            }
        }

        /// <summary>
        /// Reports the limit given at construction, not the number of particles currently in use.
        /// </summary>
        public int MaxParticles
        {
            get { return solverDescription.maxParticles; }
        }

        public int MaxNeighborsPerParticle
        {
            get { return solverDescription.maxNeighborsPerParticle; }
        }

        /// <summary>
        /// Pushes SolverParameters to the native solver.
        /// </summary>
        public void UpdateParameters()
        {
            unsafe
            {
                // The whole parameter struct is sent at once, so every field in solverParameters
                // replaces the solver's current value.
                fixed (FlexParams* parameters = &solverParameters)
                    FlexImports.NvFlexSetParams(nativePointer, (IntPtr)parameters);
            }
        }

        public void SetActiveIndices(IFlexBuffer buffer, int count)
        {
            // The copy description lives on the stack and only its address is passed, so it needs
            // to last only for this call. Every transfer method below repeats this pattern.
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetActive(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        /// <summary>
        /// Set methods copy from the caller's buffer into the solver.
        /// </summary>
        public void SetParticles(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetParticles(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        /// <summary>
        /// Get methods copy solver data into the caller's buffer, which must already exist.
        /// </summary>
        public void GetParticles(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetParticles(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void GetSmoothParticles(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetSmoothParticles(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        /// <summary>
        /// Sets the rest positions of particles from the buffer.
        /// </summary>
        public void SetRestState(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetRestParticles(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void SetVelocities(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetVelocities(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void GetVelocities(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetVelocities(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void SetPhases(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetPhases(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void GetPhases(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetPhases(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void SetNormals(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexSetNormals(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        public void GetNormals(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetNormals(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }

        /// <summary>
        /// Densities can only be read, so this transfer has no Set counterpart.
        /// </summary>
        public void GetDensities(IFlexBuffer buffer, int count)
        {
            var copy = new CopyDescription(count);
            unsafe { FlexImports.NvFlexGetDensities(nativePointer, buffer.NativePointer, (IntPtr)(&copy)); }
        }
    }
}
