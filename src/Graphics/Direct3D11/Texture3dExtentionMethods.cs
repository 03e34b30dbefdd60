/*
 * Wraps Direct3D 11 3D textures in typed views. Extension methods on RenderTarget3d and
 * WriteableTexture3d create shader-read, render-target and unordered-access views, for the whole
 * texture or for a single mip level. The view constructors check the texture's bind flag, take
 * their own texture reference through QueryInterface and register the new view with the source's
 * ResourceTracker. Dispose unregisters the view and then releases both the view and the texture
 * reference. Texture3dStreamReader maps one subresource for CPU reads and unmaps it on Dispose.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Rendertarget3dExtensionMethods
    {
        /// <summary>
        /// Each view is given the source's ResourceTracker, so views and textures are recorded in
        /// the same tracker.
        /// </summary>
        public static Texture3dReadView AcquireReadView(this RenderTarget3d renderTarget)
        {
            return new Texture3dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// The WriteableTexture3d reaches the Texture3D parameter through its implicit conversion.
        /// </summary>
        public static Texture3dReadView AcquireReadView(this WriteableTexture3d renderTarget)
        {
            return new Texture3dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        public static Texture3dRenderView AcquireRenderView(this RenderTarget3d renderTarget)
        {
            return new Texture3dRenderView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// level is a mip index. The view covers every depth slice of that mip.
        /// </summary>
        public static Texture3dRenderView AcquireMipRenderView(this RenderTarget3d renderTarget, int level)
        {
            return Texture3dRenderView.MipSlice(renderTarget, renderTarget.ResourceTracker, level);
        }

        public static Texture3dUnorderedView AcquireUnorderedView(this RenderTarget3d renderTarget)
        {
            return new Texture3dUnorderedView(renderTarget, renderTarget.ResourceTracker);
        }

        public static Texture3dUnorderedView AcquireUnorderedView(this WriteableTexture3d renderTarget)
        {
            return new Texture3dUnorderedView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// Returns one unordered view per mip, with entry i writing mip i. The caller disposes each
        /// entry.
        /// </summary>
        public static Texture3dUnorderedView[] GetIndividualMipWriteViews(this RenderTarget3d renderTarget)
        {
            var arr = new Texture3dUnorderedView[renderTarget.MipLevelCount];

            for (int i = 0; i < arr.Length; ++i)
            {
                arr[i] = Texture3dUnorderedView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return arr;
        }

        /// <summary>
        /// Each read view exposes exactly one mip, so shaders see level i as their only level.
        /// </summary>
        public static Texture3dReadView[] GetIndividualMipReadViews(this RenderTarget3d renderTarget)
        {
            var arr = new Texture3dReadView[renderTarget.MipLevelCount];

            for (int i = 0; i < arr.Length; ++i)
            {
                arr[i] = Texture3dReadView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return arr;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Texture3dReadView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private ShaderResourceView view;

        /// <summary>
        /// Reads the texture description on each call and reports the base mip's dimensions, even
        /// for a single-mip view.
        /// </summary>
        public Int3 Size
        {
            get
            {
                var surfaceDescription = parentTexture.Description;
                return new Int3(surfaceDescription.Width, surfaceDescription.Height, surfaceDescription.Depth);
            }
        }

        public Format Format
        {
            get { return view.Description.Format; }
        }

        public int MipLevels
        {
            // Views made by MipSlice report 1.
            get { return view.Description.Texture3D.MipLevels; }
        }

        /// <summary>
        /// Wraps an existing texture and view without Validate or QueryInterface. Dispose therefore
        /// releases the very references the caller passed in.
        /// </summary>
        public static Texture3dReadView FromNative(Texture3D texture, ResourceTracker resourceTracker, ShaderResourceView resourceView)
        {
            var desc = texture.Description;

            Texture3dReadView result = new Texture3dReadView();
            result.parentTexture = texture;
            result.view = resourceView;
            result.resourceTracker = resourceTracker;
            result.resourceTracker.RegisterView(result.view);
            return result;
        }

        /// <summary>
        /// Validate that the texture meets the requirements of a shader resource view
        /// </summary>
        private void Validate(Texture3D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");

            var description = texture.Description;

            if (!description.BindFlags.HasFlag(BindFlags.ShaderResource))
                throw new ArgumentException("texture", "Buffer does not have shader resource flag");
        }

        private Texture3dReadView()
        {
        }

        private Texture3dReadView(Texture3D texture, ResourceTracker resourceTracker, ref ShaderResourceViewDescription description)
        {
            // Validation runs before any COM object is created, so a bad texture throws without
            // leaving anything to release.
            Validate(texture);
            // QueryInterface returns a separately counted reference, so releasing parentTexture in
            // Dispose leaves the caller's reference alive.
            this.parentTexture = texture.QueryInterface<Texture3D>();
            this.view = new ShaderResourceView(texture.Device, texture, description);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public Texture3dReadView(Texture3D texture, ResourceTracker resourceTracker)
        {
            Validate(texture);
            this.parentTexture = texture.QueryInterface<Texture3D>();
            // Without a description, the view covers the whole resource in the texture's own
            // format.
            this.view = new ShaderResourceView(texture.Device, texture);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        /// <summary>
        /// sliceIndex is a mip level. For example, 2 gives a view whose only mip is level 2.
        /// </summary>
        public static Texture3dReadView MipSlice(Texture3D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            ShaderResourceViewDescription description = new ShaderResourceViewDescription()
            {
                Dimension = ShaderResourceViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new ShaderResourceViewDescription.Texture3DResource()
                {
                    MipLevels = 1,
                    MostDetailedMip = sliceIndex,
                }
            };

            return new Texture3dReadView(texture, resourceTracker, ref description);
        }

        public ShaderResourceView View { get { return view; } }
        public Texture3D ParentTexture { get { return parentTexture; } }

        public void Dispose()
        {
            // Unregisters before disposing, so the tracker is never left holding a released view.
            resourceTracker.UnRegisterView(view);

            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Texture3dRenderView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private RenderTargetView view;
        /// <summary>
        /// Captured once at construction from the base mip, not from the mip the view targets.
        /// </summary>
        private Int3 textureSize;

        public Int3 Size { get { return textureSize; } }

        /// <summary>
        /// Validate that the texture meets the requirements of a RenderTarget
        /// </summary>
        private void Validate(Texture3D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");

            var description = texture.Description;

            // Requires the RenderTarget bind flag. Otherwise it throws before a view is created.
            if (!description.BindFlags.HasFlag(BindFlags.RenderTarget))
                throw new ArgumentException("texture", "does not have render target flag");
        }
        
        private Texture3dRenderView(Texture3D texture, ResourceTracker resourceTracker, ref RenderTargetViewDescription description)
        {
            Validate(texture);
            this.view = new RenderTargetView(texture.Device, texture, description);
            this.parentTexture = texture.QueryInterface<Texture3D>();
            var surfaceDescription = texture.Description;
            this.textureSize.X = surfaceDescription.Width;
            this.textureSize.Y = surfaceDescription.Height;
            this.textureSize.Z = surfaceDescription.Depth;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public Texture3dRenderView(Texture3D texture, ResourceTracker resourceTracker)
        {
            Validate(texture);
            this.view = new RenderTargetView(texture.Device, texture);
            var surfaceDescription = texture.Description;
            this.textureSize.X = surfaceDescription.Width;
            this.textureSize.Y = surfaceDescription.Height;
            this.textureSize.Z = surfaceDescription.Depth;
            this.parentTexture = texture.QueryInterface<Texture3D>();
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public RenderTargetView View { get { return view; } }
        public Texture3D ParentTexture { get { return parentTexture; } }

        /// <summary>
        /// Binds all depth slices (0 to Depth-1) of one mip as a render target. The depth of that
        /// mip is passed, so a texture 64 deep gets a slice count of 16 at mip 2.
        /// </summary>
        public static Texture3dRenderView MipSlice(Texture3D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            RenderTargetViewDescription description = new RenderTargetViewDescription()
            {
                Dimension = RenderTargetViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new RenderTargetViewDescription.Texture3DResource()
                {
                    FirstDepthSlice = 0,
                    DepthSliceCount = Math.Max(1, texture.Description.Depth >> sliceIndex),
                    MipSlice = sliceIndex
                }
            };

            return new Texture3dRenderView(texture, resourceTracker, ref description);
        }

        /// <summary>
        /// Lets a Texture3dRenderView be passed wherever a RenderTargetView is expected. A null
        /// instance throws when converted.
        /// </summary>
        public static implicit operator RenderTargetView(Texture3dRenderView renderView)
        {
            return renderView.view;
        }

        public void Dispose()
        {
            // Same order as the read view: unregister, then release the view and the texture
            // reference.
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }

    /// <summary>
    /// Copies of this struct share one mapping, but each copy has its own isDisposed flag.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct Texture3dStreamReader : IDisposable
    {
        private readonly DeviceContext deviceContext;
        private readonly Texture3D texture;
        private readonly DataStream dataStream;
        private readonly int subResourceIndex;
        private bool isDisposed;

        public readonly int RowPitch;
        public readonly int SlicePitch;

        public DataStream DataStream
        {
            get
            {
                // After Dispose the subresource is unmapped, so the stream's memory must no longer
                // be read.
                if (isDisposed) throw new System.ObjectDisposedException("buffer reader");
                return dataStream;
            }
        }

        /// <summary>
        /// Maps at construction. Mapping with MapMode.Read needs a texture created with CPU read
        /// access.
        /// </summary>
        internal Texture3dStreamReader(DeviceContext deviceContext, Texture3D texture, int mipSlice, int arraySlice)
        {
            this.deviceContext = deviceContext;
            this.texture = texture;
            isDisposed = false;

            int newMipSlice;
            this.subResourceIndex = texture.CalculateSubResourceIndex(mipSlice, arraySlice, out newMipSlice);

            // Maps the subresource index computed above, and Dispose unmaps that same index.
            var box = deviceContext.MapSubresource(texture, this.subResourceIndex, MapMode.Read, MapFlags.None, out this.dataStream);

            // Rows and slices can be padded. A texel (x, y, z) starts at z * SlicePitch + y *
            // RowPitch + x * bytes per texel.
            this.RowPitch = box.RowPitch;
            this.SlicePitch = box.SlicePitch;
        }
        
        public void Dispose()
        {
            deviceContext.UnmapSubresource(this.texture, this.subResourceIndex);
            isDisposed = true;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Texture3dUnorderedView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private UnorderedAccessView view;
        /// <summary>
        /// Captured at construction from the base mip.
        /// </summary>
        private Int3 textureSize;

        public Int3 Size { get { return textureSize; } }

        /// <summary>
        /// Validate that the texture meets the requirements of an unordered access view
        /// </summary>
        private void Validate(Texture3D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");

            var description = texture.Description;

            // Requires the UnorderedAccess bind flag.
            if (!description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
                throw new ArgumentException("texture", "does not have shader resource flag");
        }

        private Texture3dUnorderedView(Texture3D texture, ResourceTracker resourceTracker, ref UnorderedAccessViewDescription description)
        {
            Validate(texture);
            this.parentTexture = texture.QueryInterface<Texture3D>();
            this.view = new UnorderedAccessView(texture.Device, texture, description);

            var surfaceDescription = texture.Description;
            this.textureSize.X = surfaceDescription.Width;
            this.textureSize.Y = surfaceDescription.Height;
            this.textureSize.Z = surfaceDescription.Depth;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public Texture3dUnorderedView(Texture3D texture, ResourceTracker resourceTracker)
        {
            Validate(texture);
            this.parentTexture = texture.QueryInterface<Texture3D>();
            this.view = new UnorderedAccessView(texture.Device, texture);

            var surfaceDescription = texture.Description;
            this.textureSize.X = surfaceDescription.Width;
            this.textureSize.Y = surfaceDescription.Height;
            this.textureSize.Z = surfaceDescription.Depth;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public Texture3D ParentTexture { get { return parentTexture; } }
        public UnorderedAccessView View { get { return view; } }

        /// <summary>
        /// Writes one mip across all of its W slices; WSize is the depth of the chosen level, as
        /// in the render view version.
        /// </summary>
        public static Texture3dUnorderedView MipSlice(Texture3D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            UnorderedAccessViewDescription description = new UnorderedAccessViewDescription()
            {
                Dimension = UnorderedAccessViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new UnorderedAccessViewDescription.Texture3DResource()
                {
                    FirstWSlice = 0,
                    WSize = Math.Max(1, texture.Description.Depth >> sliceIndex),
                    MipSlice = sliceIndex
                }
            };

            return new Texture3dUnorderedView(texture, resourceTracker, ref description);
        }

        public void Dispose()
        {
            // Unregisters the view before releasing the view and the texture reference.
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
