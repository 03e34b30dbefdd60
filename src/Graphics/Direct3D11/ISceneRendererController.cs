/*
 * Scene controller that reports Enabled, can change the scene render data, and can supply a
 * renderer built from an inner one.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SceneRenderData = SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneRenderData;

    [Name( "scene controller" )]
    public interface ISceneRendererController {
        bool Enabled { get; }

        /// <summary>
        /// Receives the current render data and returns the data to use from then on.
        /// </summary>
        SceneRenderData ChangeRenderData( SceneRenderData renderData );
        /// <summary>
        /// Receives the inner renderer and returns the renderer to use in its place.
        /// </summary>
        ISceneRenderer CreateCustomRenderer( ISceneRenderer innerRenderer );
    }
}
