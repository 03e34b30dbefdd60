/*
 * Node functions that build material structs from colour and scalar inputs. Both multiply each
 * colour's RGB by its alpha, so alpha works as an intensity scale rather than transparency and is
 * not stored. The scalar inputs are copied unchanged.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Materials;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Lights
{
    [FunctionLibrary("MaterialBasic")]
    [ComVisible(false)]
    public static class MaterialBasic
    {
        [Metadata(
            "flt.library.graphics.material.join",
            "Material",
            "Join",
            SubCategory = "Basic",
            Author = "jdoe")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Join(
            out ColorMaterial output,
            [Default(0, 0, 0, 1)]
            Color4 emissiveColor,
            [Default(0.5f, 0.5f, 0.5f, 1)]
            Color4 diffuseColor,
            [Default(0.5f, 0.5f, 0.5f, 0.2f)]
            Color4 specularColor,
            float ambientIntensity = 0.1f,
            float aoFactor = 1f,
            float reflectionIntensity = 1f,
            float roughness = 1f
            )
        {
            // Example: an emissive input of (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0). The default
            // (0,0,0,1) gives black.
            output.emissive = emissiveColor.ToVector3() * emissiveColor.Alpha;
            // output is an out struct, so C# requires every field to be assigned before return.
            // This padding slot has no input, so it is set to zero.
            output.emissivePadding = 0f;
            output.diffuseColor = diffuseColor.ToVector3() * diffuseColor.Alpha;
            // The default specular (0.5,0.5,0.5,0.2) becomes (0.1,0.1,0.1), much weaker than its
            // RGB alone suggests.
            output.specularColor = specularColor.ToVector3() * specularColor.Alpha;
            output.ambientIntensity = ambientIntensity;
            output.aoFactor = aoFactor;
            output.reflectionIntensity = reflectionIntensity;
            output.roughness = roughness;
        }

        [Metadata(
            "flt.library.graphics.pathtracingmaterial.join",
            "Material",
            "Join",
            SubCategory = "PathTracing",
            Author = "jdoe")]
        [Operator(false)]
        [Slicewise(false)]
        public static void PathTracingJoin(
            out PathTracingMaterial output,
            PathTracerMaterialKind kind,
            [Default(0, 0, 0, 1)]
            Color4 emissiveColor,
            [Default(0.5f, 0.5f, 0.5f, 1)]
            Color4 color,
            float reflectionFactor = 0f,
            float roughness = 0.5f
            )
        {
            // This uses the same alpha premultiplication as Join. The kind and the scalar inputs
            // are stored as given.
            output.Kind = kind;
            output.reflectionFactor = reflectionFactor;
            output.EmissiveColor = emissiveColor.ToVector3() * emissiveColor.Alpha;
            // The default colour (0.5,0.5,0.5,1) has alpha 1, so it stays (0.5,0.5,0.5).
            output.Color = color.ToVector3() * color.Alpha;
            output.roughness = roughness;
        }
    }
}
