/*
 * Exposes graph nodes that assemble SharpDX sizes and vectors from components and take them apart
 * again. VectorsJoin builds Size2, Vector2, Vector3 and Vector4 values, either from scalars or
 * from a smaller vector plus a scalar, and VectorsSplit reverses most of these through out
 * parameters. Each paired join and split uses the same component order, so splitting the output of
 * a join returns its inputs. Chaining different pairs reorders axes: the xz-y split followed by
 * the xyZ join maps (x, y, z) to (x, z, y).
 */
namespace SeldaVik.Library.Maths
{
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Attributes;
	using SeldaVik.Runtime.Attributes;
    using S = SharpDX;

    //the actual node
    [FunctionLibrary("VectorNodes")]
    [ComVisible(false)]
    public static class VectorsJoin
    {
		#region joinsizefamily

        #region size
        //node for size2
        [Metadata("flt.library.maths.vectors.size2.join", "Size2", "",
            SubCategory = "Join", Author = "Seldavik",
            Help = "Joins X Y components to build a 2d size")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Size2 Size2dJoin(int x, int y)
        {
            // Width comes from x and height from y, and the integer inputs go into Size2
            // unchanged.
            return new S.Size2(x, y);
        }
        #endregion

        #region 2d
        //node for vector2
        [Metadata("flt.library.maths.vectors.xy.join", "Vector", "2d",
            SubCategory = "Join", Author = "Seldavik",
            Help = "Joins X Y components to build a 2d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector2 Vector2dJoin(float x, float y)
        {
            return new S.Vector2(x, y);
        }
        #endregion

        #region 3d
        //node for vector3
        [Metadata("flt.library.maths.vectors.xyz.join", "Vector", "3d",
            SubCategory = "Join", Author = "Seldavik",
            Help = "Joins X Y Z components to build a 3d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector3 Vector3dJoin(float x, float y, float z)
        {
            return new S.Vector3(x, y, z);
        }
        #endregion


        #region 4d
        //node for vector4
        [Metadata("flt.library.maths.vectors.xyzw.join", "Vector", "4d",
            SubCategory = "Join", Author = "Seldavik",
            Help = "Joins X Y Z W components to build a 4d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector4 Vector4dJoin(float x, float y, float z, float w = 1f)
        {
            // W defaults to 1, so leaving it unconnected gives (x, y, z, 1), the homogeneous form
            // of a point.
            return new S.Vector4(x, y, z, w);
        }
        #endregion
        #endregion

        #region xyz join
        #region XyZ
        //node for vector3
        [Metadata("flt.library.maths.vectors.xy-z.join", "xyZ", "3d",
            SubCategory = "Join", Author = "Seldavik",
            Help = "Joins XY Z components to build a 3d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector3 Vector3dxyZJoin([Name("XY")] S.Vector2 xy, float z)
        {
            // The 2d input fills X and Y, and z becomes Z; for example, (1, 2) with 3 gives (1, 2,
            // 3).
            return new S.Vector3(xy, z);
        }
        #endregion

        #region XzY
        //node for vector3
        [Metadata("flt.library.maths.vectors.xz-y.join", "xzY", "3d",
            SubCategory = "Join", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector3 Vector3dxYzJoin([Name("XZ")]S.Vector2 xz, float y)
        {
            // The 2d input's second component becomes Z, with y placed between; for example, xz
            // (1, 2) and y 5 give (1, 5, 2).
            return new S.Vector3(xz.X, y, xz.Y);
        }
        #endregion

        #region xYZ
        //node for vector3
        [Metadata("flt.library.maths.vectors.x-yz.join", "Xyz", "3d",
            SubCategory = "Join", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector3 Vector3dXyzJoin(float x, [Name("YZ")]S.Vector2 yz)
        {
            // The 2d input fills Y and Z after x; for example, x 1 and yz (2, 3) give (1, 2, 3).
            return new S.Vector3(x, yz.X, yz.Y);
        }
        #endregion

        #region xyzW
        //node for vector4dxyzW
        [Metadata("flt.library.maths.vectors.xyz-w.join", "xyzW", "4d",
            SubCategory = "Join", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.Vector4 Vector4dxyzWJoin([Name("XYZ")]S.Vector3 xyz,float w)
        {
            // The 3d input fills X, Y and Z, and w becomes W; unlike Vector4dJoin, w here has no
            // default.
            return new S.Vector4(xyz, w);
        }
        #endregion
        #endregion
    }
    //the actual node
    [FunctionLibrary("VectorNodes")]
    [ComVisible(false)]
    public static class VectorsSplit
    {
        #region sizeSplitfamily
        #region size
        #region 2d

        //node for size2
        [Metadata("flt.library.maths.size2.split", "Size2", "",
            SubCategory = "Split", Author = "Seldavik",
            Help = "Splits X Y components of a 2d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Size2Split(S.Size2 input, out int x, out int y)
        {
            // Width goes to x and Height to y, the inverse of Size2dJoin.
            x = input.Width;
            y = input.Height;
        }
        #endregion
		#endregion
        #region xyz Split	
        #region 2d
        //node for vector2
        [Metadata("flt.library.maths.vectors.xy.split", "Vector", "2d",
            SubCategory = "Split", Author = "Seldavik",
            Help = "Splits X Y components of a 2d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Vector2dSplit(S.Vector2 input, out float x, out float y)
        {
            x = input.X;
            y = input.Y;
        }
        #endregion

        #region 3d
        //node for vector3
        [Metadata("flt.library.maths.vectors.xyz.split", "Vector", "3d",
            SubCategory = "Split", Author = "Seldavik",
            Help = "Splits X Y Z components of a 3d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Vector3dSplit(S.Vector3 input, out float x, out float y, out float z)
        {
            x = input.X;
            y = input.Y;
            z = input.Z;
        }
        #endregion

        #region 4d
        //node for vector4
        [Metadata("flt.library.maths.vectors.xyzw.split", "Vector", "4d",
            SubCategory = "Split", Author = "Seldavik",
            Help = "Splits X Y Z W components of a 4d vector")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Vector4dSplit(S.Vector4 input, out float x, out float y, out float z, out float w)
        {
            x = input.X;
            y = input.Y;
            z = input.Z;
            // All four components are returned, so a W of 1 from the Vector4dJoin default comes
            // back out as 1.
            w = input.W;
        }
        #endregion

        #endregion
        #region xyz split
        #region xyZ
        //node for vector3
        [Metadata("flt.library.maths.vectors.xy-z.split", "xy-z", "3d",
            SubCategory = "Split", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void xy(S.Vector3 input, [Name("XY")]out S.Vector2 xy, out float z)
        {
            // Setting both fields of the out Vector2 one by one satisfies definite assignment,
            // because the struct counts as fully assigned once X and Y are set; for example, (1,
            // 2, 3) gives xy (1, 2) and z 3.
            xy.X = input.X; xy.Y = input.Y;
            z = input.Z;
        }
        #endregion

        #region XzY
        //node for vector3
        [Metadata("flt.library.maths.vectors.xz-y.split", "xz-y", "3d",
            SubCategory = "Split", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void xz(S.Vector3 input, [Name("XZ")]out S.Vector2 xz, out float y)
        {
            // Z goes into the 2d output's second component and Y comes out separately; for
            // example, (1, 5, 2) gives xz (1, 2) and y 5, which undoes the xzY join.
            xz.X = input.X; xz.Y = input.Z;
            y = input.Y;
        }
        #endregion

        #region xYZ
        //node for vector3
        [Metadata("flt.library.maths.vectors.x-yz.split", "x-yz", "3d",
            SubCategory = "Split", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void xz(S.Vector3 input, out float x, [Name("YZ")]out S.Vector2 yz)
        {
            // Y and Z go into the 2d output after x is taken; for example, (1, 2, 3) gives x 1 and
            // yz (2, 3). This overload shares its name with the xz-y split and is told apart by
            // its parameter list.
            x = input.X;
            yz.X = input.Y; yz.Y = input.Z;
        }
        #endregion

		#endregion
        #endregion
	}
}
