/*
 * Builds a lookup table that maps string node identifiers to a node type, plus an optional
 * implementing class and method name. The constructor fills the table through repeated calls to
 * the private Add helper. After that the table is only read, through Contains, GetType and
 * GetInfo. All three read the one instance dictionary, so every caller of the same instance sees
 * the same entries. Contains is the only read that returns normally for an unknown key, so it
 * should come first when identifiers arrive from outside. GetInfo hands back the stored entry
 * object, so changes a caller makes to it persist for that instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Model;

using SeldaVik.Core.Nodes.Automaton;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Core.Services;

namespace SeldaVik.App.Bootstrapper
{
    /// <summary>
    /// The attribute tags the class with the text "Type Registry". The table is an instance field,
    /// not static, so each constructed TypeRegistry builds and owns its own dictionary.
    /// </summary>
    [ApplicationService("Type Registry")]
    public class TypeRegistry
    {
        /// <summary>
        /// Registers one identifier. It writes through the dictionary indexer rather than
        /// Dictionary.Add, so registering an identifier twice throws nothing: the later call
        /// silently replaces the earlier entry, and the last registration in the constructor wins.
        /// A null systemname throws ArgumentNullException from the dictionary. Lookups use the
        /// default string comparer, which is ordinal and case-sensitive, so the mixed-case segments
        /// below must match saved patches character for character.
        /// </summary>
        void Add(string systemname, Type nodeType, Type methodType, string methodInfo = null)
        {
            // A new NodeInfo is built per call, so no two identifiers share an instance, even when
            // they name the same types and method.
            var nodeInfo = new NodeInfo()
            {
                nodeType = nodeType,
                methodType = methodType,
                methodInfo = methodInfo,
            };

            // Key rule: the identifier text is what saved patches store, so changing or removing a
            // key here makes existing patches that use it fail the Contains check. Node and method
            // types can change behind an identifier without touching the key.
            nodeList[systemname] = nodeInfo;
        }

        /// <summary>
        /// One registry entry. It has public mutable fields and no copy is made on lookup, so a
        /// caller that changes a field through GetInfo changes the entry for every later lookup of
        /// that identifier.
        /// </summary>
        public class NodeInfo
        {
            /// <summary>
            /// The node type to create. Several entries register an open generic here, such as
            /// RootStatefulOperatorNode&lt;&gt;, ShaderFunctionNode&lt;&gt; or
            /// RootStructJoinNode&lt;&gt;; the registry only stores it, so the caller must close it
            /// over a type argument before it can be instantiated.
            /// </summary>
            public Type nodeType;

            /// <summary>
            /// The implementing class. Entries with no implementing class store typeof(void) rather
            /// than null, so "is there a method type" must be tested against typeof(void), not
            /// null. For the ShaderFunctionNode&lt;&gt; and RootStructJoinNode&lt;&gt; entries this
            /// field holds a function or settings type and not a class with a method.
            /// </summary>
            public Type methodType;
            /// <summary>
            /// The method name on methodType. Entries without a method store the four-character
            /// string "null", not a null reference, so a check for null will not find them. The
            /// optional parameter of Add defaults to a real null, but no call in the constructor
            /// leaves it out.
            /// </summary>
            public string methodInfo;
        }    
        /// <summary>
        /// Filled only by the constructor and never cleared or removed from afterwards, so after
        /// construction the set of identifiers is fixed and reads need no further setup.
        /// </summary>
        Dictionary<string, NodeInfo> nodeList = new Dictionary<string, NodeInfo>();

        /// <summary>
        /// Builds the full table at construction. Order matters only for duplicate keys, where the
        /// later line overwrites the earlier one. Identifiers follow a dotted layout. Those ending
        /// in ".operator.root" map to RootFunctionOperatorNode or RootStatefulOperatorNode&lt;&gt;.
        /// Those ending in ".slicewise.root" map to RootStatelessFunctionSlicewiseNode. Those with
        /// a ".." before the last segment map to ShaderFunctionNode&lt;&gt;. The registry itself
        /// does not depend on this layout; any string is a valid key.
        /// </summary>
        public TypeRegistry()
        {   
            //----------------------------------------
            //  ROOT
            //----------------------------------------

            Add("flt.root.generic.switch", typeof(Nodes.Automaton.Generic.SwitchGenericNode<>), typeof(void), "null");

            // Entries whose node type does all the work pair it with typeof(void) and the "null"
            // method marker.
            Add("flt.root.dx11.window", typeof(Nodes.RootPatch.RenderWindowNode), typeof(void), "null");
            // Node types are not confined to one namespace. This one comes from Nodes.Automaton,
            // and the other assets keys (texture2d, geometry, structuredbuffermatrix) use classes
            // from Library.Graphics.Direct3D11 as their node type.
            Add("flt.library.assets.audio", typeof(Nodes.Automaton.AudioAsset), typeof(void), "null");

            // The same node type, TextureShaderNode, is registered under several identifiers: this
            // one, the plain "textureshader" key, Stencil_ResetAlpha, Glow and VolumeFog_Test. The
            // registry gives them identical NodeInfo contents, so any difference between these
            // nodes cannot come from this table.
            Add("flt.library.direct3d11.textureshader.LdrPassTrough", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            
            // From here on, each operator entry binds a shared generic node type to a class and
            // method name. Only the names are stored, as strings; nothing here checks that the
            // method exists or has the right signature, so a wrong name shows up only when the
            // entry is used.
            Add("flt.library.graphics.direct3d11.renderers.effectProcessor.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.EffectProcessor), "ApplyEffects");
            // The class here is VignetteUnit and the method is "Apply". Many compositing and
            // post-processing classes below also register "Apply"; each string is paired with its
            // own methodType, so the entries stay separate.
            Add("flt.library.graphics.direct3d11.compositing.vignetteunit.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.VignetteUnit), "Apply");
            // SimpleMixer and the multimixer entry further down both use "Apply" on different
            // classes, under different keys.
            Add("flt.library.graphics.direct3d11.compositing.simplemixer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SimpleMixer), "Apply");
            // Library.Generic.Block with "Apply" is registered under a "blocknull" identifier; the
            // key text and the method name are independent.
            Add("flt.library.base.generics.blocknull.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Generic.Block), "Apply");
            // The method name "StaticValue" differs from the key's final operation segment
            // "static". The table stores them independently, so renaming either one does not
            // update the other.
            Add("flt.library.base.generics.static.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Generic.Static), "StaticValue");

            // The nested-patch node. Like the other node-only entries it uses typeof(void) and
            // "null".
            Add("flt.automaton.rootpatch", typeof(RootSubPatchNodeInstance), typeof(void), "null");

            // The first of the scene.postprocessing keys. Later ones include fxaa, tonemap,
            // volumetricfog, fog, depthoffield, bloom and bokeh, and each pairs
            // RootFunctionOperatorNode with its own class.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.hbao.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Hbao), "Apply");
            
            // "SolidColor" is also the method name on several other renderer layer classes below.
            // The method is looked up on the class in methodType, so reusing a name across classes
            // is fine.
            Add("flt.library.graphics.direct3d11.renderpipeline.drawobject.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DrawObject), "SolidColor");
            // "verterxsources" is spelled this way in the identifier, as it is in the other vertex
            // source keys; saved patches store this exact text, so the spelling is part of the
            // key.
            Add("flt.library.graphics.direct3d11.verterxsources.singlegeometry.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometryVertexSource), "Self");
            // A compositing key further down also names fxaa but binds the class FxaaTFX. The two
            // keys and two classes are independent entries.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.fxaa.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Fxaa), "Apply");

            // The same LightsBasic method, JoinDirectionalLight, is registered again later under a
            // ".slicewise.root" key with RootStatelessFunctionSlicewiseNode.
            Add("flt.library.graphics.lights.directional.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.LightsBasic), "JoinDirectionalLight");
            
            // The key segment "eulerquaternionset" and the method "EulerSet" are separate strings;
            // only the key is matched when looking up.
            Add("flt.library.maths.quaternion.eulerquaternionset.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Quaternions), "EulerSet");
            
            // ShadowMapSettings also has a ".slicewise.root" registration further down on the same
            // class, so renaming the method affects both keys.
            Add("flt.library.graphics.lights.shadowmapsettings.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.LightsBasic), "ShadowMapSettings");
            // The same class and method appear under both an ".operator.root" key with
            // RootFunctionOperatorNode and a ".slicewise.root" key with
            // RootStatelessFunctionSlicewiseNode. Only the node type differs, so a change to the
            // method affects both identifiers.
            Add("flt.library.maths.boundingbox.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.BoundingBoxFunctionss), "Join");
            // LightsBasic serves several keys here, with the methods JoinDirectionalLight,
            // ShadowMapSettings, Volumetric, JoinPointLight and IntensityMap.
            Add("flt.library.graphics.lights.volumetricsettings.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.LightsBasic), "Volumetric");
            // RenderGroupLayer is registered only through its method name "Group". Nothing in this
            // table says what arguments that method takes.
            Add("flt.library.graphics.direct3d11.layers.group.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RenderGroupLayer), "Group");
            // Another post-processing entry that uses the method string "Apply", this time on
            // Tonemap.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.tonemap.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Tonemap), "Apply");
            // SpriteRendererNode is one of several layer classes whose registered method is
            // "SolidColor". Others are DrawObject, TexturedLayer, LineSegmentRendererNode,
            // SolidColorLayer, SolidColorArrayLayer, PbrMetallicSimple, PbrMetallicSpline,
            // DrawMetaballsLayer and RenderStateLayer.
            Add("flt.library.graphics.direct3d11.layers.sprites.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SpriteRendererNode), "SolidColor");
            // RandomBuffer is also registered under the random1d key with "Random1d". The two keys
            // differ in both the key and the method string, not in the class.
            Add("flt.library.graphics.direct3d11.buffers.random3d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RandomBuffer), "Random3d");
            // "This" is the method string for many source, modifier, particle and emitter classes
            // below. It is stored as plain text and paired with whichever class sits in
            // methodType.
            Add("flt.library.graphics.direct3d11.layers.bufferspritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.BufferSpriteSource), "This");
            // RenderStateFunctions backs the blend, sampler, rasterizer and depthstencil keys.
            // Blend and Sampler are also registered in ".slicewise.root" form later.
            Add("flt.library.graphics.direct3d11.states.blend.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "Blend");
            // Keys under compositing.generators (wave, iqnoise, noises) use the same
            // RootFunctionOperatorNode pairing as the other compositing entries.
            Add("flt.library.graphics.direct3d11.compositing.generators.wave.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Wave), "Apply");

            // Stateful generators use the open generic RootStatefulOperatorNode<>. The closing
            // type argument is not stored here.
            Add("flt.library.collections.generators.randomvector3.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Collections.Generators.RandomGenerators3d), "Generate");
           
            // This pairs with the operator form of JoinPointLight registered a few lines below.
            // Both keys stay distinct, so both registrations survive.
            Add("flt.library.graphics.lights.point.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Lights.LightsBasic), "JoinPointLight");
            // The ".operator.root" HSLJoin on ColorFunctors is registered further down, so both
            // keys resolve to the same class and method with different node types.
            Add("flt.library.maths.color.hsljoin.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.ColorFunctors), "HSLJoin");
            // A stateful entry. The stored node type is the open RootStatefulOperatorNode<>, and
            // the method FloatRandomGenerator is on RandomGenerators1d.
            Add("flt.library.collections.generators.randomfloat.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Collections.Generators.RandomGenerators1d), "FloatRandomGenerator");

            // The ".slicewise.root" key registered above and this ".operator.root" key share
            // LightsBasic and "JoinPointLight"; only the node type differs.
            Add("flt.library.graphics.lights.point.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.LightsBasic), "JoinPointLight");
            // The key ends in "discblurunit" and binds DiscBlur with "Pixelize". The separate
            // "discblur" key binds a different class, DiscBlurNode, with "Apply".
            Add("flt.library.graphics.direct3d11.compositing.discblurunit.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DiscBlur), "Pixelize");
            // ColorizeAlpha uses the shared "Apply" method string under its own compositing key.
            Add("flt.library.graphics.direct3d11.compositing.colorizealpha.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ColorizeAlpha), "Apply");
            // "BlendUnitProperties" is also the method string on BlendUnitFunctions under another
            // key. The classes differ, so the two entries are unrelated in this table.
            Add("flt.library.graphics.direct3d11.compositing.maskproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.EffectMaskProperties), "BlendUnitProperties");
            // The generic output node. Together with the generic input registered later, it is one
            // of three open generic root nodes without a method type.
            Add("flt.root.generic.output", typeof(Nodes.Root.Generic.RootOutputGenericNode<>), typeof(void), "null");

            // "RenderSceneToTexture" is registered on three classes: SceneRendererNode here, then
            // SceneDefferedRendererNode and SceneForwardRendererNode under their own renderer
            // keys.
            Add("flt.library.graphics.direct3d11.renderers.sceneRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SceneRendererNode), "RenderSceneToTexture");
            // The key sits under graphics.renderoptions, while the class is RenderOptions in
            // Library.Graphics.Lights. Key paths and class namespaces are not kept in step by the
            // registry.
            Add("flt.library.graphics.renderoptions.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.RenderOptions), "Options");
            // CameraLibrary supplies "CameraFromPosePersp". The camera utility keys further down
            // use a different class, CameraUtils.
            Add("flt.library.graphics.scene.camera.positionrotationpersp.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Scene.CameraLibrary), "CameraFromPosePersp");
            
            // The method class is LinearFilterLibrary2 while the key ends in "linearfilter3"; the
            // table ties only the strings, and the number in the key does not select anything.
            Add("flt.library.base.animation.linearfilter3.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Animation.LinearFilterLibrary2), "Filter");

            // A volume node reached through "Apply". The key segment "iqnoise3d" keeps it distinct
            // from the compositing iqnoise key, which binds iqNoise.
            Add("flt.library.graphics.direct3d11.volumes.iqnoise3d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.iqNoise3dVolumeNode), "Apply");
            // The ".operator.root" form of Sampler. Its ".slicewise.root" twin on the same class
            // comes later.
            Add("flt.library.graphics.direct3d11.states.sampler.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "Sampler");
            // VolumetricFog is bound here. The "VolumeFog_Test" texture shader key further down is
            // a node-only entry with a different node type.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.volumetricfog.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.VolumetricFog), "Apply");
            // UniformScale on Transforms is registered again under a ".slicewise.root" key, so the
            // method backs two node types.
            Add("flt.library.maths.transforms.uniformscale.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "UniformScale");
            // Translate also gets a ".slicewise.root" registration later. The separate
            // TranslateVector method has keys of its own.
            Add("flt.library.maths.transforms.translate.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Translate");
            // SpreadOperations backs several collection keys: ConcatScalar here, then Concat,
            // SelectBool, Select, SetElements and Hold.
            Add("flt.library.collections.generic.concatscalar.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "ConcatScalar");
            // ElementAt and Count, below, are looked up on Library.Generic.Add; the key names the
            // operation, and the class is only where the method lives.
            Add("flt.library.base.generics.elementat.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Generic.Add), "ElementAt");
            // The key "renderlayerslicewiseshader" is a different string from "renderlayershader",
            // so it cannot resolve to LayerShaderNode. It maps to ShaderSlicewiseNode.
            Add("flt.library.direct3d11.renderlayerslicewiseshader", typeof(Nodes.Direct3D11.ShaderSlicewiseNode), typeof(void), "null");
            // GeometrySpriteSourceNode is another class whose method string is "This".
            Add("flt.library.graphics.direct3d11.layers.geometryspritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometrySpriteSourceNode), "This");
            // Scale and ScaleVector are separate method strings on Transforms. They are registered
            // under separate keys and with different node types.
            Add("flt.library.maths.transforms.scale.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Scale");
            // A node-only entry whose node type lives in the Library.Graphics.Direct3D11 namespace
            // rather than Nodes.
            Add("flt.library.assets.texture2d", typeof(Library.Graphics.Direct3D11.AssetTexture2d), typeof(void), "null");
            // PixelMaterialShaderNode is also registered under "pixelmaterial2". Both keys build
            // the same node type with no method information.
            Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Tangent", typeof(Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null");
            // This key binds DiscBlurNode with "Apply". It is a separate entry from
            // "discblurunit", which binds DiscBlur.
            Add("flt.library.graphics.direct3d11.compositing.discblur.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DiscBlurNode), "Apply");
            // The plain textureshader key with no suffix. The suffixed textureshader keys map to
            // this same node type.
            Add("flt.library.direct3d11.textureshader", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            // Count, like ElementAt, names a method on Library.Generic.Add.
            Add("flt.library.base.generics.count.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Generic.Add), "Count");
            // "Create" is also the method string on ValueTexture1d further down; each lookup pairs
            // it with its own class.
            Add("flt.library.graphics.direct3d11.buffers.structuredbuffer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.StructuredBufferGeneric), "Create");
            // The applyquadmodifiers key binds AppyQuadModifiers, while the applymodifiers key
            // further down binds AppyModifiers. These are two different classes.
            Add("flt.library.graphics.direct3d11.gpugeometry.applyquadmodifiers.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.AppyQuadModifiers), "This");
            // The gpugeometry.quads keys pair RootFunctionOperatorNode with a quad modifier class
            // and the method string "This".
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.subdividecenter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SubdivideCenterQuadModifier), "This");
            // Extrude and the extrudebevel key further down bind different classes,
            // ExtrudeQuadModifier and ExtrudeBevelQuadModifier.
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.extrude.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ExtrudeQuadModifier), "This");
            // The double dot in these keys is part of the identifier text and must be kept
            // exactly. For ShaderFunctionNode<> entries, methodType holds the function category,
            // such as DisplaceFunction, QuadPredicateFunction or OperatorFunction, and methodInfo
            // is the "null" marker.
            Add("flt.library.direct3d11.functions.displacersDisplaceNoise..iqNoiseDisplace", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // A quad predicate. QuadPredicateFunction is stored as the category in methodType,
            // where operator entries store a class with a method.
            Add("flt.library.direct3d11.functions.predicates.QuadsNoisePredicates..iqNoisePredicateGreaterQuad", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null");
            // The text after ".." is the function name inside the key. Here the function group is
            // QuadsGenerationPredicates.
            Add("flt.library.direct3d11.functions.predicates.QuadsGenerationPredicates..GenerationGreaterQuad", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null");
            // WindowQuadModifier is a quad modifier bound through "This".
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.window.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.WindowQuadModifier), "This");
            // OperatorFunction is the category for Absolute, AbsClamp, Clamp, Maximum, Quantize
            // and AbsoluteGamma.
            Add("flt.library.direct3d11.functions.operatorsAbsolute..Absolute", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // The key's group segment "operatorsAbsClamp" and its function name "AbsClamp" are
            // both part of one string, with no separator beyond the double dot.
            Add("flt.library.direct3d11.functions.operatorsAbsClamp..AbsClamp", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // The triangle counterpart, ending in "GenerationEqual", is a separate key with the
            // TrianglePredicateFunction category.
            Add("flt.library.direct3d11.functions.predicates.QuadsGenerationPredicates..GenerationEqualQuad", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null");
            // A displace function. DisplaceFunction is the category shared by the displacer keys.
            Add("flt.library.direct3d11.functions.displacersDisplaceNoiseDelayProgressive..DisplaceProgressive", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // The group segment is "displacersAxis" and the function name is "AxisY". Both are
            // part of the exact key text.
            Add("flt.library.direct3d11.functions.displacersAxis..AxisY", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // The quad decimate key binds DecimateModifierQuad, and the plain decimate key binds
            // DecimateModifier from the Triangles namespace.
            Add("flt.library.graphics.direct3d11.gpugeometry.decimate.quad.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DecimateModifierQuad), "This");
            // "Rectangle" is registered on two classes: QuadGeometricPrimitives here and
            // GeometricPrimitives2d under the primitives.rectangle key.
            Add("flt.library.graphics.direct3d11.quadprimitives.rectangle.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.QuadGeometricPrimitives), "Rectangle");
            // The triangle key ending in "..WithinSphere" shares this function name but differs in
            // its group segment, so the two keys do not collide.
            Add("flt.library.direct3d11.functions.predicates.QuadsWithinPredicates..WithinSphere", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.QuadPredicateFunction), "null");
            // DisplaceNoiseDelay belongs to its own group segment. Related keys such as
            // DisplaceNoiseDelayAxis and DisplaceProgressive have different groups.
            Add("flt.library.direct3d11.functions.displacersDisplaceNoiseDelay..DisplaceNoiseDelay", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // GeometricPrimitives2d Grid and QuadGeometricPrimitives Grid sit under different key
            // paths, primitives.grid and quadprimitives.grid.
            Add("flt.library.graphics.direct3d11.primitives.grid.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives2d), "Grid");
            // AppyModifiers is a different class from AppyQuadModifiers, although both are bound
            // through "This".
            Add("flt.library.graphics.direct3d11.gpugeometry.applymodifiers.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.AppyModifiers), "This");
            // VertexDisplaceHostNode is reached through "This" under the displacevertex key.
            Add("flt.library.graphics.direct3d11.gpugeometry.displacevertex.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.VertexDisplaceHostNode), "This");
            // The generatetangents key further down binds GenerateVertexTangentsModifier, a
            // different class with the same "This" method string.
            Add("flt.library.graphics.direct3d11.gpugeometry.generatenormals.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GenerateVertexNormalsModifier), "This");
            // The displacersDisplaceTexture group has three keys: DisplacePlanarXZ_Red here, then
            // DisplacePlanarXY and DisplacePlanarXZ. They are told apart only by the text after
            // "..".
            Add("flt.library.direct3d11.functions.displacersDisplaceTexture..DisplacePlanarXZ_Red", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // Clamp and Maximum share the group segment "operatorsClamp" and differ only in the
            // function name after "..".
            Add("flt.library.direct3d11.functions.operatorsClamp..Clamp", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // The "pixelmaterial2" key has no dot before the digit, so it is a different string
            // from the "pixelmaterial." keys, which add a suffix.
            Add("flt.library.direct3d11.pixelmaterial2", typeof(Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null");
            // Concat and ConcatScalar are separate method strings on SpreadOperations.
            Add("flt.library.collections.generic.concat.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "Concat");
            // ScaleVector is registered only in ".slicewise.root" form among the entries shown
            // here.
            Add("flt.library.maths.transforms.scalevector.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "ScaleVector");
            // This node type comes from the Runtime.ShaderGraph namespace, unlike the other root
            // nodes, so the registry reaches into more than one node namespace.
            Add("flt.root.dx11.shaderpatch", typeof(Runtime.ShaderGraph.Nodes.TextureShaderPatchNodeInstance), typeof(void), "null");
            // "IcoSphere" is the method string on two classes: GeometricPrimitives3d here and
            // Generators3d under the builders.primitives key.
            Add("flt.library.graphics.direct3d11.primitives.icosphere.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "IcoSphere");
            // "Self" is the method string for pixel materials and vertex sources. It is a
            // different string from "This", and the two are never swapped by the registry.
            Add("flt.library.graphics.direct3d11.pixelmaterials.pbrmetallic.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.PbrMetallicMaterial), "Self");
            // The particle keys pair RootFunctionOperatorNode with classes from the Particles
            // namespace, mostly through "This".
            Add("flt.library.graphics.direct3d11.particles.system.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ParticleSystemNode), "This");
            // ParticleSystemProp under the systemproperties key is a separate class from
            // ParticleSystemNode.
            Add("flt.library.graphics.direct3d11.particles.systemproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ParticleSystemProp), "This");
            // A particle sprite source, registered under layers rather than particles, with the
            // method string "This".
            Add("flt.library.graphics.direct3d11.layers.particlespritesource.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ParticleSpriteSource), "This");
            // A geometry emitter. Other emitters (shapeemitter, texture, screenspace,
            // multishapeemitter) bind their own classes.
            Add("flt.library.graphics.direct3d11.particles.emitters.geometry.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.GeometryEmitterNode), "This");
            // "Sphere" is the method string on GeometricPrimitives3d, on QuadGeometricPrimitives
            // and on Generators3d, each under a different key.
            Add("flt.library.graphics.direct3d11.primitives.sphere.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "Sphere");
            // The particles.behaviours keys each bind a behaviour class through "This".
            Add("flt.library.graphics.direct3d11.particles.behaviours.constantforce.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ConstantForceBehaviour), "This");
            // CurlNoiseForceBehaviour is one of the force behaviours, next to constantforce,
            // gravityfieldforce and noiseforcemultiplier.
            Add("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.CurlNoiseForceBehaviour), "This");
            // PositionJitterBehaviour is bound through "This" like the other behaviours.
            Add("flt.library.graphics.direct3d11.particles.behaviours.positionjitter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.PositionJitterBehaviour), "This");
            // The key segment "dampvelocity" and the class VelocityDampBehaviour order their words
            // differently; only the key is matched.
            Add("flt.library.graphics.direct3d11.particles.behaviours.dampvelocity.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.VelocityDampBehaviour), "This");
            // ShapeEmitter is a different class from the MultiShapeEmitter registered further
            // down.
            Add("flt.library.graphics.direct3d11.particles.emitters.shapeemitter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ShapeEmitter), "This");
            // Transform3d also has a ".slicewise.root" form. Transform2d has its own operator key
            // further down.
            Add("flt.library.maths.transforms.transform3dvector.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Transform3d");
            // A stateful animation entry on Randomize. The closing type for the open
            // RootStatefulOperatorNode<> comes from outside this table.
            Add("flt.library.base.animation.random.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Animation.Randomize), "Random");
            
            // GroupArithmetic backs the operators.params keys, with MultiplyValue here and
            // SubtractValue further down.
            Add("flt.library.operators.params.multiply.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.GroupArithmetic), "MultiplyValue");
            // LineSegmentRendererNode is another layer class reached through "SolidColor".
            Add("flt.library.graphics.direct3d11.layers.segments.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.LineSegmentRendererNode), "SolidColor");
            // The particlesource key binds ParticlerSegmentSource, a separate entry from the
            // particlespritesource key.
            Add("flt.library.graphics.direct3d11.layers.particlesource.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ParticlerSegmentSource), "This");
            // An extruder for line segments, bound through "This".
            Add("flt.library.graphics.direct3d11.linesegment.extruders.tube.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.LineSegmentTubeExtruder), "This");
            // The key sits under gpugeometry while the class lives in Text.Modifiers.Triangles.
            // Several later gpugeometry keys do the same.
            Add("flt.library.graphics.direct3d11.gpugeometry.pyramid.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.PyramidModifier), "This");
            // PointSelectorFunction is the category for this shader function key. The group
            // segment is "pointselectors.TrianglesPointSelectors".
            Add("flt.library.direct3d11.functions.pointselectors.TrianglesPointSelectors..TriangleDiagonal", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.PointSelectorFunction), "null");
            // The key segment "triangle" maps to the method "MakeTriangle" on
            // GeometricPrimitives3d.
            Add("flt.library.graphics.direct3d11.primitives.triangle.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "MakeTriangle");
            // The rectanglearray key further down binds "RectangleArray" on the same
            // GeometricPrimitives2d class.
            Add("flt.library.graphics.direct3d11.primitives.rectangle.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives2d), "Rectangle");
            // TexturedLayer is reached through the shared "SolidColor" method string.
            Add("flt.library.graphics.direct3d11.layers.drawtextured.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.TexturedLayer), "SolidColor");
            // Rotate also has a ".slicewise.root" form further down. RotateVector has both forms
            // under separate keys.
            Add("flt.library.maths.transforms.rotate.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Rotate");
            // A node-only asset entry whose node type is AssetGeometry from
            // Library.Graphics.Direct3D11.
            Add("flt.library.assets.geometry", typeof(Library.Graphics.Direct3D11.AssetGeometry), typeof(void), "null");
            // DiscBuffers supplies DiscCircle here and DiscBox under another key. The
            // collections.generators disccircle key binds a different class, RandomGenerators2d.
            Add("flt.library.graphics.direct3d11.buffers.disccircle.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DiscBuffers), "DiscCircle");
            // The generic input counterpart of flt.root.generic.output.
            Add("flt.root.generic.input", typeof(Nodes.Root.Generic.RootInputGenericNode<>), typeof(void), "null");
            // LayerShaderNode is also registered under the plain "renderlayershader" key and under
            // RenderMeshCache. The suffix changes only the key.
            Add("flt.library.direct3d11.renderlayershader.Instance_Height", typeof(Nodes.Direct3D11.LayerShaderNode), typeof(void), "null");
            // Rasterizer is the third RenderStateFunctions method registered, after Blend and
            // Sampler.
            Add("flt.library.graphics.direct3d11.states.rasterizer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "Rasterizer");
            // RenderFilterLayers exposes "CastShadows" under the layers.castshadows key.
            Add("flt.library.graphics.direct3d11.layers.castshadows.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RenderFilterLayers), "CastShadows");
            // The key segment "selectif" maps to "SelectBool", and the key segment "repeat" maps
            // to "Select"; each pairing has to be kept as written.
            Add("flt.library.collections.generic.selectif.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "SelectBool");
            // RenderEnabledLayer is bound through "Enabled".
            Add("flt.library.graphics.direct3d11.layers.enabled.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RenderEnabledLayer), "Enabled");
            // A forward PBR entry. PbrMetallicSimple and PbrMetallicSpline both use "SolidColor",
            // while PbrMetallicMaterial uses "Self".
            Add("flt.library.graphics.direct3d11.forward.pbrmetallicsimple.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.PbrMetallicSimple), "SolidColor");
            // FogBasic is a post-processing class. The environment.fog.join key binds
            // EnvironmentSettings with JoinFog instead.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.fog.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.FogBasic), "Apply");
            // RGBJoin and HSLJoin are both method strings on ColorFunctors.
            Add("flt.library.maths.color.rgbjoin.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.ColorFunctors), "RGBJoin");
            // DepthOfField is bound through "Apply" under scene.postprocessing.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DepthOfField), "Apply");
            // Keys under "verterxsources" bind vertex source classes with "Self", here
            // InstancedGeometryVertexSource.
            Add("flt.library.graphics.direct3d11.verterxsources.instancedgeometry.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.InstancedGeometryVertexSource), "Self");
            // These slicewise Transforms entries reuse method names that also have operator keys,
            // such as Transform3d, UniformScale, Translate, Rotate and RotateVector; both forms
            // must keep matching the same method.
            Add("flt.library.maths.transforms.transform3dvector.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "Transform3d");
            // Transpose is registered in slicewise form on Transforms.
            Add("flt.library.maths.transforms.transpose.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "Transpose");
            // TubeModifier is a different class from TubeCornerModifier, BuildTubeModifier and
            // BuildTubeModifierQuad, although their keys share the "tube" wording.
            Add("flt.library.graphics.direct3d11.gpugeometry.tube.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.TubeModifier), "This");
            // TransformVerticesModifier is taken from Library.Graphics.Direct3D11 directly, not
            // from the Text.Modifiers.Triangles namespace.
            Add("flt.library.graphics.direct3d11.gpugeometry.transformvertices.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.TransformVerticesModifier), "This");
            // The ".operator.root" counterpart of the HSLJoin slicewise key, on the same
            // ColorFunctors class.
            Add("flt.library.maths.color.hsljoin.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.ColorFunctors), "HSLJoin");
            // SizeModifier from Triangles is separate from SizeQuadModifier under
            // gpugeometry.quads.size.
            Add("flt.library.graphics.direct3d11.gpugeometry.size.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SizeModifier), "This");
            // Another suffixed textureshader key; the suffix after the last dot is the only
            // difference from the plain key.
            Add("flt.library.direct3d11.textureshader.Stencil_ResetAlpha", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            // InvertTFX under compositing is unrelated to the transforms.invert key, which binds
            // Transforms with "Invert".
            Add("flt.library.graphics.direct3d11.compositing.invert.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.InvertTFX), "Apply");
            // IntensityMap on LightsBasic is registered here in slicewise form and again as an
            // operator further down.
            Add("flt.library.graphics.lights.intensitymapsettings.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Lights.LightsBasic), "IntensityMap");
            // BoolAnimations FirstFrame uses the open stateful node type.
            Add("flt.library.base.animation.firstframe.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Animation.BoolAnimations), "FirstFrame");

            // SplitModifier comes from the Triangles namespace like the other gpugeometry
            // modifiers.
            Add("flt.library.graphics.direct3d11.gpugeometry.split.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SplitModifier), "This");
            // JoinFog on EnvironmentSettings, taken from the Lights namespace, although the key
            // sits under graphics.environment.
            Add("flt.library.graphics.environment.fog.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.EnvironmentSettings), "JoinFog");
            // The second RandomBuffer entry. The key segments random1d and random3d select between
            // the method strings "Random1d" and "Random3d".
            Add("flt.library.graphics.direct3d11.buffers.random1d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RandomBuffer), "Random1d");
            // ExtrudedDisc is one of the GeometricPrimitives3d method strings, alongside
            // IcoSphere, Sphere, MakeTriangle, Tetrahedron and Cylinder.
            Add("flt.library.graphics.direct3d11.primitives.extrudeddisc.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "ExtrudedDisc");
            // SubdivideEdgesModifier is a Triangles modifier. The quad subdividecenter key binds a
            // different class.
            Add("flt.library.graphics.direct3d11.gpugeometry.subdivideedges.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SubdivideEdgesModifier), "This");
            // The triangle counterpart of the GenerationEqualQuad key, with the
            // TrianglePredicateFunction category.
            Add("flt.library.direct3d11.functions.predicates.TrianglesGenerationPredicates..GenerationEqual", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.TrianglePredicateFunction), "null");
            // TubeCornerModifier is bound through "This".
            Add("flt.library.graphics.direct3d11.gpugeometry.tubecorner.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.TubeCornerModifier), "This");
            // The key segment "generationSettings" uses mixed case. Keys are matched character for
            // character, so this casing must be reproduced exactly.
            Add("flt.library.graphics.direct3d11.modifiers.generationSettings.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ModifierGenerationSettings), "Set");
            // BuildTubeModifier from Triangles. The buildtube.quad key binds
            // BuildTubeModifierQuad.
            Add("flt.library.graphics.direct3d11.gpugeometry.buildtube.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.BuildTubeModifier), "This");
            // The operator form of IntensityMap, paired with the slicewise registration above.
            Add("flt.library.graphics.lights.intensitymapsettings.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Lights.LightsBasic), "IntensityMap");
            // iqNoise under compositing.generators is a different class from iqNoise3dVolumeNode
            // under volumes.
            Add("flt.library.graphics.direct3d11.compositing.generators.iqnoise.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.iqNoise), "Apply");
            // Tetrahedron on GeometricPrimitives3d.
            Add("flt.library.graphics.direct3d11.primitives.tetrahedron.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "Tetrahedron");
            // VectorsSplit supplies Vector3dSplit here, plus Size2Split and Vector2dSplit under
            // other keys.
            Add("flt.library.maths.vectors.xyz.split.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.VectorsSplit), "Vector3dSplit");
            // Vector3dJoin on VectorsJoin is registered as both slicewise and operator.
            Add("flt.library.maths.vectors.xyz.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.VectorsJoin), "Vector3dJoin");
            // Sin on Trigonometry, registered in slicewise form under the base.trigonometry path.
            Add("flt.library.base.trigonometry.sin.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Trigonometry), "Sin");
            // Multiply on Arithmetic has a matching ".operator.root" key further down.
            Add("flt.library.base.arithmetic.mulfloat.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Arithmetic), "Multiply");
            // "Add" here is a method string on Library.Maths.Arithmetic. It is not the class
            // Library.Generic.Add and not this registry's private Add.
            Add("flt.library.base.arithmetic.addfloat.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Arithmetic), "Add");
            // TimelineNodes CurrentTime. The key mixes case in "currentTime", which has to be
            // matched exactly.
            Add("flt.library.base.timeliner.currentTime.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timeline.TimelineNodes), "CurrentTime");
            // The operator form of Vector3dJoin, next to the slicewise key above.
            Add("flt.library.maths.vectors.xyz.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.VectorsJoin), "Vector3dJoin");
            // TranslateVector is registered as an operator here and as a slicewise entry further
            // down.
            Add("flt.library.maths.transforms.translatevector.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "TranslateVector");
            // A node-only shader entry for VertexModifierShaderNode.
            Add("flt.library.direct3d11.vertexmodifier.shader", typeof(Nodes.Direct3D11.VertexModifierShaderNode), typeof(void), "null");
            // The plain renderlayershader key. The suffixed Instance_Height and RenderMeshCache
            // keys map to the same LayerShaderNode.
            Add("flt.library.direct3d11.renderlayershader", typeof(Nodes.Direct3D11.LayerShaderNode), typeof(void), "null");
            // The "repeat" identifier maps to the method "Select", and "selectif" above maps to
            // "SelectBool". Key text and method name are not derived from each other.
            Add("flt.library.collections.generic.repeat.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "Select");
            // SetElements on SpreadOperations.
            Add("flt.library.collections.generic.setelements.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "SetElements");
            // ClipNodes SampleClipId, in slicewise form under the base.timeliner path.
            Add("flt.library.base.timeliner.sampleclipid.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Timeline.ClipNodes), "SampleClipId");
            // TimespanOperators backs AddTimespan, CreateTimeSpan and TotalSeconds. The method
            // strings use differing capitalisation and are stored as written.
            Add("flt.library.timing.timespan.add.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Timing.TimespanOperators), "AddTimespan");
            // The key segment "create" maps to "CreateTimeSpan".
            Add("flt.library.timing.timespan.create.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Timing.TimespanOperators), "CreateTimeSpan");
            // ValueMaps supplies Saturate here and MapClamp further down.
            Add("flt.library.base.valuemap.saturate.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.ValueMaps), "Saturate");
            // SolidColorLayer is bound through "SolidColor", the same method string as many other
            // layer classes.
            Add("flt.library.graphics.direct3d11.layers.solidcolor.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SolidColorLayer), "SolidColor");
            // DecimateModifier from Triangles. The decimate.quad key binds DecimateModifierQuad.
            Add("flt.library.graphics.direct3d11.gpugeometry.decimate.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.DecimateModifier), "This");
            // TextureRenderer uses "RenderToTexture", which differs from the
            // "RenderSceneToTexture" string used by the scene renderers.
            Add("flt.library.graphics.direct3d11.renderers.textureRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.TextureRenderer), "RenderToTexture");
            // Disc on GeometricPrimitives2d.
            Add("flt.library.graphics.direct3d11.primitives.disc.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives2d), "Disc");
            // Another textureshader key with a suffix.
            Add("flt.library.direct3d11.textureshader.Glow", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            // The slicewise UniformScale, matching the operator key registered earlier.
            Add("flt.library.maths.transforms.uniformscale.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "UniformScale");
            // A suffixed textureshader key; the suffix is kept exactly as written.
            Add("flt.library.direct3d11.textureshader.VolumeFog_Test", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            // CameraUtils supplies ViewProjection and Position.
            Add("flt.library.graphics.scene.camera.viewprojection.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Scene.CameraUtils), "ViewProjection");
            // "Invert" on Transforms. This is separate from the compositing.invert key.
            Add("flt.library.maths.transforms.invert.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Invert");
            // Position on CameraUtils under the camera.getposition key.
            Add("flt.library.graphics.scene.camera.getposition.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Scene.CameraUtils), "Position");
            // FxaaTFX is bound here, separate from the post-processing Fxaa class.
            Add("flt.library.graphics.direct3d11.compositing.fxaa.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.FxaaTFX), "Apply");
            // Bloom is bound through "Apply".
            Add("flt.library.graphics.direct3d11.scene.postprocessing.bloom.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Bloom), "Apply");
            // The key segment "noises" binds the class Noise with "Apply".
            Add("flt.library.graphics.direct3d11.compositing.generators.noises.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Noise), "Apply");
            // A displace function key with the perlin group. The function name "perlinDisplace"
            // begins in lower case and is matched exactly.
            Add("flt.library.direct3d11.functions.displacersDisplacePerlin..perlinDisplace", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // SplineVertexSource is bound through "Self". SplineVertexGenerator under primitives
            // uses "Apply".
            Add("flt.library.graphics.direct3d11.verterxsources.spline.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SplineVertexSource), "Self");
            // The operator form of Multiply on Arithmetic.
            Add("flt.library.base.arithmetic.mulfloat.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Arithmetic), "Multiply");
            // StructuredBufferRenderer is bound through "Apply".
            Add("flt.library.graphics.direct3d11.renderers.structuredbufferrenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.StructuredBufferRenderer), "Apply");
            // A node-only entry for LayerShaderComputeScriptNode under the
            // "renderlayercomputeshader" key.
            Add("flt.library.direct3d11.renderlayercomputeshader", typeof(Nodes.Direct3D11.LayerShaderComputeScriptNode), typeof(void), "null");
            // DispatcherNodes supplies CreateDispatcherX here and CreateDispatcherXYZUniform
            // further down. The key segment dispatcherX mixes case.
            Add("flt.library.graphics.direct3d11.primitives.dispatcherX.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DispatcherNodes), "CreateDispatcherX");
            // "GetBuffer" is the method string on GeometryInfo here and on ParticleSystemFunctions
            // further down.
            Add("flt.library.graphics.direct3d11.geometry.readview.get.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometryInfo), "GetBuffer");
            // ValueTexture1d "Create", under the textures.value1d key.
            Add("flt.library.graphics.direct3d11.textures.value1d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ValueTexture1d), "Create");
            // DiscBox, the second DiscBuffers method string.
            Add("flt.library.graphics.direct3d11.buffers.discbox.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DiscBuffers), "DiscBox");
            // Rectangles JoinRectangleCenter under maths.rectangle.
            Add("flt.library.maths.rectangle.joincenter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Rectangles), "JoinRectangleCenter");
            // A graphics-path identifier bound to a class in Library.Timeline. The dotted prefix
            // does not constrain which namespace the implementing class comes from.
            Add("flt.library.graphics.grouptotexture1d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timeline.ClipToTextureGroupNodes), "GetClipTextureValue");
            // BezierPatch on GeometricPrimitives2d. The key segment "bezierPatch2d" mixes case.
            Add("flt.library.graphics.direct3d11.primitives.bezierPatch2d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives2d), "BezierPatch");
            // The slicewise Rotate on Transforms.
            Add("flt.library.maths.transforms.rotate.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "Rotate");
            // RotateVector in slicewise form. The operator form follows a few lines below.
            Add("flt.library.maths.transforms.rotatevector.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "RotateVector");
            // DisplaceConstant is one of the displace functions.
            Add("flt.library.direct3d11.functions.displacersDisplaceConstant..DisplaceConstant", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // The operator RotateVector, matching the slicewise key above.
            Add("flt.library.maths.transforms.rotatevector.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "RotateVector");
            // A displace function in the billow group, with the lower-case function name
            // "billowDisplace".
            Add("flt.library.direct3d11.functions.displacersDisplaceBillow..billowDisplace", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // Shares the group segment "operatorsClamp" with the Clamp key; the function name
            // "Maximum" tells them apart.
            Add("flt.library.direct3d11.functions.operatorsClamp..Maximum", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // The multiRidge displace function key.
            Add("flt.library.direct3d11.functions.displacersDisplaceMultiRidge..multiRidgeDisplace", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // RingModifier from the Triangles namespace.
            Add("flt.library.graphics.direct3d11.gpugeometry.ring.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.RingModifier), "This");
            // The method string is stored exactly as written and is not checked here against the
            // class.
            Add("flt.library.graphics.direct3d11.particles.flex.library.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Flex.FlexLibraryNode), "Sefl");
            // FlexParticleIntegrator under the particles.flex path is bound through "This".
            Add("flt.library.graphics.direct3d11.particles.flex.integrator.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Flex.FlexParticleIntegrator), "This");

            // Struct join entries use the open generic RootStructJoinNode<>. methodType holds the
            // settings struct and methodInfo is the "null" marker.
            Add("flt.library.graphics.direct3d11.flex.settings.join.root", typeof(RootStructJoinNode<>), typeof(Graphics.Direct3D11.Flex.SimulationSettings), "null");
            // Another RootStructJoinNode<> entry, with FluidSimulationSettings in methodType.
            Add("flt.library.graphics.direct3d11.flex.fluidsettings.join.root", typeof(RootStructJoinNode<>), typeof(Graphics.Direct3D11.Flex.FluidSimulationSettings), "null");
            // FluidRenderSettings is the settings type held for this struct join key.
            Add("flt.library.graphics.direct3d11.flex.fluidrendersettings.join.root", typeof(RootStructJoinNode<>), typeof(Graphics.Direct3D11.Flex.FluidRenderSettings), "null");
            // IntAnimations FrameIndex on the open stateful node type.
            Add("flt.library.base.animation.frameindex.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Animation.IntAnimations), "FrameIndex");

            // RenderFluids is bound through "Ellipsoids" under layers.flex.
            Add("flt.library.graphics.direct3d11.layers.flex.renderfluids.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RenderFluids), "Ellipsoids");
            // The method name "DepthMap" is resolved on the class exactly as spelled in the typeof
            // expression.
            Add("flt.library.graphics.direct3d11.forward.depthmap.material.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DetphMapMetallicMaterial), "DepthMap");
            // SimpleColliderNodes SphereCollider, from the Flex.Colliders namespace.
            Add("flt.library.graphics.direct3d11.particles.flex.spherecollider.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Flex.Colliders.SimpleColliderNodes), "SphereCollider");
            // The key text "spiceplane" is matched as written. The bound class SlicePlaneModifier
            // is not derived from it.
            Add("flt.library.graphics.direct3d11.gpugeometry.spiceplane.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Text.Modifiers.Triangles.SlicePlaneModifier), "This");
            // The key segment "joinpointnormal" maps to "PlaneJoin" on PlanesFunctions.
            Add("flt.library.base.plane.joinpointnormal.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.PlanesFunctions), "PlaneJoin");
            // Grid on QuadGeometricPrimitives. The primitives.grid key binds GeometricPrimitives2d
            // instead.
            Add("flt.library.graphics.direct3d11.quadprimitives.grid.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.QuadGeometricPrimitives), "Grid");
            // ExtrudeBevelQuadModifier is a separate class from ExtrudeQuadModifier.
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.extrudebevel.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ExtrudeBevelQuadModifier), "This");
            // The third key mapping to LayerShaderNode; the RenderMeshCache suffix changes only
            // the key.
            Add("flt.library.direct3d11.renderlayershader.RenderMeshCache", typeof(Nodes.Direct3D11.LayerShaderNode), typeof(void), "null");
            // ParticleSystemFunctions GetBuffer, separate from the geometry readview GetBuffer
            // entry.
            Add("flt.library.graphics.direct3d11.particles.getbufferview.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ParticleSystemFunctions), "GetBuffer");
            // ReadEmitInfo is bound through "This".
            Add("flt.library.graphics.direct3d11.particles.emitinfo.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ReadEmitInfo), "This");
            // ForceFieldShaderNode is node-only. The forcefieldscale key binds
            // ForceFieldScaleShaderNode.
            Add("flt.library.direct3d11.forcefield", typeof(Nodes.Direct3D11.ForceFieldShaderNode), typeof(void), "null");
            // A node-only asset whose node type, StructuredBufferNodeMatrix, comes from the
            // Library namespace.
            Add("flt.library.assets.structuredbuffermatrix", typeof(Library.Graphics.Direct3D11.StructuredBufferNodeMatrix), typeof(void), "null");
            // GravityFieldForceBehaviour is bound through "This".
            Add("flt.library.graphics.direct3d11.particles.behaviours.gravityfieldforce.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.GravityFieldForceBehaviour), "This");
            // The slicewise JoinDirectionalLight, matching the operator key earlier on the same
            // class.
            Add("flt.library.graphics.lights.directional.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Lights.LightsBasic), "JoinDirectionalLight");
            // The slicewise ShadowMapSettings on LightsBasic.
            Add("flt.library.graphics.lights.shadowmapsettings.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Lights.LightsBasic), "ShadowMapSettings");
            // GenerateVertexTangentsModifier, next to the normals modifier registered earlier.
            Add("flt.library.graphics.direct3d11.gpugeometry.generatetangents.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GenerateVertexTangentsModifier), "This");
            // UnlitPixelMaterialTextured is bound through "Self", like PbrMetallicMaterial.
            Add("flt.library.graphics.direct3d11.pixelmaterials.unlittextured.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.UnlitPixelMaterialTextured), "Self");
            // A UI node registered under the "flt.ui" prefix. It goes through the same lookup as
            // graphics nodes.
            Add("flt.ui.toggle", typeof(Nodes.Automaton.UI.ToggleNode), typeof(void), "null");
            // TextureEmitterNode is one of the particle emitters.
            Add("flt.library.graphics.direct3d11.particles.emitters.texture.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.TextureEmitterNode), "This");
            // Sphere on QuadGeometricPrimitives under the quadprimitives path.
            Add("flt.library.graphics.direct3d11.quadprimitives.sphere.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.QuadGeometricPrimitives), "Sphere");
            // The buildtube.quad key is longer than the buildtube key, and the two stay distinct
            // entries.
            Add("flt.library.graphics.direct3d11.gpugeometry.buildtube.quad.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.BuildTubeModifierQuad), "This");
            // SizeQuadModifier, the quad counterpart of the Triangles SizeModifier.
            Add("flt.library.graphics.direct3d11.gpugeometry.quads.size.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SizeQuadModifier), "This");
            // The slicewise Translate on Transforms.
            Add("flt.library.maths.transforms.translate.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "Translate");
            // Although this key sits under collections.generators, it uses the stateless
            // RootFunctionOperatorNode, unlike the random and range generators, which use
            // RootStatefulOperatorNode<>.
            Add("flt.library.collections.generators.step.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Generators.IncrementGenerators), "FloatIncrementalGenerator");
            // Abs on Arithmetic, slicewise.
            Add("flt.library.base.arithmetic.abs.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Arithmetic), "Abs");
            // The key segment "simplex2" maps to "Simplex2d" on Noises.
            Add("flt.library.base.noises.simplex2.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Noises), "Simplex2d");
            // TotalSeconds is registered as an operator. The other TimespanOperators keys are
            // slicewise.
            Add("flt.library.timing.timespan.totalseconds.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timing.TimespanOperators), "TotalSeconds");
            // Cylinder on GeometricPrimitives3d.
            Add("flt.library.graphics.direct3d11.primitives.cylinder.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives3d), "Cylinder");
            // SolidColorArrayLayer is another "SolidColor" layer.
            Add("flt.library.graphics.direct3d11.layers.solidcolorarray.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SolidColorArrayLayer), "SolidColor");
            // The operator Join on BoundingBoxFunctionss, matching the slicewise boundingbox key
            // earlier.
            Add("flt.library.maths.boundingbox.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.BoundingBoxFunctionss), "Join");

            // HSCBUnit is bound here. The hscb key further down binds the separate class HSCB.
            Add("flt.library.graphics.direct3d11.compositing.hscbunit.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.HSCBUnit), "Apply");
            // Vector4dJoin on VectorsJoin, under the xyzw path.
            Add("flt.library.maths.vectors.xyzw.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.VectorsJoin), "Vector4dJoin");
            // The slicewise Sampler on RenderStateFunctions.
            Add("flt.library.graphics.direct3d11.states.sampler.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "Sampler");
            // Quantize in the OperatorFunction category.
            Add("flt.library.direct3d11.functions.operatorsQuantize..Quantize", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // MarchingCubesNode under generators is bound through "Apply".
            Add("flt.library.graphics.direct3d11.generators.marchingcubes.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.MarchingCubesNode), "Apply");
            // VolumeRenderer uses "Render", a method string distinct from the other renderer
            // methods.
            Add("flt.library.graphics.direct3d11.renderers.volumerenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.VolumeRenderer), "Render");
            // The second DispatcherNodes method string, CreateDispatcherXYZUniform.
            Add("flt.library.graphics.direct3d11.primitives.dispatcherxyzuniform.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DispatcherNodes), "CreateDispatcherXYZUniform");
            // JoinSphere on BoundingSphereFunctionss. Its slicewise form follows shortly below.
            Add("flt.library.maths.boundingsphere.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.BoundingSphereFunctionss), "JoinSphere");
            // DisplacementTextureTesselators is bound through "Flat" under the forward.tesselator
            // key.
            Add("flt.library.graphics.direct3d11.forward.tesselator.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DisplacementTextureTesselators), "Flat");
            // DisplacePlanarXY in the displacersDisplaceTexture group.
            Add("flt.library.direct3d11.functions.displacersDisplaceTexture..DisplacePlanarXY", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // IntRangeGenerator "Generate" on the open stateful node type. "Generate" is also the
            // method string for RandomGenerators3d.
            Add("flt.library.collections.generators.range.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Collections.Generators.IntRangeGenerator), "Generate");
            // DrawMetaballsLayer is reached through "SolidColor".
            Add("flt.library.graphics.direct3d11.layers.drawmetaballs.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.DrawMetaballsLayer), "SolidColor");
            // The slicewise JoinSphere, matching the operator key above.
            Add("flt.library.maths.boundingsphere.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.BoundingSphereFunctionss), "JoinSphere");
            // The key segment "lerp" maps to "Lerp2" on Vectors3Ops; the numeral appears only in
            // the method string.
            Add("flt.library.maths.vectors.3d.lerp.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Vectors3Ops), "Lerp2");
            // MapClamp on ValueMaps.
            Add("flt.library.base.valuemap.mapclamp.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.ValueMaps), "MapClamp");
            // The triangle WithinSphere key, separate from the quad key that has the same function
            // name.
            Add("flt.library.direct3d11.functions.predicates.TrianglesWithinPredicates..WithinSphere", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.TrianglePredicateFunction), "null");
            // DisplacePlanarXZ, without the _Red suffix of the earlier key in this group.
            Add("flt.library.direct3d11.functions.displacersDisplaceTexture..DisplacePlanarXZ", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // VoronoiBuilderNodes BuildDelaunay under the flt.library.triangle path.
            Add("flt.library.triangle.builddelaunay.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Triangle.VoronoiBuilderNodes), "BuildDelaunay");
            // Identifiers may use "d3d11" rather than "direct3d11"; the two prefixes are different
            // keys, and nothing normalizes one into the other.
            Add("flt.library.graphics.d3d11.geometry.triangle.mesh.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timeline.MeshToGeometry), "DelaunayToGeometry");
            // RandomGenerators2d GenerateDiscRectangle on the open stateful node type.
            Add("flt.library.collections.generators.discrectangle.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Collections.Generators.RandomGenerators2d), "GenerateDiscRectangle");
            // DirectionFunction is the category for this shader function key.
            Add("flt.library.direct3d11.functions.directionsFixedDirection..FixedDirection", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DirectionFunction), "null");
            // The AbsoluteGamma group and function, in the OperatorFunction category.
            Add("flt.library.direct3d11.functions.operatorsAbsoluteGamma..AbsoluteGamma", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.OperatorFunction), "null");
            // The key segment "2s" maps to "Info2" on InfoTextures.
            Add("flt.library.graphics.direct3d11.texture.info.2s.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.InfoTextures), "Info2");
            // ScreenSpaceEmitterNode is bound through "This".
            Add("flt.library.graphics.direct3d11.particles.emitters.screenspace.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.ScreenSpaceEmitterNode), "This");
            // NoiseForceMultiplierBehaviour, another particle behaviour.
            Add("flt.library.graphics.direct3d11.particles.behaviours.noiseforcemultiplier.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.NoiseForceMultiplierBehaviour), "This");
            // Size2dJoin sits under maths.vectors.size2, while the size2 split key omits the
            // "vectors" segment.
            Add("flt.library.maths.vectors.size2.join.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.VectorsJoin), "Size2dJoin");
            // FrameLimiterNode is bound through "Do", a method string also used by StencilBits and
            // ConcatToTextureArray.
            Add("flt.library.base.timing.framelimiter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timing.FrameLimiterNode), "Do");
            // Size2Split on VectorsSplit, under the shorter maths.size2 path.
            Add("flt.library.maths.size2.split.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.VectorsSplit), "Size2Split");
            // MultiShapeEmitter is separate from ShapeEmitter.
            Add("flt.library.graphics.direct3d11.particles.emitters.multishapeemitter.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.MultiShapeEmitter), "This");
            // A node-only entry for ForceFieldScaleShaderNode.
            Add("flt.library.direct3d11.forcefieldscale", typeof(Nodes.Direct3D11.ForceFieldScaleShaderNode), typeof(void), "null");
            // The key contains a hyphen in "xz-y". Any characters are accepted, and the text must
            // be reproduced exactly.
            Add("flt.library.maths.vectors.xz-y.join.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.VectorsJoin), "Vector3dxYzJoin");
            // RectangleArray on GeometricPrimitives2d.
            Add("flt.library.graphics.direct3d11.primitives.rectanglearray.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.GeometricPrimitives2d), "RectangleArray");
            // RandomGenerators2d GenerateDiscCircle on the stateful node type, distinct from the
            // DiscBuffers disccircle key.
            Add("flt.library.collections.generators.disccircle.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Collections.Generators.RandomGenerators2d), "GenerateDiscCircle");
            // StencilBits is bound through "Do" under layers.stencilbits.
            Add("flt.library.graphics.direct3d11.layers.stencilbits.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.StencilBits), "Do");
            // The key text "sprtie" is matched exactly as written, binding SpriteVertexSource with
            // "Self".
            Add("flt.library.graphics.direct3d11.verterxsources.sprtie.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SpriteVertexSource), "Self");
            // The key sits under collections, but the class is in Graphics.Direct3D11.Texture; key
            // path and namespace are independent.
            Add("flt.library.collections.direct3d11.concattotexturearray.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Texture.ConcatToTextureArray), "Do");
            // A suffixed pixelmaterial key mapping to PixelMaterialShaderNode.
            Add("flt.library.direct3d11.pixelmaterial.Sprite_ArrayClip", typeof(Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null");
            // Generators3d IcoSphere under builders.primitives, separate from the
            // GeometricPrimitives3d key.
            Add("flt.library.graphics.builders.primitives.icosphere.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Generators3d), "IcoSphere");
            // SplineVertexGenerator is bound through "Apply".
            Add("flt.library.graphics.direct3d11.primitives.splinevertexgenerator.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SplineVertexGenerator), "Apply");
            // PbrMetallicSpline uses "SolidColor".
            Add("flt.library.graphics.direct3d11.forward.pbrmetallicspline.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.PbrMetallicSpline), "SolidColor");
            // The deferred scene renderer, bound through "RenderSceneToTexture".
            Add("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SceneDefferedRendererNode), "RenderSceneToTexture");
            // Bokeh is bound through "Apply" under scene.postprocessing.
            Add("flt.library.graphics.direct3d11.scene.postprocessing.bokeh.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Bokeh), "Apply");
            // The slicewise TranslateVector, matching the operator key earlier.
            Add("flt.library.maths.transforms.translatevector.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Transforms), "TranslateVector");
            // TransformCoordinateVector on Vectors3Ops, slicewise.
            Add("flt.library.maths.vectors.3d.transformcoordinatevector.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.Vectors3Ops), "TransformCoordinateVector");
            // Sphere on Generators3d in slicewise form.
            Add("flt.library.graphics.builders.primitives.sphere.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Direct3D11.Generators3d), "Sphere");
            // Vector2dSplit on VectorsSplit, under the xy path.
            Add("flt.library.maths.vectors.xy.split.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Maths.VectorsSplit), "Vector2dSplit");
            // Hold on SpreadOperations.
            Add("flt.library.collections.generic.hold.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.SpreadOperations), "Hold");
            // Another suffixed textureshader key for TextureShaderNode.
            Add("flt.library.direct3d11.textureshader.Gradient2Y", typeof(Nodes.Direct3D11.TextureShaderNode), typeof(void), "null");
            // HSCB is separate from HSCBUnit.
            Add("flt.library.graphics.direct3d11.compositing.hscb.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.HSCB), "Apply");
            // The "_clip" suffix makes this key distinct from Triplanar_Flat_Normals, which is
            // registered just after it.
            Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Normals_clip", typeof(Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null");
            // GeometryVertexSourceNodeInstance comes from Runtime.ShaderGraph.Nodes. The key
            // segment "geometryvertexSource" mixes case.
            Add("flt.library.direct3d11.geometryvertexSource", typeof(Runtime.ShaderGraph.Nodes.GeometryVertexSourceNodeInstance), typeof(void), "null");
            // Triplanar_Flat_Normals maps to the same PixelMaterialShaderNode as the other
            // pixelmaterial keys.
            Add("flt.library.direct3d11.pixelmaterial.Triplanar_Flat_Normals", typeof(Nodes.Direct3D11.PixelMaterialShaderNode), typeof(void), "null");
            // The forward scene renderer, with the shared "RenderSceneToTexture" method string.
            Add("flt.library.graphics.direct3d11.renderers.sceneForwardRenderer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.SceneForwardRendererNode), "RenderSceneToTexture");
            // ShiftRGBUnit is bound through "Apply".
            Add("flt.library.graphics.direct3d11.compositing.shiftrgbunit.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ShiftRGBUnit), "Apply");
            // MultiMixer "Apply", distinct from SimpleMixer.
            Add("flt.library.graphics.direct3d11.compositing.multimixer.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.MultiMixer), "Apply");
            // BlendUnitFunctions supplies BlendUnit here and BlendUnitProperties on the next key.
            Add("flt.library.graphics.direct3d11.compositing.blendunitnode.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.BlendUnitFunctions), "BlendUnit");
            // The same method string is used by EffectMaskProperties under the maskproperties key.
            Add("flt.library.graphics.direct3d11.compositing.blendunitproperties.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.BlendUnitFunctions), "BlendUnitProperties");
            // FloatTimeAnimations Stopwatch on the open stateful node type.
            Add("flt.library.base.animation.stopwatch.operator.root", typeof(RootStatefulOperatorNode<>), typeof(Library.Animation.FloatTimeAnimations), "Stopwatch");
            // ClipToTextureNodes supplies GetClipTextureColor here and GetClipTextureValue under
            // the cliptotexture1d key.
            Add("flt.library.graphics.cliptotexturecolor.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timeline.ClipToTextureNodes), "GetClipTextureColor");
            // ProjectUVPlanarModifier is bound through "This".
            Add("flt.library.graphics.direct3d11.gpugeometry.projectuvplanar.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.ProjectUVPlanarModifier), "This");
            // DisplaceNoiseDelayAxis has its own group segment in the key.
            Add("flt.library.direct3d11.functions.displacersDisplaceNoiseDelayAxis..DisplaceNoiseDelayAxis", typeof(Nodes.Direct3D11.ShaderFunctionNode<>), typeof(Graphics.Direct3D11.GpuGeometry.DisplaceFunction), "null");
            // "GetClipTextureValue" is also registered on ClipToTextureGroupNodes under the
            // grouptotexture1d key; the class decides which method is meant.
            Add("flt.library.graphics.cliptotexture1d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Timeline.ClipToTextureNodes), "GetClipTextureValue");
            // DepthStencil is the fourth RenderStateFunctions method string.
            Add("flt.library.graphics.direct3d11.states.depthstencil.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "DepthStencil");
            // SubtractValue on GroupArithmetic, next to MultiplyValue.
            Add("flt.library.operators.params.subtract.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Collections.Spreads.GroupArithmetic), "SubtractValue");
            // CurveSegmentSource is bound through "This".
            Add("flt.library.graphics.direct3d11.layers.curvesegmentsource.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.CurveSegmentSource), "This");
            // Identity on Transforms.
            Add("flt.library.maths.transforms.identity.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Identity");
            // The slicewise Blend on RenderStateFunctions.
            Add("flt.library.graphics.direct3d11.states.blend.slicewise.root", typeof(RootStatelessFunctionSlicewiseNode), typeof(Library.Graphics.Direct3D11.States.RenderStateFunctions), "Blend");
            // MorphOriginBehaviour is bound through "This".
            Add("flt.library.graphics.direct3d11.particles.behaviours.morphorigin.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.Particles.MorphOriginBehaviour), "This");
            // PremultiplyTFX is bound through "Apply".
            Add("flt.library.graphics.direct3d11.compositing.premultiply.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.PremultiplyTFX), "Apply");
            // Transform2d on Transforms, as an operator only.
            Add("flt.library.maths.transforms.transform2d.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Maths.Transforms), "Transform2d");
            // RenderStateLayer uses "SolidColor".
            Add("flt.library.graphics.direct3d11.layers.renderstate.operator.root", typeof(RootFunctionOperatorNode), typeof(Library.Graphics.Direct3D11.RenderStateLayer), "SolidColor");
            // This is the last registration. An entry added after it with an existing key would
            // replace that earlier entry.
            Add("flt.library.direct3d11.postintegrate", typeof(Nodes.Direct3D11.PostIntegrateParticleShaderNode), typeof(void), "null");

        }

        /// <summary>
        /// Checks whether an identifier is known. This is the only lookup that does not throw on an
        /// unknown identifier, so callers reading patch data should call it before GetType or
        /// GetInfo. A null argument still throws ArgumentNullException.
        /// </summary>
        public bool Contains(string systemname)
        {
            // No code in the class removes or clears entries. So once this returns true for a
            // string, GetType and GetInfo with that same string find the entry on this instance.
            return nodeList.ContainsKey(systemname);
        }

        /// <summary>
        /// Returns only the node type and drops the method details. This overloads object.GetType
        /// with a string parameter rather than hiding it, so a call with no arguments still returns
        /// the registry's own runtime type.
        /// </summary>
        public Type GetType(string systemname)
        {
            // The indexer throws KeyNotFoundException for an unknown identifier. Any open generic
            // type registered for the key is returned as is, still open.
            return nodeList[systemname].nodeType;

        }

        /// <summary>
        /// Returns the stored entry itself, not a copy, so changing its fields changes the
        /// registry. Remember that "null" and typeof(void) mark entries with no method, and that an
        /// unknown identifier throws KeyNotFoundException, as in GetType.
        /// </summary>
        public NodeInfo GetInfo(string systemname)
        {
            // For example, "flt.library.maths.transforms.rotate.operator.root" yields
            // RootFunctionOperatorNode, Transforms and "Rotate". "flt.root.dx11.window" yields
            // RenderWindowNode, typeof(void) and "null".
            return nodeList[systemname];
        }
    }
}
