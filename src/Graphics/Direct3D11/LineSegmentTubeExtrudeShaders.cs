/*
 * Holds two families of tube-extruding geometry shaders from one effect file, one family per entry
 * point. Each family is an array of variants toggled by radius, color and texture coordinate
 * macros. Both getters build the same 3-bit index and read it from their own array, and Dispose
 * releases both arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment tube extruders", SchaderCollectionStorage.PreferIsolated)]
    public sealed class LineSegmentTubeExtrudeShaders : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        [ShaderDescriptor(baseGS + "Segment3d_Tube.fx", "GS_Line", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_line;

        [ShaderDescriptor(baseGS + "Segment3d_Tube.fx", "GS_PointFromTo", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_pointFromTo;

        public GeometryShaderResource GS_Line(bool enableRadius, bool enableColor, bool enableTexCoord)
        {
            // The weights are radius 4, color 2 and texture coordinates 1, in the same order as
            // the macros on the fields, giving a range of 0 to 7. For example, radius and texture
            // coordinates without color gives 4 + 1 = 5.
            int ndx = 0;
            if (enableRadius) ndx += 4;
            if (enableColor) ndx += 2;
            if (enableTexCoord) ndx += 1;
            return gs_line[ndx];
        }

        /// <summary>
        /// Uses the same weights as GS_Line, so one set of flags selects matching variants from the
        /// two entry points.
        /// </summary>
        public GeometryShaderResource GS_PointFromTo(bool enableRadius, bool enableColor, bool enableTexCoord)
        {
            int ndx = 0;
            if (enableRadius) ndx += 4;
            if (enableColor) ndx += 2;
            if (enableTexCoord) ndx += 1;
            return gs_pointFromTo[ndx];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(gs_line);
            Utilities.SafeDisposeAll(gs_pointFromTo);
        }
    }
}
