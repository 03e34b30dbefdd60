/*
 * Writes a spread of Direct3D11 geometries to one file through FlareMeshWriter. The export node
 * first rejects a missing spread or any null slice. It then gathers the normal, texcoord, tangent,
 * normal-flag and compressor choices into one MeshExportOptions. Finally, it serialises every
 * geometry with its tags into a byte array using the stored device and writes that array to the
 * path.
 */
using System;
using System.IO;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExportFlm
    {
        /// <summary>
        /// The device is passed to FlareMeshWriter when the geometry is serialised.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        public ExportFlm(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.exportflm", "MeshExporter", "Direct3D11", SubCategory = "Geometry", Author = "nodeauthor", Help = "")]
        [Operator(true)]
        [FlowControl("Apply", false)]
        public bool ObjExporter(
            [StringType(Runtime.StringType.FileSave)] String path,
            Spread<SeldaVik.Graphics.Direct3D11.Geometry> geometry,
            Spread<Int3> tag, 
            FlareMeshWriter.AttributeGeneration normalsMode = FlareMeshWriter.AttributeGeneration.GenerateIfMissing,
            FlareMeshWriter.AttributeGeneration texcoordMode = FlareMeshWriter.AttributeGeneration.UseExistingOrIgnore,
            FlareMeshWriter.AttributeGeneration tangentMode = FlareMeshWriter.AttributeGeneration.UseExistingOrIgnore,
            FlareMeshWriter.Compressor compressor = FlareMeshWriter.Compressor.None,
            MeshProcUtils.NormalsFlags normalFlags = MeshProcUtils.NormalsFlags.Area
            )
        {
            // A null spread returns false without creating or touching the file.
            if (geometry != null)
            {
                for (var i = 0; i < geometry.SliceCount; i++)
                {
                    // One null slice aborts the whole export before anything is serialised or
                    // written, so no partial file is produced.
                    if (geometry[i] == null)
                    {
                        return false;
                    }
                }
                FlareMeshWriter.MeshExportOptions opt = new FlareMeshWriter.MeshExportOptions();
                {
                    opt.compressor = compressor;
                    // Bounding generation is forced on regardless of the node's inputs.
                    opt.ForceBoundingGeneration = true;
                    opt.normalFlags = normalFlags;
                    opt.normals = normalsMode;                   
                    opt.tangents = tangentMode;
                    opt.texCoord = texcoordMode;
                };

                // The whole file is built in memory before writing. If serialisation throws, any
                // existing file at the path is left as it was.
                byte[] data = FlareMeshWriter.WriteArrayCompressed(graphicsDevice, geometry, tag, opt);

                // WriteAllBytes creates or overwrites the file. A null or empty path or an I/O
                // failure surfaces as an exception rather than a false result.
                File.WriteAllBytes(path, data);
                return true;

            }
            return false;
        }

    }
}
