/*
 * Wraps a dynamic 1D Direct3D 11 texture whose lifetime is tied to a ResourceTracker. The private
 * constructor registers the texture when the wrapper is created, and Dispose unregisters it and
 * then disposes it. The only public way to create one is SingleArray, which checks its arguments
 * and builds the description from a preset.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible( false )]
    public class DynamicTexture1d : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture1D texture;

        internal ResourceTracker ResourceTracker
        {
            get { return resourceTracker; }
        }

        private DynamicTexture1d( Texture1D texture , ResourceTracker resourceTracker )
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            // Registration happens here, so every texture made through SingleArray is known to the
            // tracker from the start.
            this.resourceTracker.Register( this.texture , "" );
        }

        public static DynamicTexture1d SingleArray( Device device , ResourceTracker resourceTracker , int width , Format format )
        {
            if( device == null ) {
                throw new ArgumentNullException( "device" );
            }
            // A width of zero or less is rejected before any GPU resource is created.
            if( width <= 0 ) {
                throw new ArgumentNullException( "width" , "Width must be greater than 0" );
            }

            Texture1DDescription description = Texture1dDescriptionPresets.Dynamic( width , format );
            return new DynamicTexture1d( new Texture1D( device , description ) , resourceTracker );
        }

        /// <summary>
        /// Lets the wrapper be passed wherever a Texture1D is expected. Converting a null wrapper
        /// throws NullReferenceException.
        /// </summary>
        public static implicit operator Texture1D( DynamicTexture1d texture )
        {
            return texture.texture;
        }

        public void Dispose()
        {
            // The texture is unregistered while it is still alive and only then disposed.
            resourceTracker.UnRegister( texture );
            Core.Utilities.SafeDispose( ref texture );
        }
    }
}
