/*
 * Holds one camera across calls and lets a list of controller callbacks change it in order each
 * time, returning the same object. A reset replaces it with a new camera built from the default
 * camera's Properties; without a reset, the controllers' changes keep building on the previous
 * call.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Library.Graphics.Scene
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ControllableCamera
    {
        Camera currentCamera = new Camera();

        [Metadata(
            "flt.library.graphics.scene.camera.controllable",
            "ControllableCamera",
            "Camera",
            SubCategory = "Join",
            Author = "daldetro")]
        [Operator(false)]
        [ViewportDisplay]
        public Camera Controllable(Camera defaultCamera,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset,
            [DataCollector]IReadOnlyList<Action<Camera>> controllers)
        {
            // defaultCamera is read only on reset. Before the first reset, the controllers start
            // from a plain new Camera.
            if(reset)
                currentCamera = defaultCamera != null ? new Camera(defaultCamera.Properties, "Camera") : new Camera();

            for (int i = 0; i < controllers.Count; i++ )
            {
                if (controllers[i] != null)
                    controllers[i](currentCamera);
            }
            
            return currentCamera;
        }
    }

}
