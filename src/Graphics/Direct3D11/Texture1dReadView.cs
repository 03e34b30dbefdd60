/*
 * Wraps a shader resource view over a Direct3D 11 one-dimensional texture, together with a
 * reference to that texture, so shaders can read the whole texture, one mip level or one array
 * slice. Views are registered with a ResourceTracker when created and unregistered on Dispose,
 * which then releases both the view and the held texture reference. Apart from FromNative,
 * construction checks that the texture has the shader-resource bind flag.
 */
using SeldaVik.Core;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class Texture1dReadView : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        Texture1D parentTexture;
        ShaderResourceView view;

        /// <summary>
        /// Read from the texture's description on each call.
        /// </summary>
        public int Width {get {return parentTexture.Description.Width;}}
        /// <summary>
        /// Comes from the view, which can differ from the texture's format when the view
        /// reinterprets it.
        /// </summary>
        public Format Format {get {return view.Description.Format;}}


        Texture1dReadView(ResourceTracker resourceTracker)
        {
            this.resourceTracker = resourceTracker;
        }

        /// <summary>
        /// Takes the given texture and view as they are, with no validation; Dispose later disposes
        /// both.
        /// </summary>
        public static Texture1dReadView FromNative(Texture1D texture, ResourceTracker resourceTracker, SharpDX.Direct3D11.ShaderResourceView resourceView)
        {
            var ret = new Texture1dReadView(resourceTracker);
            var textureDesc = texture.Description;

            ret.parentTexture = texture;
            ret.view = resourceView;
            ret.resourceTracker.RegisterView(ret.view);
            return ret;
        }

        /// <summary>
        /// Rejects null textures and those not bound as shader resources, before any view is
        /// created.
        /// </summary>
        void Validate(Texture1D texture)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            var desc = texture.Description;
            if (!desc.BindFlags.HasFlag(BindFlags.ShaderResource))
                throw new ArgumentException("Buffer does not have shader resource flag", "texture");
        }

        Texture1dReadView(Texture1D texture, ResourceTracker resourceTracker, ref ShaderResourceViewDescription description)
        {
            Validate(texture);
            this.resourceTracker = resourceTracker;

            // QueryInterface gives this object its own COM reference to the texture, which Dispose
            // releases without affecting the caller's reference.
            parentTexture = texture.QueryInterface<Texture1D>();
            view = new ShaderResourceView(texture.Device, texture, description);
            this.resourceTracker.RegisterView(view);
        }

        public Texture1dReadView(Texture1D texture, ResourceTracker resourceTracker)
        {
            Validate(texture);
            this.resourceTracker = resourceTracker;

            parentTexture = texture.QueryInterface<Texture1D>();
            // The default description covers the whole texture.
            view = new ShaderResourceView(texture.Device, texture);
            this.resourceTracker.RegisterView(view);
        }

        /// <summary>
        /// sliceIndex names a mip level: for example, 2 yields a view of mip 2 alone.
        /// </summary>
        public static Texture1dReadView MipSlice(SharpDX.Direct3D11.Texture1D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            var desc = new ShaderResourceViewDescription()
            {
                Dimension = ShaderResourceViewDimension.Texture1D,
                Format = texture.Description.Format,
                Texture1D = new ShaderResourceViewDescription.Texture1DResource()
                {
                    MipLevels = 1, MostDetailedMip = sliceIndex
                }
            };
            return new Texture1dReadView(texture, resourceTracker, ref desc);
        }

        /// <summary>
        /// sliceIndex names an array element: for example, 3 yields a one-element array view of
        /// slice 3 with all its mips.
        /// </summary>
        public static Texture1dReadView ArraySlice(SharpDX.Direct3D11.Texture1D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            var descriptor = texture.Description;
            var desc = new ShaderResourceViewDescription()
            {
                Dimension = ShaderResourceViewDimension.Texture1DArray,
                Format = texture.Description.Format,
                Texture1DArray = new ShaderResourceViewDescription.Texture1DArrayResource()
                {
                    ArraySize = 1,
                    FirstArraySlice = sliceIndex,
                    MipLevels = texture.Description.MipLevels,
                    MostDetailedMip = 0
                }
            };
            return new Texture1dReadView(texture, resourceTracker, ref desc);
        }

        public ShaderResourceView View { get { return view; } }
        public Texture1D ParentTexture { get { return parentTexture; } }

        public void Dispose()
        {
            // Unregisters the view before disposing it, then releases the texture reference.
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
