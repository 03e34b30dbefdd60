/*
 * Applies a saved control layout to a graph. The snap size is copied into the grid settings, and
 * each saved node is looked up by id anywhere under the root patch and registered with its
 * rectangle. Ids with no matching node are skipped without notice.
 */
using SeldaVik.Core.DTO.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.ControlLayout;
using SharpDX;

namespace SeldaVik.Core.Engine
{
    public static class ControlLayoutLoader
    {
        public static void LoadLayout(this ControlLayout controlLayout, MainGraph mainGraph, ControlLayoutDTO dto)
        {
            controlLayout.GridSettings.GridSnap = dto.GridSnapSize;
            foreach(var dtoNode in dto.Nodes)
            {
                var node = mainGraph.RootPatch.FindNodeRecursive(dtoNode.Id);
                if(node != null)
                {
                    var rect  = new Rectangle(dtoNode.X, dtoNode.Y, dtoNode.SizeX, dtoNode.SizeY);
                    controlLayout.RegisterNode(node, rect);
                }
            }
        }
    }
}
