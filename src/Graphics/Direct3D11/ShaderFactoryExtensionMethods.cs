/*
 * Fills the shader fields of collection objects by reflection, driven by attributes on each field.
 * A field marked with ShaderDescriptorAttribute gets one shader, or, when it is an array, one
 * shader per macro permutation from ShaderPermutationGenerator, stored in generation order.
 * InjectShaders creates the shader resources through the device's shader factory.
 * BuildShaderByteCodes walks the same fields only to produce byte code, and reports how many
 * shaders an injection of that type would create.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SharpDX.Direct3D;

    [ComVisible(false)]
    public static class ShaderFactoryExtensionMethods
    {
        private static object CreateShader(Direct3D11GraphicsDevice graphicsDevice, FieldInfo fieldInfo, params ShaderMacro[] defaultMacros)
        {
            // The descriptor attribute is required, and both callers only pass fields that carry
            // it. Macros from ShaderMacroAttribute come first, followed by the passed macros,
            // which for array fields are one permutation.
            var shaderDescriptorAttr = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();
            var shaderMacroAttributes = fieldInfo.GetCustomAttributes<ShaderMacroAttribute>();
            var shaderMacros = shaderMacroAttributes.Select(sa => sa.Macro).Concat(defaultMacros).ToArray();

            var elementType = fieldInfo.FieldType;

            // For array fields the element type decides which kind of object is created for each
            // slot.
            if (elementType.IsArray)
            {
                elementType = elementType.GetElementType();
            };

            var shaderDescriptor = new ShaderDescriptor(
                shaderDescriptorAttr.Path,
                shaderDescriptorAttr.ByteCodeType,
                shaderDescriptorAttr.EntryPoint,
                shaderMacros
                );

            // This kind pairs the vertex shader with a geometry binding context built from the
            // vertex byte code, which the plain resource path does not provide.
            if (elementType == typeof(VertexShaderWithBindingContext))
            {
                ShaderByteCode vertexSignature;
                var shader = graphicsDevice.ShaderFactory.GetVertexShaderWithSignature(shaderDescriptor, out vertexSignature);
                return new VertexShaderWithBindingContext
                {
                    VertexShader = shader,
                    BindingContext = graphicsDevice.CreateGeometryBindingContext(vertexSignature.Data)
                };
            }
            else if (
                    elementType == typeof(VertexShaderResource) ||
                    elementType == typeof(PixelShaderResource) ||
                    elementType == typeof(HullShaderResource) ||
                    elementType == typeof(DomainShaderResource) ||
                    elementType == typeof(GeometryShaderResource) ||
                    elementType == typeof(ComputeShaderResource))
            {
                // GetShaderResource chooses the resource kind from the descriptor's shader type,
                // not from the field type. The attribute's byte code type and the field type
                // therefore have to agree for the later SetValue to accept the object.
                return graphicsDevice.ShaderFactory.GetShaderResource(shaderDescriptor);
            }


            // Field types outside the listed ones throw here, after the descriptor is built but
            // before any byte code is requested.
            throw new InvalidOperationException("Invalid Shader type");
        }

        private static void CreateShaderBytecode(Direct3D11GraphicsDevice graphicsDevice, FieldInfo fieldInfo, params ShaderMacro[] defaultMacros)
        {
            var shaderDescriptorAttr = fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>();
            var shaderMacroAttributes = fieldInfo.GetCustomAttributes<ShaderMacroAttribute>();
            var shaderMacros = shaderMacroAttributes.Select(sa => sa.Macro).Concat(defaultMacros).ToArray();

            var elementType = fieldInfo.FieldType;

            if (elementType.IsArray)
            {
                elementType = elementType.GetElementType();
            };

            var shaderDescriptor = new ShaderDescriptor(
                shaderDescriptorAttr.Path,
                shaderDescriptorAttr.ByteCodeType,
                shaderDescriptorAttr.EntryPoint,
                shaderMacros
                );

            // Only byte code is produced here, and no resource or binding context is created.
            graphicsDevice.ShaderFactory.BuildByteCode(shaderDescriptor);
        }

        public static int BuildShaderByteCodes(this Direct3D11GraphicsDevice graphicsDevice, Type shaderCollectionType)
        {
            var fields = shaderCollectionType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            var expectedShaderCount = 0;

            for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
            {
                var fieldInfo = fields[fieldIndex];

                if (fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>() != null)
                {
                    if (fieldInfo.FieldType.IsArray)
                    {
                        // For example, an array field with one ShaderBoolMacro and a
                        // ShaderStringRange of three choices yields 2 × 3 = 6 permutations, so six
                        // byte codes are built and 6 is added to the count.
                        var permutations = ShaderPermutationGenerator.Generate(fieldInfo.GetCustomAttributes().ToArray());

                        for (int i = 0; i < permutations.Count; i++)
                        {
                            var permutation = permutations[i];
                            ShaderFactoryExtensionMethods.CreateShaderBytecode(graphicsDevice, fieldInfo, permutation);
                        }
                        expectedShaderCount += permutations.Count;
                    }
                    else
                    {
                        ShaderFactoryExtensionMethods.CreateShaderBytecode(graphicsDevice, fieldInfo);
                        expectedShaderCount += 1;
                    }
                        
                }
            }

            return expectedShaderCount;

        }

        internal static void InjectShaders(this Direct3D11GraphicsDevice graphicsDevice, object shaderHolder)
        {
            var fields = shaderHolder.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
            {
                var fieldInfo = fields[fieldIndex];
                if (fieldInfo.GetCustomAttribute<ShaderDescriptorAttribute>() != null)
                {
                    // A field that already holds a value stops injection with an exception, so
                    // each holder object can be injected only once. Fields processed earlier in
                    // this loop stay filled.
                    if (fieldInfo.GetValue(shaderHolder) != null)
                        throw new Exception("Shader was already created");

                    if (fieldInfo.FieldType.IsArray)
                    {
                        //Create all permutations
                        var permutations = ShaderPermutationGenerator.Generate(fieldInfo.GetCustomAttributes().ToArray());
                        // The array length equals the permutation count and slot i holds
                        // permutation i, so callers index the array in the generator's order.
                        var allPermutationsArray = Array.CreateInstance(fieldInfo.FieldType.GetElementType(), permutations.Count);

                        for (int i = 0; i < allPermutationsArray.Length; i++)
                        {
                            var permutation = permutations[i];
                            var shader = ShaderFactoryExtensionMethods.CreateShader(graphicsDevice, fieldInfo, permutation);
                            allPermutationsArray.SetValue(shader, i);
                        }
                        fieldInfo.SetValue(shaderHolder, allPermutationsArray);
                    }
                    else
                    {
                        fieldInfo.SetValue(shaderHolder, ShaderFactoryExtensionMethods.CreateShader(graphicsDevice, fieldInfo));
                    }
                }
            }
        }
    }
}
