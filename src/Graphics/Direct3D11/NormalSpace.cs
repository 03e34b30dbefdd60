/*
 * Coordinate spaces for normals: Object (value 0, the default), World and View.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum NormalSpace {
        Object, World, View
    }
}
