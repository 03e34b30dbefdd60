/*
 * Builds a fixed lookup table from string system names to the CLR types that implement graph
 * nodes, and answers queries against it. The constructor fills a private dictionary through the
 * private Add helper, one entry per name. Each entry pairs a node type with an optional
 * method-owning type and a method name. After construction no public member adds or removes keys,
 * so the set of names stays as built. Callers test a name with Contains, then read just the node
 * type through GetType or the whole record through GetInfo; both reads index the dictionary
 * directly and throw for absent names.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.App.Bootstrapper
{
	[SeldaVik.Core.Services.ApplicationService("Type Registry")]
	public class TypeRegistry	
	{
		/// <summary>
		/// Wraps the three descriptive values into a fresh NodeInfo and files it under systemname.
		/// The optional methodInfo defaults to a null reference when omitted, but every call in the
		/// constructor passes it explicitly, so the default never takes effect in this class.
		/// </summary>
		private void Add(string systemname, Type nodeType, Type methodType, string methodInfo = null)
		{
			// A new NodeInfo is allocated per call, so two names never share a record object even
			// when their fields are equal. Changing one entry through GetInfo therefore leaves the
			// others untouched.
			var info = new NodeInfo { nodeType = nodeType, methodType = methodType, methodInfo = methodInfo };
			// Indexer assignment rather than Dictionary.Add: a repeated systemname replaces the
			// earlier record instead of throwing ArgumentException, so the last registration of a
			// name wins. A null systemname still throws ArgumentNullException here.
			nodeList[systemname] = info;
		}
		/// <summary>
		/// Keyed with the default string comparer, which is ordinal and case-sensitive, so lookups
		/// must match the registered text exactly, including capitals such as those in the
		/// textureshader and pixelmaterial keys. Field initializers run before the constructor
		/// body, which is why the constructor can call Add even though this field is declared after
		/// that method.
		/// </summary>
		private Dictionary<string, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();
		/// <summary>
		/// Populates the table in one pass. Each line takes one of a few shapes: a node type with
		/// typeof(void) and the text "null"; a function-operator, slicewise or stateful node type
		/// paired with a library type and a method name; or an open generic shader function node
		/// paired with a function type and "null". Method names are stored as text and are not
		/// checked against methodType here.
		/// </summary>
		public TypeRegistry()
		{
			// Entries with typeof(void) as methodType carry no separate method owner; the node
			// type alone describes the node. Their methodInfo is the four-character string "null",
			// not a null reference, so code telling these entries apart has to compare that text
			// or test methodType against typeof(void).
			Add("flt.root.dx11.window", typeof(SeldaVik.Nodes.RootPatch.RenderWindowNode), typeof(void),"null");
			// typeof on SwitchGenericNode<> stores the open generic definition, for which
			// Type.IsGenericTypeDefinition is true. An instance can only be created after type
			// arguments are supplied, for example through MakeGenericType. The same holds for
			// every other entry written with empty angle brackets.
			Add("flt.root.generic.switch", typeof(SeldaVik.Nodes.Automaton.Generic.SwitchGenericNode<>), typeof(void),"null");
			// Function-operator shape: the node type is the shared RootFunctionOperatorNode. What
			// tells this node apart from the many others with the same node type is the pair of
			// methodType and methodInfo, here Static and "StaticValue".
			Add("flt.library.base.generics.static.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Static),"StaticValue");
			Add("flt.library.assets.audio", typeof(SeldaVik.Nodes.Automaton.AudioAsset), typeof(void),"null");
			// "Apply" is the method name for many different owning types in this table, so
			// methodInfo means something only together with methodType. SimpleMixer with "Apply"
			// and VignetteUnit with "Apply" are separate, unrelated entries.
			Add("flt.library.graphics.direct3d11.compositing.simplemixer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SimpleMixer),"Apply");
			Add("flt.library.maths.vectors.size2.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsJoin),"Size2dJoin");
			Add("flt.library.graphics.direct3d11.compositing.vignetteunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.VignetteUnit),"Apply");
			Add("flt.library.graphics.direct3d11.renderers.effectProcessor.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.EffectProcessor),"ApplyEffects");
			Add("flt.library.base.timing.framelimiter.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Timing.FrameLimiterNode),"Do");
			Add("flt.automaton.rootpatch", typeof(SeldaVik.Graph.Model.Root.RootSubPatchNodeInstance), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.primitives.icosphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d),"IcoSphere");
			Add("flt.library.graphics.direct3d11.layers.group.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RenderGroupLayer),"Group");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.hbao.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Hbao),"Apply");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DepthOfField),"Apply");
			// Several keys share TextureShaderNode as node type and differ only in their trailing
			// segment. For these the distinction lies in the key itself, not in the stored record:
			// GetInfo for this key and for the Gradient2Y key return records with equal field
			// values.
			Add("flt.library.direct3d11.textureshader.Glow", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.tonemap.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Tonemap),"Apply");
			Add("flt.library.graphics.direct3d11.renderpipeline.drawobject.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DrawObject),"SolidColor");
			// Keys are matched exactly as written, so this one must be looked up with the
			// verterxsources segment spelled as it appears here; any other spelling makes Contains
			// return false.
			Add("flt.library.graphics.direct3d11.verterxsources.singlegeometry.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometryVertexSource),"Self");
			Add("flt.library.graphics.direct3d11.pixelmaterials.pbrmetallic.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.PbrMetallicMaterial),"Self");
			// Worked lookup: this key yields nodeType RootStatelessFunctionSlicewiseNode,
			// methodType Transforms and methodInfo "UniformScale". The operator.root key further
			// down yields the same methodType and method name but RootFunctionOperatorNode. The
			// same library method is thus reachable through two node types, chosen by the key
			// suffix.
			Add("flt.library.maths.transforms.uniformscale.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms),"UniformScale");
			Add("flt.library.direct3d11.textureshader.VolumeFog_Test", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.volumes.iqnoise3d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.iqNoise3dVolumeNode),"Apply");
			Add("flt.library.graphics.scene.camera.viewprojection.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Scene.CameraUtils),"ViewProjection");
			Add("flt.library.maths.transforms.invert.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Invert");
			Add("flt.library.graphics.scene.camera.getposition.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Scene.CameraUtils),"Position");
			// Twin of the slicewise UniformScale entry above; only nodeType differs between the
			// two records.
			Add("flt.library.maths.transforms.uniformscale.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"UniformScale");
			// RenderStateFunctions.Sampler is registered here as an operator and again below as a
			// slicewise entry, mirroring the UniformScale pair. Blend on the same type is also
			// registered in both forms, while Rasterizer and DepthStencil appear only as
			// operators.
			Add("flt.library.graphics.direct3d11.states.sampler.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"Sampler");
			Add("flt.library.graphics.direct3d11.compositing.fxaa.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.FxaaTFX),"Apply");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.bloom.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Bloom),"Apply");
			Add("flt.library.graphics.lights.point.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic),"JoinPointLight");
			Add("flt.library.graphics.direct3d11.compositing.generators.noises.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Noise),"Apply");
			Add("flt.library.graphics.direct3d11.compositing.generators.wave.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Wave),"Apply");
			Add("flt.library.graphics.direct3d11.compositing.generators.iqnoise.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.iqNoise),"Apply");
			Add("flt.root.generic.output", typeof(SeldaVik.Nodes.Root.Generic.RootOutputGenericNode<>), typeof(void),"null");
			Add("flt.library.graphics.scene.camera.positionrotationpersp.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Scene.CameraLibrary),"CameraFromPosePersp");
			// Stateful-operator shape: the node type is the open generic
			// RootStatefulOperatorNode<>. Unlike the shader function entries it still names a
			// method, here Filter on LinearFilterLibrary2. The other RootStatefulOperatorNode<>
			// entries, such as FirstFrame, Stopwatch and the random generators, use the same
			// layout.
			Add("flt.library.base.animation.linearfilter3.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.LinearFilterLibrary2),"Filter");
			// SeldaVik.Library.Generic.Add here is a type whose ElementAt method is referenced,
			// not this class's private Add method; the full qualification keeps the two apart. The
			// Count entry below points at the same type.
			Add("flt.library.base.generics.elementat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Add),"ElementAt");
			Add("flt.library.maths.transforms.translate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Translate");
			Add("flt.library.graphics.renderoptions.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.RenderOptions),"Options");
			Add("flt.library.graphics.direct3d11.renderers.sceneRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SceneRendererNode),"RenderSceneToTexture");
			Add("flt.library.graphics.direct3d11.renderers.textureRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.TextureRenderer),"RenderToTexture");
			Add("flt.library.direct3d11.renderlayershader", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.primitives.rectangle.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d),"Rectangle");
			Add("flt.library.graphics.direct3d11.layers.castshadows.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RenderFilterLayers),"CastShadows");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.fxaa.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Fxaa),"Apply");
			Add("flt.library.maths.size2.split.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsSplit),"Size2Split");
			Add("flt.root.generic.input", typeof(SeldaVik.Nodes.Root.Generic.RootInputGenericNode<>), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.primitives.grid.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d),"Grid");
			// "This" is stored as ordinary method-name text, like "Self" elsewhere. Nothing in
			// this class gives either value any special meaning.
			Add("flt.library.graphics.direct3d11.gpugeometry.applymodifiers.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.AppyModifiers),"This");
			Add("flt.library.graphics.direct3d11.gpugeometry.displacevertex.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.VertexDisplaceHostNode),"This");
			// Shader function entries pair the open generic ShaderFunctionNode<> with a function
			// type in methodType and the text "null" as methodInfo. Keys of this kind contain a
			// double dot. The dictionary treats the key as opaque text, so that sequence must be
			// reproduced exactly in lookups.
			Add("flt.library.direct3d11.functions.displacersDisplacePerlin..perlinDisplace", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.generatenormals.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GenerateVertexNormalsModifier),"This");
			Add("flt.library.graphics.direct3d11.verterxsources.spline.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SplineVertexSource),"Self");
			Add("flt.library.base.arithmetic.mulfloat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Arithmetic),"Multiply");
			Add("flt.library.graphics.direct3d11.renderers.structuredbufferrenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.StructuredBufferRenderer),"Apply");
			Add("flt.library.direct3d11.renderlayercomputeshader", typeof(SeldaVik.Nodes.Direct3D11.LayerShaderComputeScriptNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.primitives.dispatcherX.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DispatcherNodes),"CreateDispatcherX");
			Add("flt.library.graphics.direct3d11.geometry.readview.get.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometryInfo),"GetBuffer");
			Add("flt.library.collections.generic.concatscalar.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations),"ConcatScalar");
			Add("flt.library.graphics.direct3d11.textures.value1d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ValueTexture1d),"Create");
			Add("flt.library.direct3d11.pixelmaterial2", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void),"null");
			Add("flt.library.base.animation.firstframe.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.BoolAnimations),"FirstFrame");
			Add("flt.library.graphics.direct3d11.gpugeometry.generatetangents.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GenerateVertexTangentsModifier),"This");
			// Asset entries such as this one and the geometry asset register a type from the
			// Library namespace directly as nodeType, with no method owner. nodeType therefore
			// does not always come from a Nodes or Runtime namespace.
			Add("flt.library.assets.texture2d", typeof(SeldaVik.Library.Graphics.Direct3D11.AssetTexture2d), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.primitives.sphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d),"Sphere");
			Add("flt.library.maths.color.rgbjoin.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.ColorFunctors),"RGBJoin");
			Add("flt.library.graphics.direct3d11.particles.system.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemNode),"This");
			Add("flt.library.graphics.direct3d11.particles.systemproperties.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemProp),"This");
			Add("flt.library.graphics.direct3d11.particles.emitters.multishapeemitter.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.MultiShapeEmitter),"This");
			Add("flt.library.graphics.direct3d11.buffers.random1d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RandomBuffer),"Random1d");
			Add("flt.library.direct3d11.renderlayerslicewiseshader", typeof(SeldaVik.Nodes.Direct3D11.ShaderSlicewiseNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.buffers.structuredbuffer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.StructuredBufferGeneric),"Create");
			Add("flt.library.graphics.direct3d11.particles.behaviours.constantforce.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ConstantForceBehaviour),"This");
			Add("flt.library.direct3d11.forcefieldscale", typeof(SeldaVik.Nodes.Direct3D11.ForceFieldScaleShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.CurlNoiseForceBehaviour),"This");
			// The hyphen in this key is just part of the text. No member here splits or parses
			// keys, so segments carry no meaning to the registry itself.
			Add("flt.library.maths.vectors.xz-y.join.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.VectorsJoin),"Vector3dxYzJoin");
			Add("flt.library.collections.generators.randomfloat.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Collections.Generators.RandomGenerators1d),"FloatRandomGenerator");
			Add("flt.library.graphics.direct3d11.primitives.rectanglearray.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives2d),"RectangleArray");
			Add("flt.library.direct3d11.vertexmodifier.shader", typeof(SeldaVik.Nodes.Direct3D11.VertexModifierShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.tube.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.TubeModifier),"This");
			Add("flt.library.direct3d11.functions.displacersDisplaceNoise..iqNoiseDisplace", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction),"null");
			Add("flt.library.direct3d11.functions.operatorsAbsolute..Absolute", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.OperatorFunction),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.pyramid.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.PyramidModifier),"This");
			Add("flt.library.direct3d11.functions.predicates.TrianglesGenerationPredicates..GenerationEqual", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.TrianglePredicateFunction),"null");
			Add("flt.library.graphics.direct3d11.primitives.cylinder.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.GeometricPrimitives3d),"Cylinder");
			Add("flt.library.base.generics.count.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Generic.Add),"Count");
			Add("flt.library.graphics.direct3d11.states.rasterizer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"Rasterizer");
			Add("flt.library.graphics.direct3d11.gpugeometry.ring.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.RingModifier),"This");
			Add("flt.library.collections.generators.disccircle.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Collections.Generators.RandomGenerators2d),"GenerateDiscCircle");
			Add("flt.library.direct3d11.forcefield", typeof(SeldaVik.Nodes.Direct3D11.ForceFieldShaderNode), typeof(void),"null");
			Add("flt.library.direct3d11.postintegrate", typeof(SeldaVik.Nodes.Direct3D11.PostIntegrateParticleShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.subdivideedges.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SubdivideEdgesModifier),"This");
			Add("flt.library.graphics.direct3d11.layers.stencilbits.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.StencilBits),"Do");
			Add("flt.library.graphics.direct3d11.verterxsources.sprtie.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SpriteVertexSource),"Self");
			Add("flt.library.graphics.direct3d11.particles.getbufferview.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ParticleSystemFunctions),"GetBuffer");
			Add("flt.library.graphics.direct3d11.particles.emitinfo.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ReadEmitInfo),"This");
			Add("flt.library.collections.direct3d11.concattotexturearray.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Texture.ConcatToTextureArray),"DoMerge");
			Add("flt.library.direct3d11.pixelmaterial.Sprite_ArrayClip", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void),"null");
			// "SolidColor" is the method name on a number of unrelated layer and renderer types,
			// including SpriteRendererNode, SolidColorLayer, TexturedLayer and DrawObject. This
			// again shows that a method name resolves only together with methodType.
			Add("flt.library.graphics.direct3d11.layers.sprites.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SpriteRendererNode),"SolidColor");
			Add("flt.library.graphics.direct3d11.buffers.random3d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RandomBuffer),"Random3d");
			Add("flt.library.graphics.direct3d11.layers.bufferspritesource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.BufferSpriteSource),"This");
			Add("flt.library.graphics.direct3d11.states.blend.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"Blend");
			Add("flt.library.assets.geometry", typeof(SeldaVik.Library.Graphics.Direct3D11.AssetGeometry), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.layers.solidcolor.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SolidColorLayer),"SolidColor");
			Add("flt.library.graphics.builders.primitives.icosphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Generators3d),"IcoSphere");
			Add("flt.library.graphics.direct3d11.primitives.splinevertexgenerator.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SplineVertexGenerator),"Apply");
			Add("flt.library.graphics.direct3d11.forward.pbrmetallicspline.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.PbrMetallicSpline),"SolidColor");
			// The key uses sceneDeferredRenderer while the type is SceneDefferedRendererNode.
			// Lookups go by the key text alone, so renaming the type would not change the key, and
			// changing the key would not touch the type.
			Add("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SceneDefferedRendererNode),"RenderSceneToTexture");
			Add("flt.library.graphics.direct3d11.scene.postprocessing.bokeh.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Bokeh),"Apply");
			Add("flt.library.maths.transforms.translatevector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms),"TranslateVector");
			// The key's segment and the stored method name need not match: the repeat key maps to
			// SpreadOperations with "Select". Code that derived a method name from the key instead
			// of reading methodInfo would get a different name.
			Add("flt.library.collections.generic.repeat.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations),"Select");
			Add("flt.library.maths.vectors.3d.transformcoordinatevector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Vectors3Ops),"TransformCoordinateVector");
			Add("flt.library.graphics.direct3d11.forward.pbrmetallicsimple.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.PbrMetallicSimple),"SolidColor");
			Add("flt.library.graphics.builders.primitives.sphere.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Generators3d),"Sphere");
			Add("flt.library.maths.vectors.xy.split.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.VectorsSplit),"Vector2dSplit");
			Add("flt.library.maths.vectors.xyz.join.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.VectorsJoin),"Vector3dJoin");
			Add("flt.library.collections.generators.randomvector3.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Collections.Generators.RandomGenerators3d),"Generate");
			Add("flt.library.maths.transforms.rotatevector.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms),"RotateVector");
			Add("flt.library.collections.generic.hold.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.SpreadOperations),"Hold");
			Add("flt.library.direct3d11.textureshader.Gradient2Y", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.verterxsources.instancedgeometry.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.InstancedGeometryVertexSource),"Self");
			Add("flt.library.maths.transforms.transpose.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Transforms),"Transpose");
			Add("flt.library.maths.transforms.translatevector.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"TranslateVector");
			// The bare textureshader key is a separate entry from suffixed ones such as
			// textureshader.Glow. Contains and GetInfo do exact matching with no prefix fallback,
			// so an unregistered suffix does not resolve to this entry.
			Add("flt.library.direct3d11.textureshader", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.compositing.hscb.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.HSCB),"Apply");
			Add("flt.library.graphics.lights.directional.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Lights.LightsBasic),"JoinDirectionalLight");
			Add("flt.library.maths.quaternion.eulerquaternionset.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Quaternions),"EulerSet");
			Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Normals_clip", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void),"null");
			// This entry takes its node type from the ShaderGraph nodes namespace rather than the
			// Direct3D11 nodes namespace. It still follows the same void-and-"null" shape as the
			// other plain node entries.
			Add("flt.library.direct3d11.geometryvertexSource", typeof(SeldaVik.Runtime.ShaderGraph.Nodes.GeometryVertexSourceNodeInstance), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.applyquadmodifiers.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.AppyQuadModifiers),"This");
			Add("flt.library.graphics.direct3d11.gpugeometry.quads.subdividecenter.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SubdivideCenterQuadModifier),"This");
			Add("flt.library.direct3d11.functions.predicates.QuadsNoisePredicates..iqNoisePredicateGreaterQuad", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction),"null");
			Add("flt.library.graphics.direct3d11.modifiers.generationSettings.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ModifierGenerationSettings),"Set");
			Add("flt.library.graphics.direct3d11.gpugeometry.quads.window.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.WindowQuadModifier),"This");
			Add("flt.library.direct3d11.functions.predicates.QuadsGenerationPredicates..GenerationEqualQuad", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction),"null");
			Add("flt.library.direct3d11.functions.operatorsAbsClamp..AbsClamp", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.OperatorFunction),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.quads.extrudebevel.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ExtrudeBevelQuadModifier),"This");
			Add("flt.library.graphics.direct3d11.quadprimitives.rectangle.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.QuadGeometricPrimitives),"Rectangle");
			Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Normals", typeof(SeldaVik.Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void),"null");
			Add("flt.library.maths.transforms.rotate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Rotate");
			Add("flt.library.graphics.direct3d11.quadprimitives.sphere.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.QuadGeometricPrimitives),"Sphere");
			// The sceneRenderer, sceneDeferredRenderer and sceneForwardRenderer keys all store
			// "RenderSceneToTexture" as the method, each on its own renderer type. methodType
			// alone selects which implementation a caller reaches.
			Add("flt.library.graphics.direct3d11.renderers.sceneForwardRenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.SceneForwardRendererNode),"RenderSceneToTexture");
			Add("flt.library.graphics.direct3d11.compositing.maskproperties.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.EffectMaskProperties),"BlendUnitProperties");
			Add("flt.library.graphics.direct3d11.compositing.discblurunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DiscBlur),"Pixelize");
			Add("flt.library.graphics.direct3d11.compositing.shiftrgbunit.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ShiftRGBUnit),"Apply");
			Add("flt.library.graphics.direct3d11.compositing.multimixer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.MultiMixer),"Apply");
			Add("flt.library.graphics.direct3d11.compositing.blendunitnode.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.BlendUnitFunctions),"BlendUnit");
			Add("flt.library.graphics.direct3d11.compositing.blendunitproperties.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.BlendUnitFunctions),"BlendUnitProperties");
			Add("flt.library.direct3d11.textureshader.LdrPassTrough", typeof(SeldaVik.Nodes.Direct3D11.TextureShaderNode), typeof(void),"null");
			Add("flt.library.graphics.direct3d11.layers.drawtextured.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.TexturedLayer),"SolidColor");
			Add("flt.library.base.animation.stopwatch.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.FloatTimeAnimations),"Stopwatch");
			// ClipToTextureNodes contributes two entries, GetClipTextureColor here and
			// GetClipTextureValue further down, each reached through its own key.
			Add("flt.library.graphics.cliptotexturecolor.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Timeline.ClipToTextureNodes),"GetClipTextureColor");
			Add("flt.library.graphics.direct3d11.gpugeometry.projectuvplanar.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ProjectUVPlanarModifier),"This");
			Add("flt.library.graphics.direct3d11.gpugeometry.size.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SizeModifier),"This");
			Add("flt.library.direct3d11.functions.displacersDisplaceNoiseDelayAxis..DisplaceNoiseDelayAxis", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction),"null");
			Add("flt.library.graphics.direct3d11.layers.drawmetaballs.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.DrawMetaballsLayer),"SolidColor");
			Add("flt.library.maths.boundingsphere.join.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.BoundingSphereFunctionss),"JoinSphere");
			Add("flt.library.graphics.direct3d11.renderers.volumerenderer.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.VolumeRenderer),"Render");
			Add("flt.library.graphics.direct3d11.generators.marchingcubes.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.MarchingCubesNode),"Apply");
			Add("flt.library.maths.vectors.3d.lerp.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Vectors3Ops),"Lerp2");
			// Slicewise counterpart of the Sampler operator entry above: identical methodType and
			// methodInfo, different nodeType.
			Add("flt.library.graphics.direct3d11.states.sampler.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"Sampler");
			Add("flt.library.base.valuemap.mapclamp.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.ValueMaps),"MapClamp");
			// Slicewise entries are not limited to vector and transform helpers; Arithmetic.Add
			// appears here as slicewise, while Multiply on the same type is registered only as an
			// operator under the mulfloat key.
			Add("flt.library.base.arithmetic.addfloat.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.Arithmetic),"Add");
			Add("flt.library.direct3d11.functions.predicates.TrianglesWithinPredicates..WithinSphere", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.TrianglePredicateFunction),"null");
			Add("flt.library.direct3d11.functions.displacersDisplaceConstant..DisplaceConstant", typeof(SeldaVik.Nodes.Direct3D11.ShaderFunctionNode<>), typeof(SeldaVik.Graphics.Direct3D11.GpuGeometry.DisplaceFunction),"null");
			Add("flt.library.graphics.direct3d11.gpugeometry.decimate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.DecimateModifier),"This");
			Add("flt.library.graphics.direct3d11.gpugeometry.buildtube.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles.BuildTubeModifier),"This");
			Add("flt.library.graphics.cliptotexture1d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Timeline.ClipToTextureNodes),"GetClipTextureValue");
			Add("flt.library.graphics.direct3d11.states.depthstencil.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"DepthStencil");
			Add("flt.library.maths.color.hsljoin.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Maths.ColorFunctors),"HSLJoin");
			Add("flt.library.operators.params.subtract.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Collections.Spreads.GroupArithmetic),"SubtractValue");
			Add("flt.library.graphics.direct3d11.layers.segments.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.LineSegmentRendererNode),"SolidColor");
			Add("flt.library.graphics.direct3d11.layers.curvesegmentsource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.CurveSegmentSource),"This");
			Add("flt.library.graphics.direct3d11.linesegment.extruders.tube.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.LineSegmentTubeExtruder),"This");
			Add("flt.library.maths.transforms.identity.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Identity");
			Add("flt.library.graphics.direct3d11.layers.particlesource.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.ParticlerSegmentSource),"This");
			Add("flt.library.graphics.direct3d11.particles.emitters.shapeemitter.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.ShapeEmitter),"This");
			Add("flt.library.maths.transforms.transform3dvector.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Transform3d");
			Add("flt.library.base.animation.random.operator.root", typeof(SeldaVik.Core.Nodes.Automaton.RootStatefulOperatorNode<>), typeof(SeldaVik.Library.Animation.Randomize),"Random");
			// Slicewise counterpart of the Blend operator entry. As with Sampler, the choice
			// between the two forms depends entirely on which key a caller looks up.
			Add("flt.library.graphics.direct3d11.states.blend.slicewise.root", typeof(SeldaVik.Runtime.Graph.RootStatelessFunctionSlicewiseNode), typeof(SeldaVik.Library.Graphics.Direct3D11.States.RenderStateFunctions),"Blend");
			Add("flt.library.graphics.direct3d11.particles.behaviours.morphorigin.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.Particles.MorphOriginBehaviour),"This");
			Add("flt.library.maths.vectors.xyz.join.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.VectorsJoin),"Vector3dJoin");
			Add("flt.library.graphics.direct3d11.compositing.premultiply.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.PremultiplyTFX),"Apply");
			Add("flt.library.maths.transforms.transform2d.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Maths.Transforms),"Transform2d");
			// Last registration. Once the constructor returns, the set of keys is fixed, because
			// only the private Add writes to nodeList and nothing but this constructor calls it.
			Add("flt.library.graphics.direct3d11.layers.renderstate.operator.root", typeof(SeldaVik.Runtime.Graph.RootFunctionOperatorNode), typeof(SeldaVik.Library.Graphics.Direct3D11.RenderStateLayer),"SolidColor");
		}

		/// <summary>
		/// Existence test intended to precede GetType or GetInfo, which do not guard against absent
		/// names. Matching is exact and case-sensitive.
		/// </summary>
		public bool Contains(string systemname)
		{
			// Dictionary.ContainsKey throws ArgumentNullException for a null key, so a null
			// systemname raises an error rather than returning false.
			return nodeList.ContainsKey(systemname);
		}

		/// <summary>
		/// Returns only the node type for a name. This is an overload taking a string, separate
		/// from the parameterless object.GetType, so calling GetType() with no argument still
		/// returns the registry's own runtime type.
		/// </summary>
		public Type GetType(string systemname)
		{
			// Indexes the dictionary without checking, so an unregistered name throws
			// KeyNotFoundException. For open generic entries the returned Type is a generic
			// definition that cannot be instantiated as is.
			return nodeList[systemname].nodeType;
		}
		/// <summary>
		/// Returns the full record for a name, using the same unchecked indexing as GetType, so
		/// unknown names throw KeyNotFoundException.
		/// </summary>
		public NodeInfo GetInfo(string systemname)
		{
			// The stored NodeInfo object itself is returned, not a copy. Its fields are public and
			// writable, so assigning to them through the result changes what later lookups of the
			// same name return.
			return nodeList[systemname];
		}

		/// <summary>
		/// Plain mutable record describing one registered name. Add sets its three public fields
		/// once, and callers of GetInfo read them.
		/// </summary>
		public class NodeInfo
		{
			/// <summary>
			/// The type that represents the node. It may be an open generic definition, as with the
			/// entries written with empty angle brackets.
			/// </summary>
			public Type nodeType;
			/// <summary>
			/// The type that owns the referenced method, or typeof(void) for entries that describe
			/// the node by nodeType alone.
			/// </summary>
			public Type methodType;
			/// <summary>
			/// Name of a method on methodType, stored as text and not checked. Entries without a
			/// method hold the text "null"; a null reference appears only if Add is called without
			/// this argument, which the constructor never does.
			/// </summary>
			public string methodInfo;
		}
	}
}
