/*
 * Wraps named shader parts as modifier functions and runs face modifiers ahead of chained parent
 * modifiers. Each function class keeps a name and shader part, stores the container that
 * AttachContainer hands it, and passes binding work to that container in PrepareCall, so
 * AttachContainer must run before PrepareCall or Variables are used. The triangle and quad
 * predicate types each wrap one inner PredicateFunction and forward every member to it, and their
 * GetPredicate extensions unwrap them to the shared type. The two WithParents classes write their
 * settings into a GeometryModifierContext, run their inner face modifier a set number of times,
 * and then apply the parent modifiers to the same context.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Functional;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Wraps a shader snippet that evaluates a condition; its variables are available only after
    /// AttachContainer has run.
    /// </summary>
    public sealed class PredicateFunction : IShaderFunction
    {
        private readonly string name;
        private readonly IShaderPart shaderPart;
        /// <summary>
        /// Null until AttachContainer runs; PrepareCall and Variables dereference it without a
        /// check, so using either first throws a NullReferenceException.
        /// </summary>
        private ShaderFunctionContainer shaderFunctionContainer = null!;

        public PredicateFunction(string name, IShaderPart shaderPart)
        {
            this.name = name;
            this.shaderPart = shaderPart;
        }

        public string Name => name;
        public IShaderPart ShaderPart => shaderPart;
        /// <summary>
        /// Read from the container on every access rather than copied, so it reflects the list of
        /// the container attached most recently.
        /// </summary>
        public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
        /// <summary>
        /// A new empty array is returned on every call; predicates reserve no names.
        /// </summary>
        public IReadOnlyList<string> ReservedVariableNames => new string[] { };

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            // The reflection data is ignored here, and a second call replaces the stored
            // container, so later bindings go through the newer one.
            shaderFunctionContainer = container;
        }

        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            // The container applies the bindings itself; this method only passes on the context
            // and binding host it was given.
            shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
        }
    }

    /// <summary>
    /// Gives a predicate a triangle-specific type so that it cannot be passed where a quad
    /// predicate is expected; all members forward to the inner predicate.
    /// </summary>
    public sealed class TrianglePredicateFunction : IShaderFunction
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every forwarded call reaches the
        /// same predicate.
        /// </summary>
        private readonly PredicateFunction predicateFunction;

        /// <summary>
        /// Exposed so that GetPredicate can hand the inner predicate to code that takes the untyped
        /// PredicateFunction.
        /// </summary>
        public PredicateFunction PredicateFunction => predicateFunction;
        public string Name => predicateFunction.Name;
        public IShaderPart ShaderPart => predicateFunction.ShaderPart;
        public IReadOnlyList<string> ReservedVariableNames => predicateFunction.ReservedVariableNames;
        public IReadOnlyList<string> Variables => predicateFunction.Variables;

        public TrianglePredicateFunction(string name, IShaderPart shaderPart)
        {
            predicateFunction = new PredicateFunction(name, shaderPart);
        }

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            // The container is stored on the inner predicate, so its Variables and PrepareCall
            // work even when it is reached through GetPredicate.
            predicateFunction.AttachContainer(container, reflectionData);
        }
        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            predicateFunction.PrepareCall(graphicsContext, bindingHost);
        }
    }
    public static class TrianglePredicateFunctionExtensions
    {
        /// <summary>
        /// Allows a null predicate to pass through as null, so the predicate stays optional.
        /// </summary>
        public static PredicateFunction? GetPredicate(this TrianglePredicateFunction? predicate)
        {
            // A null wrapper gives null rather than throwing, which lets callers pass an absent
            // triangle predicate straight on.
            if (predicate == null) return null;
            return predicate.PredicateFunction;
        }
    }

    /// <summary>
    /// The quad counterpart of TrianglePredicateFunction, with the same forwarding.
    /// </summary>
    public sealed class QuadPredicateFunction : IShaderFunction
    {
        /// <summary>
        /// Built in the constructor from the same name and part that are passed in, as in the
        /// triangle wrapper.
        /// </summary>
        private readonly PredicateFunction predicateFunction;

        public PredicateFunction PredicateFunction => predicateFunction;
        public string Name => predicateFunction.Name;
        public IShaderPart ShaderPart => predicateFunction.ShaderPart;
        public IReadOnlyList<string> ReservedVariableNames => predicateFunction.ReservedVariableNames;
        public IReadOnlyList<string> Variables => predicateFunction.Variables;

        public QuadPredicateFunction(string name, IShaderPart shaderPart)
        {
            predicateFunction = new PredicateFunction(name, shaderPart);
        }

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            predicateFunction.AttachContainer(container, reflectionData);
        }
        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            predicateFunction.PrepareCall(graphicsContext, bindingHost);
        }
    }
    public static class QuadPredicateFunctionExtensions
    {
        public static PredicateFunction? GetPredicate(this QuadPredicateFunction? predicate)
        {
            // Null in gives null out, so a missing quad predicate stays optional after unwrapping.
            if (predicate == null) return null;
            return predicate.PredicateFunction;
        }
    }

    /// <summary>
    /// Follows the same pattern as PredicateFunction: the container is stored on attach, reflection
    /// data is not read, and PrepareCall defers to the container.
    /// </summary>
    public sealed class OperatorFunction : IShaderFunction
    {
        private readonly string name;
        private readonly IShaderPart shaderPart;
        private ShaderFunctionContainer shaderFunctionContainer = null!;

        public OperatorFunction(string name, IShaderPart shaderPart)
        {
            this.name = name;
            this.shaderPart = shaderPart;
        }

        public string Name => name;
        public IShaderPart ShaderPart => shaderPart;
        public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
        /// <summary>
        /// A new empty array is built on every access, so this function reserves no variable names.
        /// </summary>
        public IReadOnlyList<string> ReservedVariableNames => new string[] { };

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            shaderFunctionContainer = container;
        }

        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
        }
    }
    /// <summary>
    /// Same shape as OperatorFunction, with its own type so that it can be assigned only to the
    /// point selector slot.
    /// </summary>
    public sealed class PointSelectorFunction : IShaderFunction
    {
        private readonly string name;
        private readonly IShaderPart shaderPart;
        private ShaderFunctionContainer shaderFunctionContainer = null!;

        public PointSelectorFunction(string name, IShaderPart shaderPart)
        {
            this.name = name;
            this.shaderPart = shaderPart;
        }

        public string Name => name;
        public IShaderPart ShaderPart => shaderPart;
        public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
        public IReadOnlyList<string> ReservedVariableNames => new string[] { };

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            shaderFunctionContainer = container;
        }

        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
        }
    }
    /// <summary>
    /// Same shape again, used for the host's direction slot.
    /// </summary>
    public sealed class DirectionFunction : IShaderFunction
    {
        private readonly string name;
        private readonly IShaderPart shaderPart;
        private ShaderFunctionContainer shaderFunctionContainer = null!;

        public DirectionFunction(string name, IShaderPart shaderPart)
        {
            this.name = name;
            this.shaderPart = shaderPart;
        }

        public string Name => name;
        public IShaderPart ShaderPart => shaderPart;
        public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
        public IReadOnlyList<string> ReservedVariableNames => new string[] { };

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            shaderFunctionContainer = container;
        }

        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
        }
    }

    /// <summary>
    /// Unlike the other functions, it reserves the name WeightBuffer_Reserved for its own buffer.
    /// </summary>
    public sealed class DisplaceFunction : IShaderFunction
    {
        private readonly string name;
        private readonly IShaderPart shaderPart;
        private ShaderFunctionContainer shaderFunctionContainer = null!;
        /// <summary>
        /// A public field that stays null unless the attached shader declares
        /// WeightBuffer_Reserved, so readers must check it before use.
        /// </summary>
        public IDataSink<int> weightBufferIndex = null!;

        public DisplaceFunction(string name, IShaderPart shaderPart)
        {
            this.name = name;
            this.shaderPart = shaderPart;
        }

        public string Name => name;
        public IShaderPart ShaderPart => shaderPart;
        public IReadOnlyList<string> Variables => shaderFunctionContainer.Variables;
        /// <summary>
        /// Built fresh on each access; this is the only function here that reserves a name, which
        /// keeps WeightBuffer_Reserved apart from user variables.
        /// </summary>
        public IReadOnlyList<string> ReservedVariableNames => new string[] { "WeightBuffer_Reserved" };

        public void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData)
        {
            shaderFunctionContainer = container;

            // The weight index pin is created only when the shader declares the reserved buffer,
            // so weightBufferIndex stays null otherwise.
            if (reflectionData.ShaderResources
                .Where(sr => sr.Name == "WeightBuffer_Reserved").FirstOrDefault() != null)
            {
                // The sink is created on the root container, not on the function's own container,
                // under the label "Weight Buffer Index" with default 0.
                weightBufferIndex = container.RootContainer
                    .CreateDataSink<int>(new PropertyMetadata("Weight Buffer Index", 0));
            }
        }

        public void PrepareCall(Direct3D11GraphicsContext graphicsContext,
            ShaderBindingHost bindingHost)
        {
            // Only the container's bindings are applied; the weight index sink is not read in this
            // method.
            shaderFunctionContainer.ApplyBindings(graphicsContext, bindingHost);
        }
    }

    /// <summary>
    /// Runs a face modifier host a set number of times, then runs the chained parent modifiers on
    /// the same context.
    /// </summary>
    public class FaceModifierHostWithParents : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private IShaderPartsAssembler partsAssembler;
        private FaceModifierHost faceHost = null!;
        /// <summary>
        /// Optional hook that runs once per enabled Apply, before any host pass; when it is null,
        /// nothing runs.
        /// </summary>
        public Action<GeometryModifierContext>? additionalTask;
        /// <summary>
        /// Defaults to false, so Apply does no face work until a caller sets it to true.
        /// </summary>
        public bool Enabled;

        public Spread<GeometryModifierDelegate> parentModifiers;

        /// <summary>
        /// These setters forward to the inner host, so they are only valid after construction.
        /// </summary>
        public string Title { set=> faceHost.Title = value; }
        public PredicateFunction Predicate { set => faceHost.Predicate = value; }

        public DisplaceFunction DisplaceFunction { set => faceHost.DisplaceFunction = value; }
        public OperatorFunction OperatorFunction { set => faceHost.OperatorFunction = value; }
        public PointSelectorFunction PointSelector { set => faceHost.PointSelector = value; }
        public DirectionFunction Direction { set => faceHost.DirectionFunction = value; }

        public GeometryModifierContext.ModifierSettings Settings;

        public FaceModifierHost Host { get => faceHost; }
        /// <summary>
        /// With the default of 1, each enabled Apply runs the host exactly once.
        /// </summary>
        public int IterationCount = 1;

        public FaceModifierHostWithParents(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider, string hostPath, bool hasUvSupport = false)
        {
            // Only the device is checked here; a null assembler or id provider is passed to
            // FaceModifierHost as it is.
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            this.partsAssembler = partsAssembler;
            // The host compiles the compute entry point "CS" from hostPath, and the UV flag is
            // passed straight through.
            this.faceHost = new FaceModifierHost(this.graphicsDevice, partsAssembler, uniqueIdProvider, new ShaderDescriptor(hostPath, ShaderByteCodeType.ComputeShader, "CS"), hasUvSupport);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // The disabled path skips the settings write and additionalTask as well as the host
            // passes.
            if (!Enabled) { parentModifiers.ApplyAll(modifierContext); return; }
            // Settings are written into the shared context before the extra task runs, so that
            // task sees them.
            modifierContext.Settings = Settings;
            additionalTask?.Invoke(modifierContext);
            // If IterationCount is zero or negative, the host is skipped, but the parent modifiers
            // still run.
            for (int i = 0; i < IterationCount; i++)
            {
                // Every pass gets the same context object; for example, IterationCount 3 gives
                // three host passes followed by one parent pass.
                faceHost.Apply(modifierContext);
            }
            // Parents run after this modifier, in the order ApplyAll uses; if this modifier is
            // disabled, its parents still run.
            parentModifiers.ApplyAll(modifierContext);
        }

        public void Dispose()
        {
            // Only the inner host is released; the parent modifiers and additionalTask are not
            // disposed here.
            Utilities.SafeDispose(ref faceHost);
        }
    }

    /// <summary>
    /// The same flow as FaceModifierHostWithParents, but the compute shader is supplied on each
    /// call and no extra task runs.
    /// </summary>
    public class FaceModifierWithParents
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Created in the constructor from the device alone and exposed through Host.
        /// </summary>
        private FaceModifier faceHost = null!;

        public Spread<GeometryModifierDelegate> parentModifiers;
        public bool Enabled;
        public string Title = "";
        public GeometryModifierContext.ModifierSettings Settings;
        public FaceModifier Host { get => faceHost; }
        /// <summary>
        /// Has the same role as IterationCount in FaceModifierHostWithParents and the same default
        /// of 1.
        /// </summary>
        public int ItrationCount = 1;

        public FaceModifierWithParents(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            // No shader is given at construction; each Apply supplies the compute shader instead.
            this.faceHost = new FaceModifier(graphicsDevice);
        }

        public void Apply(GeometryModifierContext modifierContext, ComputeShaderResource computeShader)
        {
            // When disabled, Settings are not written, so the context keeps whatever settings it
            // already held before the parents run.
            if (!Enabled) { parentModifiers.ApplyAll(modifierContext); return; }
            modifierContext.Settings = Settings;
            // A value of zero or less skips the face passes, and the parents still run afterwards.
            for (int i = 0; i < ItrationCount; i++)
            {
                // The same compute shader is used for every iteration of one Apply call.
                faceHost.Apply(modifierContext, computeShader);
            }
            // The parents run once, after all face passes, on the context that those passes have
            // modified.
            parentModifiers.ApplyAll(modifierContext);
        }
    }
}
