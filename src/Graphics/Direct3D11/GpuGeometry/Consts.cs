/*
 * String constants naming five shader header files that hold function declarations, plus one
 * further header name.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class Consts
    {
        public const string DisplaceFunctionDelaration = "displace_function_declaration.fxh";
        public const string OperatorFunctionDeclaration = "operator_function_declaration.fxh";
        public const string DirectionDuctionDeclaration = "direction_function_declaration.fxh";
        public const string PredicateFunctionDeclaration = "predicate_function_declaration.fxh";
        public const string PointSelectionFunctionDeclaration = "pointselection_function_declaration.fxh";
        /// <summary>
        /// Unlike the other five, this name has no .fxh extension.
        /// </summary>
        public const string DisplaceFunctionHeader = "displacefunction";
    }
}
