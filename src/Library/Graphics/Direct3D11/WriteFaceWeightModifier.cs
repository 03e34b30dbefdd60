/*
 * Builds face weights through a face-modifier host on the face BuildFaceWeight effect. Unlike the
 * quad modifiers, This returns this class's own Apply rather than the host's. It takes an index
 * instead of generation settings, so the host's Settings is never assigned here. When enabled,
 * Apply builds the weights for the cached index and then runs the parent modifiers with the same
 * context.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class WriteFaceWeightModifier : IDisposable
    {
        private FaceModifierHostWithParents modifierInstance;

        /// <summary>
        /// Cached by This and read by Apply; it stays 0 until This is first called.
        /// </summary>
        private int index;

        #region Sink ports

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

        [DataSink]
        public PointSelectorFunction PointSelectorFunction
        {
            set
            {
                modifierInstance.PointSelector = value;
            }
        }
        #endregion

        #region Constructors

        public WriteFaceWeightModifier(
            Direct3D11GraphicsDevice graphicsDevice, 
            IShaderPartsAssembler partsAssembler, 
            IUniqueIdProvider uniqueIdProvider
        )
        {
            // Only the device is checked; the parts assembler and id provider go to the host as
            // given.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            
            modifierInstance = new FaceModifierHostWithParents(
                graphicsDevice, partsAssembler, uniqueIdProvider, 
                "/hosts/modifiers/face/BuildFaceWeight.fx");
        }
        #endregion

        #region IModuleHost Members
        [Metadata("flt.library.graphics.direct3d11.gpugeometry.buildfaceweight",
        "BuildFaceWeight",
        "Direct3D11", SubCategory = "Modifiers",
        Author = "daldetro",
        Help = ""),
        ]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title]
            string title,
            [Default(true)]
            bool enabled,
            int index,
            Spread<GeometryModifierDelegate> parentModifiers
        )
        {
            
            modifierInstance.Title = title;
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;
            
            // For example, index 3 makes each later Apply call BuildFaceWeight(context, 3), until
            // This is called again with a different index.
            this.index = index;

            // Returning this class's Apply rather than the host's means the enable check and the
            // weight build below decide what the delegate does.
            return Apply;
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // When disabled, only this node's weights are skipped; the upstream chain still runs.
            if (modifierInstance.Enabled)
                modifierInstance.Host.BuildFaceWeight(modifierContext, index);
            // The parents run after this node's own weight build and use the same context, so they
            // see whatever it wrote.
            modifierInstance.parentModifiers.ApplyAll(modifierContext);
        }
        
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Utilities.SafeDispose(ref modifierInstance);
        }
        #endregion

    }
}
