/*
 * Twenty-three float fields: one per solver stage, followed by mTotal. The layout is sequential,
 * so field order fixes each value's byte offset at 4 bytes per float. That puts mTotal at offset
 * 88 of a 92-byte struct, and adding, removing or reordering a field moves every later value.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexTimers
    {
        public float mPredict;
        public float mCreateCellIndices;
        public float mSortCellIndices;
        public float mCreateGrid;
        public float mReorder;
        public float mCollideParticles;
        public float mCollideShapes;
        public float mCollideTriangles;
        public float mCollideFields;
        public float mCalculateDensity;
        public float mSolveDensities;
        public float mSolveVelocities;
        public float mSolveShapes;
        public float mSolveSprings;
        public float mSolveContacts;
        public float mSolveInflatables;
        public float mCalculateAnisotropy;
        public float mUpdateDiffuse;
        public float mUpdateTriangles;
        public float mUpdateNormals;
        public float mFinalize;
        public float mUpdateBounds;
        public float mTotal;
    }
}
