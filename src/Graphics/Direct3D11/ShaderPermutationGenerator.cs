/*
 * Expands a shader field's attributes into every combination of macro values. Plain
 * ShaderMacroAttribute macros form the base set. Each ShaderBoolMacro, ShaderEnumMacroRange or
 * ShaderStringRange, in array order, adds one level to a depth-first walk that appends one macro
 * per choice. A stack holds the macro array built so far, and each leaf adds the top array to the
 * result.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SharpDX.Direct3D;

    [ComVisible(false)]
    public static class ShaderPermutationGenerator
    {
        public static IReadOnlyList<ShaderMacro[]> Generate(params Attribute[] attributes)
        {
            var defaultMacros = attributes.Where(a => a is ShaderMacroAttribute).Select(sa => ((ShaderMacroAttribute)sa).Macro);
            var result = new List<ShaderMacro[]>();
            var currentStack = new Stack<ShaderMacro[]>();
            currentStack.Push(defaultMacros.ToArray());

            // An empty attribute array yields no permutations. Attributes without any range
            // attribute yield one permutation that holds only the base macros.
            if (attributes.Length == 0)
                return result; 

            List<Attribute> permutationAttributes = new List<Attribute>();

            for (int i = 0; i < attributes.Length; i++)
            {
                if (attributes[i] is ShaderBoolMacro || attributes[i] is ShaderEnumMacroRange || attributes[i] is ShaderStringRange)
                {
                    permutationAttributes.Add(attributes[i]);
                }
            }

            Traverse(permutationAttributes, currentStack, result, 0);

            return result;
        }

        /// <summary>
        /// A new array is built each time instead of appending in place, so arrays already added to
        /// the result are never changed by later branches.
        /// </summary>
        private static void AppendToStack(Stack<ShaderMacro[]> currentStack, ShaderMacro newMacro)
        {
            var newMacroArray = currentStack.Peek().Concat(new ShaderMacro[] { newMacro }).ToArray();
            currentStack.Push(newMacroArray);
        }

        private static void Traverse(IReadOnlyList<Attribute> attributes, Stack<ShaderMacro[]> currentStack, List<ShaderMacro[]> result, int index)
        {
            // Every path through all range attributes adds exactly one array. For example, a 0/1
            // bool A followed by a string range B of x and y gives, in order, A=0 B=x, A=0 B=y,
            // A=1 B=x, A=1 B=y.
            if (index == attributes.Count)
            {
                result.Add(currentStack.Peek());
                return;
            }

            if (attributes[index] is ShaderBoolMacro) // Binary flag
            {
                var attr = (ShaderBoolMacro)attributes[index];

                // In Define mode the two choices are "macro absent" and "macro defined with an
                // empty value", which suits #ifdef-style tests; otherwise the macro is always
                // defined, as 0 or 1.
                if (attr.ApplyMode == ShaderBoolMacro.Mode.Define)
                {
                    // Copy current
                    currentStack.Push(currentStack.Peek());
                    // Each push is paired with a pop after the recursive call, so the stack is
                    // back in its entry state before the next choice.
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();

                    // Append name w/ empty value
                    var enumMacro1 = new ShaderMacro(attr.Name, "");
                    AppendToStack(currentStack, enumMacro1);
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();
                }
                else
                {
                    // Append name = 0
                    var enumMacro = new ShaderMacro(attr.Name, "0");
                    AppendToStack(currentStack, enumMacro);
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();

                    // Append name = 1
                    var enumMacro1 = new ShaderMacro(attr.Name, "1");
                    AppendToStack(currentStack, enumMacro1);
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();
                }
            }

            if (attributes[index] is ShaderEnumMacroRange) // Enum with defined values
            {
                var attr = (ShaderEnumMacroRange)attributes[index];

                var enumType = attr.enumType;
                

                if (!enumType.IsEnum)
                    throw new ArgumentException("Type is not an enum");

                var enumvals = Enum.GetValues(enumType);
                for (int i = 0; i < enumvals.Length; i++)
                {
                    // Each enum value is passed in its Int32 form, and Convert.ToInt32 throws
                    // OverflowException for an underlying value outside the Int32 range. An enum
                    // with no members ends this branch without any permutations.
                    var enumMacro = new ShaderMacro(attr.Name, Convert.ToInt32(Enum.GetValues(enumType).GetValue(i)));
                    AppendToStack(currentStack, enumMacro);
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();
                }
            }

            if (attributes[index] is ShaderStringRange)
            {
                var attr = (ShaderStringRange)attributes[index];

                var choices = attr.Choices;

                // An empty choice list adds nothing on this branch, and since every path passes
                // through it, the whole result is then empty.
                for (int i = 0; i < choices.Count; i++)
                {
                    var enumMacro = new ShaderMacro(attr.Name, choices[i]);
                    AppendToStack(currentStack, enumMacro);
                    Traverse(attributes, currentStack, result, index + 1);
                    currentStack.Pop();
                }

            }

        }
    }

}
