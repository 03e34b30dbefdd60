/*
 * Wraps a native solver handle together with a managed copy of its parameter struct.
 * SetCollisionPlanes writes planes into that copy and, if asked, calls UpdateParameters
 * afterwards. Update advances the native solver by a time step split into substeps. Dispose
 * destroys the handle once and zeroes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public partial class Solver : IDisposable
    {
        private readonly SolverDescription solverDescription;
        private readonly FlexLibrary library;
        private IntPtr nativePointer;
        /// <summary>
        /// Mutable struct held by value: the setter replaces the whole copy, and SetCollisionPlanes
        /// edits its plane fields in place.
        /// </summary>
        private FlexParams solverParameters;
        
        public IntPtr NativePointer
        {
            get { return nativePointer; }
        }

        public FlexParams SolverParameters
        {
            get { return solverParameters; }
            set { solverParameters = value; }
        }

        public SolverDescription Description
        {
            get { return solverDescription; }
        }

        public FlexLibrary Library
        {
            get { return library; }
        }

        public void SetCollisionPlane(Plane plane, bool performUpdate = true)
        {
            // With a count of one, every modulo index below is 0, so all eight slots hold this
            // plane.
            SetCollisionPlanes(new[] {plane}, performUpdate);
        }

        public void SetCollisionPlanes(IReadOnlyList<Plane> planes, bool performUpdate = true)
        {
            // Only eight plane slots exist, so at most eight planes count; with zero planes the
            // slots are left untouched.
            solverParameters.mNumPlanes = Math.Min(planes.Count, 8);

            if (planes.Count > 0)
            {
                // Be careful, we're manually unrolling to avoid over-allocating on the heap
                // and having to use the "fixed" keyword.
                solverParameters.mPlane0 = planes[0];
                // Modulo wraps unused slots onto earlier planes: with 3 planes the slots hold
                // 0,1,2,0,1,2,0,1 and mNumPlanes is 3.
                solverParameters.mPlane1 = planes[1 % planes.Count];
                solverParameters.mPlane2 = planes[2 % planes.Count];
                solverParameters.mPlane3 = planes[3 % planes.Count];
                solverParameters.mPlane4 = planes[4 % planes.Count];
                solverParameters.mPlane5 = planes[5 % planes.Count];
                solverParameters.mPlane6 = planes[6 % planes.Count];
                solverParameters.mPlane7 = planes[7 % planes.Count];
            }

            if (performUpdate)
                UpdateParameters();
        }

        public void Update(float dt, int subSteps)
        {
            FlexImports.NvFlexUpdateSolver(nativePointer, dt, subSteps, false);
        }

        public void Dispose()
        {
            if (nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexDestroySolver(nativePointer);
                // Zeroing the handle makes a second Dispose call do nothing.
                nativePointer = IntPtr.Zero;
            }
        }
    }
}
