/*
 * Receives add and remove notifications for three categories: resources, resource views, and
 * shaders passed as DeviceChild. Each category has its own matching pair of callbacks.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface IResourceTrackerListener {
        void ResourceAdded( Resource resource );
        void ResourceRemoved( Resource resource );
        
        void ResourceViewAdded( ResourceView resource );
        void ResourceViewRemoved( ResourceView resource );

        void ShaderAdded( DeviceChild resource );
        void ShaderRemoved( DeviceChild resource );
    }
}
