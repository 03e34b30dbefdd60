/*
 * Wraps a GeometrySpriteSource for the host. The constructor creates one source per node, This
 * copies the geometry, vertex texture and normal option onto it and returns that same instance on
 * every call, and Dispose disposes it.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Collections;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class GeometrySpriteSourceNode : IDisposable
    {
        GeometrySpriteSource source;

        public GeometrySpriteSourceNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            source = new GeometrySpriteSource(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.geometryspritesource", "GeometrySource", "Direct3D11", SubCategory = "Sprites", Author ="daldetro", Help = "")]
        [Operator(false)]
        public ISpriteSource This(
                                Geometry geometry,
                                Texture2dReadView vertexTexture,

                                bool useModelNormals = true)
        {
            source.Geometry = geometry;
            source.VertexTexture = vertexTexture;
            source.UseModelNormals = useModelNormals;

            // The wrapped source is returned rather than the node, since the node itself does not
            // implement ISpriteSource.
            return source;

        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
