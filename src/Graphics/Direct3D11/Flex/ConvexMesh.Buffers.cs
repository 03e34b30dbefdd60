using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public partial class ConvexMesh
    {
        /// <summary>
        /// Expects a buffer of planeCount planes; the bounds enclose the mesh.
        /// </summary>
        public void Update(IFlexBuffer planeBuffer, int planeCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            unsafe
            {
                FlexImports.NvFlexUpdateConvexMesh(library.LibraryPointer, meshId, planeBuffer.NativePointer, planeCount, &lowerBounds, &upperBounds);
            }
        }

        /// <summary>
        /// The bounds the native mesh holds, as given to the last Update.
        /// </summary>
        public BoundingBox Bounds
        {
            get
            {
                Vector3 lower, upper;
                unsafe
                {
                    FlexImports.NvFlexGetConvexMeshBounds(library.LibraryPointer, meshId, &lower, &upper);
                }
                return new BoundingBox(lower, upper);
            }
        }
    }
}
