/*
 * Wraps Flex physics and particle rendering as graph operators: colliders built from planes or GPU
 * geometry, springs built from mesh triangles, and ellipsoid or fluid drawing for Flex particles
 * in a layer renderer. Each operator method stores its inputs in fields and returns a collision
 * object, a solver action or a render command. For actions and commands, the real work runs later,
 * when the solver or layer renderer invokes them, and it reads whatever the last operator call
 * stored. RenderFluids draws ellipsoid depth into a pooled float target, optionally blurs it into
 * a second target, then resolves it as depth only, as a plain blit, or through a supplied pixel
 * material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using Vector3 = SharpDX.Vector3;
using Int3 = SharpDX.Int3;
using Particles = SeldaVik.Graphics.Direct3D11.Particles;
using SceneRenderer = SeldaVik.Graphics.Direct3D11.SceneRenderer;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Keeps one convex mesh, shape and collision object across calls, so repeated evaluations
    /// return the same collision object and only its planes, size and pose change.
    /// </summary>
    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexConvexMeshColliderNode {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// A null triMesh means triMeshShape and co have not been built either, because the three
        /// are always created together in ObjExporter.
        /// </summary>
        private ConvexMesh triMesh;
        private ConvexMeshShape triMeshShape;
        private CollisionObject co;

        public FlexConvexMeshColliderNode(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Returns null and builds nothing when no Flex library is given, so the first call that
        /// has a library creates the objects. If update is false or the plane list is empty, the
        /// mesh keeps its previous plane set.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.flex.convexmesh", "ConvexCollider", "Direct3D11", SubCategory = "Geometry", Author = "Alex Doe", Help = "")]
        [Operator(false)]
        public CollisionObject ObjExporter(FlexLibrary flexLibrary, [DataCollector] System.Collections.Generic.IReadOnlyList<SharpDX.Plane> collisionPlanes, SharpDX.Vector3 position, SharpDX.Vector3 size, SharpDX.Quaternion orientation, bool update = true) {
            if (flexLibrary == null)
                return null;
            // The size, position and orientation passed here only seed the new objects. Every call
            // reapplies size and pose below, so these first values are overwritten at once.
            if (triMesh == null) {
                triMesh = new ConvexMesh(flexLibrary);
                triMeshShape = new ConvexMeshShape(triMesh, size);
                co = new CollisionObject(triMeshShape, position, orientation);
            }
            if (update && collisionPlanes.Count > 0) {
                // The collected planes are copied into an array and passed with fixed vectors of
                // -10 and 10 on each axis.
                triMesh.Update(collisionPlanes.ToArray(), new SharpDX.Vector3(-10), new SharpDX.Vector3(10));
                var b = triMesh.Bounds;
            }
            Vector3 pos = position;
            // Size and pose are applied on every call, even when the planes were not updated, so
            // moving or scaling the node never rebuilds the mesh.
            triMeshShape.Size = size;
            co.UpdatePose(pos, orientation);
            return co;
        }
    }

    /// <summary>
    /// Triangle-mesh collider whose vertices and indices are read back from a GPU geometry to the
    /// CPU and loaded into a Flex triangle mesh.
    /// </summary>
    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexGeometryCollider {
        private Direct3D11GraphicsDevice graphicsDevice;
        private TriangleMesh triMesh;
        private TriangleMeshShape triMeshShape;
        private CollisionObject co;
        /// <summary>
        /// Stays true until a non-null geometry has been read. With updateGeometry false, the mesh
        /// is still filled once, and a null geometry leaves the flag set so the next call tries
        /// again.
        /// </summary>
        private bool first = true;

        public FlexGeometryCollider(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.flex.geometrycollider", "GeometryCollider", "Direct3D11", SubCategory = "Geometry", Author = "Alex Doe", Help = "")]
        [Operator(false)]
        public CollisionObject ObjExporter(FlexLibrary flexLibrary, Geometry geometry, SharpDX.Vector3 position, SharpDX.Vector3 size, SharpDX.Quaternion orientation, bool updateGeometry = true) {
            if (flexLibrary == null)
                return null;
            if (triMesh == null) {
                triMesh = new TriangleMesh(flexLibrary);
                triMeshShape = new TriangleMeshShape(triMesh, size);
                co = new CollisionObject(triMeshShape, position, orientation);
            }
            if (updateGeometry || first) {
                if (geometry != null) {
                    first = false;
                    // The vertex count is kept in stride and passed with the vertex array to both
                    // the bounding box helper and the mesh update.
                    int stride = geometry.ReadVertexCountDebug(graphicsDevice.GraphicsContext);
                    int indexCount = geometry.ReadIndexCountDebug(graphicsDevice.GraphicsContext);
                    RawBufferReadView posView;
                    geometry.TryGetReadView("POSITION", out posView);
                    // Copies the whole parent buffer behind the POSITION view back as Vector3
                    // values. The array is returned by the call, so this GPU-to-CPU copy happens
                    // on every update while updateGeometry is true.
                    SharpDX.Vector3[] vert = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<SharpDX.Vector3>(posView.ParentBuffer);
                    BoundsBuilders.BoundingBoxFromPoints(vert, 0, stride, out var bb);
                    // The geometry needs an index buffer view here; its buffer is read back as
                    // 32-bit ints.
                    int[] indices = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<int>(geometry.IndexBufferView.Value.Buffer);
                    // Replaces the mesh contents with the read-back vertices and indices, using
                    // the counts read above rather than the array lengths.
                    triMesh.Update(vert, indices, stride, indexCount, new SharpDX.Vector3(-10), new SharpDX.Vector3(10));
                    var b = triMesh.Bounds;
                }
            }
            triMeshShape.Size = size;
            co.UpdatePose(position, orientation);
            return co;
        }
    }

    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexGeometryDataCollider {
        private TriangleMesh triMesh;
        private TriangleMeshShape triMeshShape;
        private CollisionObject co;
        private bool first = true;
        StructList<SharpDX.Vector4> positions = new StructList<SharpDX.Vector4>();
        StructList<int> indices = new StructList<int>();

        public FlexGeometryDataCollider() {
        }
    }

    /// <summary>
    /// Draws Flex particles as ellipsoids: the operator records its inputs, and the returned
    /// command draws them later inside the layer renderer.
    /// </summary>
    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class RenderEllipsoids : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SeldaVik.Graphics.Direct3D11.Particles.FlexFluidRenderingShaders shaders;
        private RenderState renderState;
        /// <summary>
        /// These three fields hold the values from the most recent Ellipsoids call. The command
        /// draws with whatever was stored last, not with the values of the call that created it.
        /// </summary>
        private SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem;
        private bool useSmoothedPosition;
        private SharpDX.Matrix world;

        public RenderEllipsoids(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            // The shader collection comes from the device factory and is handed back through
            // Release in Dispose.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new SeldaVik.Graphics.Direct3D11.Particles.FlexFluidRenderingShaders(graphicsDevice));
            // The no-cull preset is fetched once here and pushed around each draw.
            renderState = graphicsDevice.RenderStates.Combined.GetState(SeldaVik.Core.Graphics.RenderStatePreset.Default3dNoCull);
        }

        /// <summary>
        /// Stores the particle source, world matrix and smoothing flag and returns a named command
        /// bound to Draw; nothing is drawn here. A null particle system yields a command that does
        /// nothing.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.flex.ellipsoids", "RenderEllipsoids", "Direct3D11", SubCategory = "Flex", Author = "Alex Doe", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem Ellipsoids(SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem, SharpDX.Matrix world, bool useSmoothedPosition = true) {
            this.particleSystem = particleSystem;
            this.useSmoothedPosition = useSmoothedPosition;
            this.world = world;
            return LayerRenderer.RenderLayerItem.Command("Draw Ellipsoids", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext) {
            if (particleSystem != null) {
                // All three anisotropy attributes are required because they feed vertex slots 1 to
                // 3. If any one is missing, Draw returns before changing the world matrix or any
                // binding.
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso1)) {
                    return;
                }
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso2)) {
                    return;
                }
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso3)) {
                    return;
                }
                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;
                layerContext.SetWorldMatrix(graphicsContext, ref world);
                // Uses smoothed positions only when they are both requested and present. For
                // example, if useSmoothedPosition is true but the attribute is absent, the draw
                // uses Position and the non-smoothed pipeline variant.
                SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute positionAttribute = SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Position;
                if (useSmoothedPosition && particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position)) {
                    positionAttribute = SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position;
                }
                // The slot layout is position in 0 and the three anisotropy buffers in 1 to 3. The
                // detach at the end clears exactly these four slots.
                graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(positionAttribute), 0, ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso1), 1, ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso2), 2, ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso3), 3, ResourceBindingStageFlags.Vertex);
                // The pipeline variant follows the attribute actually bound, not the requested
                // flag, so the shader always matches slot 0.
                graphicsContext.SetPipelineState(shaders.EllipsoidsPipelineState(positionAttribute == SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position));
                // No vertex buffer is bound; the point-list topology lets DrawPoints issue one
                // point per particle, and the vertex shader reads the bound buffers.
                graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
                // The no-cull state is pushed only for the particle draw and popped straight
                // after, so the caller's state is restored.
                graphicsContext.PushState(renderState);
                particleSystem.DrawPoints(layerContext.GraphicsContext);
                graphicsContext.PopState();
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);
            }
        }

        /// <summary>
        /// Returns the shader collection to the factory. The render state fetched in the
        /// constructor is not released here.
        /// </summary>
        public void Dispose() {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

    /// <summary>
    /// Renders Flex fluid particles as a screen-space surface: ellipsoid depth is drawn offscreen,
    /// optionally blurred, and then resolved into the current frame buffer.
    /// </summary>
    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class RenderFluids : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SeldaVik.Graphics.Direct3D11.Particles.FlexFluidRenderingShaders shaders;

        private BlitShaders blitShaders;
        private SceneRenderer.DepthMapShaders depthMapShaders;

        private RenderState ellipsoidRenderState;
        private RenderState fullTriRenderState;


        /// <summary>
        /// Holds one Vector3 that carries blur radius, scale and falloff as x, y and z; it is
        /// rewritten on every blur pass.
        /// </summary>
        private DynamicConstantBuffer blurCBuffer;
        /// <summary>
        /// These defaults are overwritten by every Ellipsoids call before any draw runs.
        /// </summary>
        private float blurRadiusWorld = 10.0f;
        private float blurScale = 1;
        private float blurFalloff = 1;

        private SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem;
        private bool useSmoothedPosition;
        private SharpDX.Matrix world;
        private bool enableBlur;
        private SceneRenderer.IDirect3D11PixelMaterial pixelMaterial;

        public RenderFluids(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new SeldaVik.Graphics.Direct3D11.Particles.FlexFluidRenderingShaders(graphicsDevice));
            // Blit and depth-map shader collections are used by the full-screen resolve passes
            // after the ellipsoid pass.
            blitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new BlitShaders(graphicsDevice));
            depthMapShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new SceneRenderer.DepthMapShaders(graphicsDevice));


            ellipsoidRenderState = graphicsDevice.RenderStates.Combined.GetState(SeldaVik.Core.Graphics.RenderStatePreset.Default3dNoCull);
            // The Solid2d preset is used for the full-screen triangle passes (blur and plain
            // blit); the no-cull preset is used for the particles.
            fullTriRenderState = graphicsDevice.RenderStates.Combined.GetState(SeldaVik.Core.Graphics.RenderStatePreset.Solid2d);

            // Sized for a single Vector3, matching the three blur values written in BlurDepth.
            blurCBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Vector3>();
        }

        /// <summary>
        /// Stores all settings and returns a command bound to Draw. A null pixelMaterial selects
        /// the plain blit resolve, and enableBlur false skips the blur pass.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.flex.renderfluids", "RenderFluids", "Direct3D11", SubCategory = "Flex", Author = "Alex Doe", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem Ellipsoids(SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem, SharpDX.Matrix world, bool useSmoothedPosition = true, bool enableBlur = true, float blurRadiusWorld = 10, float blurScale = 1, float blurFalloff = 1, SceneRenderer.IDirect3D11PixelMaterial pixelMaterial = null) {
            this.particleSystem = particleSystem;
            this.useSmoothedPosition = useSmoothedPosition;
            this.world = world;
            this.blurRadiusWorld = blurRadiusWorld;
            this.blurFalloff = blurFalloff;
            this.blurScale = blurScale;
            this.pixelMaterial = pixelMaterial;
            this.enableBlur = enableBlur;
            return LayerRenderer.RenderLayerItem.Command("Draw Ellipsoids", Draw);
        }

        void Draw(LayerRenderer.RenderLayerContext layerContext) {
            var graphicsContext = layerContext.GraphicsContext;
            if (particleSystem != null) {
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso1)) {
                    return;
                }
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso2)) {
                    return;
                }
                if (!particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso3)) {
                    return;
                }
                // In the shadow-map phase, ellipsoids are drawn straight into the current frame
                // buffer. The offscreen targets, blur and resolve are skipped, and no cache locks
                // are taken.
                if (layerContext.RenderPhase == Core.Graphics.RenderPhaseType.ShadowMap) {
                    DrawEllipsoids(layerContext);
                    return;
                }

                var cache = graphicsDevice.ResourceCache;
                // Pooled resources are looked up by description, keyed on the current frame buffer
                // size, so a resize locks resources of the new size. All three locks are released
                // at the end of Draw.
                var depthBufferKey = new DepthBufferDesc { Format = DepthFormat.d32, Size = layerContext.FrameBufferSize };
                var depthLock = cache.LockDepthStencil(depthBufferKey);

                var textureKey = new RenderTargetDesc { Format = SharpDX.DXGI.Format.R32_Float, IsComputeVisible = false, MipChain = false, MipChainSliceAccess = false, Size = layerContext.FrameBufferSize };
                var renderTargetLock = cache.LockRenderTarget(textureKey);

                // Same description as the first target; it is the blur destination while the first
                // target is bound for reading.
                var textureKey2 = new RenderTargetDesc { Format = SharpDX.DXGI.Format.R32_Float, IsComputeVisible = false, MipChain = false, MipChainSliceAccess = false, Size = layerContext.FrameBufferSize };
                var renderTargetLock2 = cache.LockRenderTarget(textureKey2);

                // Depth is cleared to 1.0 and the float target to black, so pixels no particle
                // covers read 0 in the single red channel.
                graphicsContext.ClearDepth(depthLock.Resource.DepthView, 1.0f, 0);
                graphicsContext.ClearRenderTarget(renderTargetLock.Resource.RenderView, SharpDX.Color4.Black);
                // Pairs the private depth buffer with the float target, so the ellipsoid pass
                // depth-tests only against itself and not against the scene depth.
                graphicsContext.PushFrameBuffer(
                    FrameBufferView.FromDepthAndRenderViews(
                        depthLock.Resource.DepthView,
                        renderTargetLock.Resource.RenderView));

                DrawEllipsoids(layerContext);
                graphicsContext.PopFrameBuffer();
                // The unblurred target goes into pixel slot 0. When blur is on, BlurDepth reads
                // it, and the blurred target then takes slot 0. Otherwise the resolve step reads
                // the unblurred one.
                graphicsContext.ResourceBindings.AttachTextureReadView(renderTargetLock.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);
                if (enableBlur) {
                    graphicsContext.PushFrameBuffer(renderTargetLock2.Resource.FrameBuffer);
                    BlurDepth(graphicsContext);
                    graphicsContext.PopFrameBuffer();
                    graphicsContext.ResourceBindings.AttachTextureReadView(renderTargetLock2.Resource.ReadView, 0, ResourceBindingStageFlags.Pixel);
                }


                // In depth-only phases, the target is resolved through the scene renderer's
                // depth-map pixel shader instead of a colour blit.
                if (layerContext.RenderPhase.IsDepthOnly()) {
                    graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                    graphicsContext.SetPipelineState(blitShaders.BlitTextureCustom(depthMapShaders.GetDepthPixelShader()));
                    graphicsContext.PushState(ellipsoidRenderState);
                    // With triangle-list topology and no layout, three vertices form one
                    // full-screen triangle.
                    graphicsContext.DrawPoints(3, 0);
                    graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.PopState();
                } else if (pixelMaterial == null) {
                    // With no material, the texture in slot 0 is copied as it is into the current
                    // frame buffer.
                    BlitBlurredDepth(layerContext.GraphicsContext);
                } else {
                    var options = pixelMaterial.GetMaterialOptions(layerContext.RenderPhase);
                    // Only texture coordinates are requested from the vertex source; every other
                    // input is switched off for this full-screen pass.
                    var sourceRequest = new Core.Graphics.RenderPipeline.VertexSourceResult
                    {
                        MaterialId = false,
                        NormalVector = false,
                        ObjectId = false,
                        TangentSpace = false,
                        TextureCoordinates = true,
                        VertexColor = false,
                        WorldPosition = false
                    };
                    // The material builds its pixel shader from this request and the current
                    // phase. That shader then becomes the pixel stage of the custom blit pipeline.
                    var pixelShader = pixelMaterial.GetPixelShader(ref sourceRequest, layerContext.RenderPhase);
                    pixelMaterial.Prepare(layerContext);
                    graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                    graphicsContext.SetPipelineState(blitShaders.BlitTextureCustom(pixelShader));
                    graphicsContext.DrawPoints(3, 0);
                    graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                }

                // Reached only after all three locks were taken; the early returns above happen
                // before any lock, so each lock taken here is released.
                depthLock.Unlock();
                renderTargetLock.Unlock();
                renderTargetLock2.Unlock();
            }
        }

        /// <summary>
        /// Shared by the shadow path and the offscreen path. The caller must already have checked
        /// that the particle system is non-null and has the three anisotropy attributes.
        /// </summary>
        private void DrawEllipsoids(LayerRenderer.RenderLayerContext layerContext) {
            var graphicsContext = layerContext.GraphicsContext;
            layerContext.SetWorldMatrix(graphicsContext, ref world);
            SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute positionAttribute = SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Position;
            if (useSmoothedPosition && particleSystem.HasAttribute(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position)) {
                positionAttribute = SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position;
            }
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(positionAttribute), 0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso1), 1, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso2), 2, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Aniso3), 3, ResourceBindingStageFlags.Vertex);
            graphicsContext.SetPipelineState(shaders.EllipsoidsPipelineState(positionAttribute == SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Flex_Smooth_Position));
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            graphicsContext.PushState(ellipsoidRenderState);
            particleSystem.DrawPoints(layerContext.GraphicsContext);
            graphicsContext.PopState();
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Reads the texture the caller bound in pixel slot 0 and writes into the current frame
        /// buffer. It detaches slot 0 afterwards, so the caller must bind the blurred result before
        /// the next pass.
        /// </summary>
        private void BlurDepth(Direct3D11GraphicsContext graphicsContext) {
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            graphicsContext.PushState(fullTriRenderState);
            graphicsContext.SetPipelineState(shaders.DepthBlurPipelineState());
            // Packs radius, scale and falloff into x, y and z; for example the defaults 10, 1, 1
            // become (10, 1, 1).
            graphicsContext.WriteConstantBuffer<Vector3>(blurCBuffer,new Vector3(blurRadiusWorld, blurScale, blurFalloff));
            graphicsContext.ResourceBindings.AttachConstantBuffer(blurCBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopState();
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Copies whatever texture is bound in pixel slot 0, blurred or not, with a full-screen
        /// triangle and then unbinds it.
        /// </summary>
        private void BlitBlurredDepth(Direct3D11GraphicsContext graphicsContext) {
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            graphicsContext.PushState(fullTriRenderState);
            graphicsContext.SetPipelineState(blitShaders.BlitTexture());
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.PopState();
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Releases the fluid shader collection and disposes the blur constant buffer.
        /// </summary>
        public void Dispose() {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            this.blurCBuffer.Dispose();
        }
    }
}
namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Builds Flex springs from a geometry's triangles: the operator stores the settings and
    /// returns Apply, which the solver later calls.
    /// </summary>
    [ServiceImporter] [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexGeometrySpringBuildAction : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Geometry geometry;
        private bool enabled;
        private bool pushTriangles;
        private float stiffness = 1;

        public FlexGeometrySpringBuildAction(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Captures the settings and returns Apply as a delegate; no geometry is read until the
        /// solver invokes it.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.flex.geometrysprings", "GeometrySprings", "Flex", SubCategory = "Direct3D11", Author = "Alex Doe", Help = "")]
        [Operator(false)]
        public Action<Solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext> This([Default(true)] bool enabled, Geometry geometry, bool pushTriangles = false, float stiffness = 1) {
            this.geometry = geometry;
            this.enabled = enabled;
            this.stiffness = stiffness;
            this.pushTriangles = pushTriangles;
            return Apply;
        }

        /// <summary>
        /// Runs only when enabled and a geometry is set. Each run reads the geometry back from the
        /// GPU and rebuilds the full spring set.
        /// </summary>
        private void Apply(Solver solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext behaviourContext) {
            if (enabled && geometry != null) {
                int stride = geometry.ReadVertexCountDebug(graphicsDevice.GraphicsContext);
                int indexCount = geometry.ReadIndexCountDebug(graphicsDevice.GraphicsContext);
                RawBufferReadView posView;
                geometry.TryGetReadView("POSITION", out posView);
                RawBufferReadView normalView;
                geometry.TryGetReadView("NORMAL", out normalView);
                RawBufferReadView faceView;
                geometry.TryGetIndexBufferReadView(out faceView);

                Vector3[] vert = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posView.ParentBuffer);
                // Normals are read back only when the geometry has a NORMAL view; otherwise norm
                // stays null.
                Vector3[] norm = normalView != null ? graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(normalView.ParentBuffer) : null;
                // The same index buffer is read twice: once as Int3 triangles for the spring loop,
                // and once as flat ints for the dynamic triangles.
                Int3[] faceIndices = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(faceView.ParentBuffer);
                int[] indices = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<int>(faceView.ParentBuffer);

                List<float> restLength = new List<float>();
                List<int> springIndices = new List<int>();
                List<float> springStiffness = new List<float>();
                // Integer division drops any leftover indices. For example, indexCount 36 gives 12
                // triangles, 36 springs and 72 spring indices.
                int tricount = indexCount / 3;
                for (int i = 0; i < tricount; i++) {
                    Int3 face = faceIndices[i];
                    var p0 = vert[face.X];
                    var p1 = vert[face.Y];
                    var p2 = vert[face.Z];

                    // Each triangle adds three springs, X-Y, Y-Z and Z-X, whose rest length is the
                    // current edge length in the geometry. An edge shared by two triangles is
                    // added once per triangle, with no merging.
                    springIndices.Add(face.X);
                    springIndices.Add(face.Y);
                    restLength.Add(Vector3.Distance(p0, p1));
                    springStiffness.Add(stiffness);

                    springIndices.Add(face.Y);
                    springIndices.Add(face.Z);
                    restLength.Add(Vector3.Distance(p1, p2));
                    springStiffness.Add(stiffness);

                    springIndices.Add(face.Z);
                    springIndices.Add(face.X);
                    restLength.Add(Vector3.Distance(p2, p0));
                    springStiffness.Add(stiffness);
                }
                // The arrays run in parallel: springIndices has two entries per spring, and
                // restLength and springStiffness have one each, all with the same stiffness value.
                solver.SetSprings(springIndices.ToArray(), restLength.ToArray(), springStiffness.ToArray());
                if (pushTriangles) {
                    // When pushTriangles is set, the flat index array and the Int3 array length
                    // are passed as the triangle list and triangle count.
                    solver.SetDynamicTriangles(indices, null, faceIndices.Length);
                }
            }
        }

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose() {
        }
    }
}
