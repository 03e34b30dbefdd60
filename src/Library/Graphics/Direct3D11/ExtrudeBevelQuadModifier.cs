/*
 * Builds a quad extrude-and-bevel modifier from a face-modifier host on the ExtrudeBevel effect
 * plus a dynamic constant buffer of two floats. This stores the title, enable flag, parents and
 * settings on the host and caches the extrude and bevel factors in a field. The host is given
 * AttachExtraSettings as its additional task. When the host invokes that task with a context, it
 * uploads the cached factors and binds the buffer. The factors therefore reach the GPU only
 * through that callback and not when This is called. Dispose frees the buffer first and then the
 * host.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class ExtrudeBevelQuadModifier : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;
        /// <summary>
        /// Sized for one Vector2: X holds the extrude factor and Y the bevel factor.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Written by This and read by AttachExtraSettings. It holds (0, 0) until This first runs.
        /// </summary>
        private Vector2 settings;

        #region Sink ports

        [DataSink]
        public QuadPredicateFunction PredicateFunction
        {
            set
            {
                // A null QuadPredicateFunction throws, because GetPredicate is called on it before
                // anything is stored.
                modifierInstance.Predicate = value.GetPredicate();
            }
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                modifierInstance.DisplaceFunction = value;
            }
        }

        [DataSink]
        public OperatorFunction OperatorFunction
        {
            set
            {
                modifierInstance.OperatorFunction = value;
            }
        }

        #endregion

        #region Constructors

        public ExtrudeBevelQuadModifier(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider)
        {            
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/quad/ExtrudeBevel.fx"
            );
            // Hooks the factor upload into the host, so it runs with whatever context the host
            // supplies.
            modifierInstance.additionalTask = AttachExtraSettings;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }
        #endregion

        #region IModuleHost Members
        /// <summary>
        /// This stores the incoming settings on the host, then writes strength into the host's
        /// settings. The factors are only cached here.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.quads.extrudebevel",
        "ExtrudeBevel",
        "Direct3D11", SubCategory = "Modifiers.Quad",
        Author = "daldetro",
        Help = ""),
        ]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]
            string title,
            [Default(true)]
            bool enabled,
            [Default(1f)]
            Vector3 strength,
            [Default(1f)]
            float ExtrudeFactor,
            [Default(1f)]
            float BevelFactor,
            GeometryModifierContext.ModifierSettings generationSettings,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            modifierInstance.Settings = generationSettings;
            // Strength replaces the whole displacement-strength vector after the settings are
            // assigned, overriding what generationSettings carried.
            modifierInstance.Settings.FixedDisplacementStrength = strength;
            // For example, ExtrudeFactor 2 and BevelFactor 0.5 leave settings at (2, 0.5), which
            // the next AttachExtraSettings call writes to the buffer.
            settings.X = ExtrudeFactor;
            settings.Y = BevelFactor;
            return modifierInstance.Apply;
        }

        private void AttachExtraSettings(GeometryModifierContext context)
        {
            // The current factors are uploaded on every invocation, so a change made by This takes
            // effect the next time the host runs this task. The buffer is then bound at slot 0 for
            // the compute stage only.
            context.GraphicsContext.WriteConstantBuffer(constantBuffer, settings);
            context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Utilities.SafeDispose(ref constantBuffer);
            Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion

    }
}
