/*
 * Builds a GPU spatial structure over particle positions, either a linked list or a histo pyramid,
 * as fixed by the kind passed to the constructor. Shader collections for both kinds are created up
 * front. The builder for the chosen kind is created lazily by SetCellCount and recreated whenever
 * the cell count changes. Build runs that builder over every element of the position buffer, so
 * SetCellCount must be called before the first Build.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SpatialStructureBuilder : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        LinkedListShaders linkedListShaders;
        HistoPyramidShaders histoShaders;

        LinkedList3dBuilder linkedListBuilder;
        HistoPyramid3dBuilder histoPyramidBuilder;

        int cellCount;
        SpatialStructureKind kind;

        public SpatialStructureKind Kind
        {
            get { return kind; }
        }

        public SpatialStructureBuilder(Direct3D11GraphicsDevice graphicsDevice, SpatialStructureKind kind)
        {
            this.kind = kind;
            this.graphicsDevice = graphicsDevice;

            linkedListShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LinkedListShaders>();
            histoShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HistoPyramidShaders>();

            // -1 stands for no count yet, so the first SetCellCount with a real count disposes
            // nothing and creates the builder.
            cellCount = -1;
        }

        public void SetCellCount(int cellCount)
        {
            // Only a changed count forces a rebuild, and the null checks below then recreate the
            // builder, which relies on SafeDispose leaving the fields null. For example, calling
            // SetCellCount(32) twice builds once, and a later SetCellCount(64) rebuilds.
            if (this.cellCount != cellCount)
            {
                this.cellCount = cellCount;
                Utilities.SafeDispose(ref linkedListBuilder);
                Utilities.SafeDispose(ref histoPyramidBuilder);
            }

            if (kind == SpatialStructureKind.LinkedList )
            {
                if ( linkedListBuilder == null )
                    linkedListBuilder = new LinkedList3dBuilder(graphicsDevice, linkedListShaders, this.cellCount);
            }

            else if (kind == SpatialStructureKind.HistoPyramid )
            {
                if (histoPyramidBuilder == null )
                    histoPyramidBuilder = new HistoPyramid3dBuilder(graphicsDevice, histoShaders, this.cellCount);
            }
        }

        public void Build(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, SharpDX.Matrix transform, IParticleCountHandler countHandler )
        {
            // The whole buffer's ElementCount is used as the particle count. A kind other than the
            // two handled here does nothing.
            if (kind == SpatialStructureKind.LinkedList)
                linkedListBuilder.Apply(graphicsContext, positionBuffer, transform, positionBuffer.ElementCount);

            else if (kind == SpatialStructureKind.HistoPyramid)
                histoPyramidBuilder.Apply(graphicsContext, positionBuffer, transform, positionBuffer.ElementCount);
        }

        /// <summary>
        /// Releases both shader collections, because the constructor creates both whatever the
        /// kind.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(histoShaders);
            graphicsDevice.ShaderCollectionFactory.Release(linkedListShaders);

            Utilities.SafeDispose(ref histoPyramidBuilder);
            Utilities.SafeDispose(ref linkedListBuilder);
        }
    }
}
