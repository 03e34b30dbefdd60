/*
 * Wraps a two-variant compute shader as a particle behaviour that publishes itself on its "Output"
 * pin. The constructor splits the packed bytecode into parts: the first two hold the particle
 * attributes the shader reads and writes, and the next two are compute shaders. Shader inputs are
 * reflected from the first of those shaders only and turned into pins through a
 * ShaderInputReflector. Apply binds those inputs, picks a shader variant from the behaviour
 * context, dispatches over all particles and then unbinds the inputs.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Graph;
#endregion

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class ParticleForceFieldRenderer : IParticleBehaviour, IDisposable
    {
        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;
        private ComputeShaderResource[] computeShaders;
        private IDataSink<bool> enabled;
        private IDataSource<IParticleBehaviour> output;
        private ShaderInputReflector inputReflector;
        private BindingRequirements bindings;
        private ParticleBehaviourKind kind;
        #endregion

        #region Properties
        public bool Enabled
        {
            get { return enabled.Value; }
        }
        public string Name
        {
            get { return "Force Field"; }
        }
        public BindingRequirements? BindingRequirements
        {
            get { return bindings; }
        }
        public ParticleBehaviourKind Kind {
            get { return kind; }
        }
        #endregion

        #region Constructors
        public ParticleForceFieldRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode,ParticleBehaviourKind kind)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            this.kind = kind;
            enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            output = container.CreateDataSource<IParticleBehaviour>(new PropertyMetadata("Output", 0));
            // The data source carries this object itself, so downstream nodes call Apply and read
            // BindingRequirements on it directly.
            output.Value = this;

            computeShaders = new ComputeShaderResource[2];

            
            // At least four parts are needed; with fewer, the indexing below throws
            // ArgumentOutOfRangeException.
            List<byte[]> bytecodes = MultiPartShaderReader.Split(shaderByteCode);
            // Only the first four bytes of each attribute part are read, as an Int32 cast to
            // ParticleAttribute.
            var readAttribs = (ParticleAttribute)BitConverter.ToInt32(bytecodes[0], 0);
            var writeAttribs = (ParticleAttribute)BitConverter.ToInt32(bytecodes[1], 0);

            computeShaders[0] = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, bytecodes[2]));
            computeShaders[1] = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, bytecodes[3]));

            // Pins come only from the reflection of bytecodes[2], and the same input bindings are
            // applied before whichever variant runs.
            var reflection = ShaderReflectionBuilder.ReflectShader(new SharpDX.D3DCompiler.ShaderReflection(bytecodes[2]));
            inputReflector = new ShaderInputReflector(this.graphicsDevice,container, new ParticleReflectionPredicate(), reflection, ResourceBindingStageFlags.Compute);
            bindings =
                new BindingRequirements(readAttribs, writeAttribs, true);
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDisposeAll(computeShaders);
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            inputReflector.Apply(graphicsContext);

            // computeShaders[1] (from bytecodes[3]) is used when the context asks for the
            // selection, computeShaders[0] (from bytecodes[2]) otherwise.
            if (behaviourContext.ApplyOnSelection)
                graphicsContext.SetComputeState(computeShaders[1]);
            else
                graphicsContext.SetComputeState(computeShaders[0]);

            behaviourContext.DispatchAll(graphicsContext);
            // Detaching after the dispatch means the next behaviour starts without this one's
            // input bindings.
            inputReflector.Detach(graphicsContext);
        }
        #endregion
    }
}
