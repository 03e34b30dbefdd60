/*
 * Registers node and asset types with an Autofac container builder so the container can construct
 * them when nodes are created. Concrete classes go through RegisterType, and open generic classes
 * through RegisterGeneric so that any closed form can be resolved. Program passes this module to
 * FlareApplication at startup.
 */
using Autofac;
using SeldaVik.Core.Services;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Nodes.Automaton.Generic;
using SeldaVik.Nodes.Direct3D11;
using SeldaVik.Nodes.Root.Generic;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.ShaderGraph.Nodes;
using SeldaVik.Core.Nodes.Automaton;

namespace SeldaVik.App.Bootstrapper
{
    [ApplicationService("Node Lister")]
    public class AppModule : Module
    {
        /// <summary>
        /// Autofac calls Load when the module is added to a container builder, so each type
        /// registered here becomes resolvable from that container.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RenderWindowNode>();
            // Registering the open definition lets the container build any closed form on request,
            // e.g. SwitchGenericNode<float>, without listing each type argument.
            builder.RegisterGeneric(typeof(SwitchGenericNode<>));
            builder.RegisterType<RootFunctionOperatorNode>();
            builder.RegisterType<AudioAsset>();
            builder.RegisterType<RootSubPatchNodeInstance>();
            builder.RegisterType<TextureShaderNode>();
            builder.RegisterType<RootStatelessFunctionSlicewiseNode>();
            builder.RegisterGeneric(typeof(RootOutputGenericNode<>));
            builder.RegisterGeneric(typeof(RootStatefulOperatorNode<>));
            builder.RegisterType<LayerShaderNode>();
            builder.RegisterGeneric(typeof(RootInputGenericNode<>));            
            builder.RegisterGeneric(typeof(ShaderFunctionNode<>));
            builder.RegisterType<LayerShaderComputeScriptNode>();
            builder.RegisterType<PixelMaterialShaderNode>();
            builder.RegisterType<AssetTexture2d>();
            builder.RegisterType<ShaderSlicewiseNode>();
            builder.RegisterType<ForceFieldScaleShaderNode>();
            builder.RegisterType<VertexModifierShaderNode>();
            builder.RegisterType<ForceFieldShaderNode>();
            builder.RegisterType<PostIntegrateParticleShaderNode>();

            builder.RegisterType<AssetGeometry>();
            builder.RegisterType<GeometryVertexSourceNodeInstance>();
        }
    }
}
