/*
 * Invokes each non-null post-processor delegate of a spread in index order, passing every one of
 * them the same register context; a null spread does nothing.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11;

/// <summary>
/// Extensions for post processing
/// </summary>
[ComVisible(false)]
public static class ScenePostProcessorExtensionMethods
{
	public static void ApplyAll(this Spread<ScenePostProcessorDelegate> layers, IScenePostProcessorRegisterContext registerContext)
	{
		if (layers == null)
		{
			return;
		}
		for (int i = 0; i < layers.Count; i++)
		{
			if (layers[i] != null)
			{
				layers[i](registerContext);
			}
		}
	}
}
