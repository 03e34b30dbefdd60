/*
 * Static functions that build SharpDX axis-aligned boxes, read their centre and size, grow them,
 * test points against them, merge them and turn them into matrices. Every method is stateless:
 * values arrive as parameters and leave as return values, so there is no shared state and no call
 * order to keep. Centre, size, transform and point-list work is passed on to helpers from the core
 * maths namespaces, while merging uses SharpDX's own BoundingBox.Merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SeldaVik.Runtime;

using SharpDX; 
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Spatial;
using SeldaVik.Runtime.Attributes; 
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingBox")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BoundingBoxFunctionss
    {
        
        
        [Metadata("flt.library.maths.boundingbox.join", "BoundingBox", "Join", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ViewportDisplay]
        public static SharpDX.BoundingBox Join([Default(new float[] {
                    -1F, 
                    -1F, 
                    -1F})] SharpDX.Vector3 minimum, [Default(new float[] {
                    1F, 
                    1F, 
                    1F})] SharpDX.Vector3 maximum)
        {
            // The corners are stored as given, with no sorting, so a minimum above the maximum on
            // some axis stays that way in the result.
            return new SharpDX.BoundingBox(minimum, maximum);
        }
        
        [Metadata("flt.library.maths.boundingbox.joincenterscale", "BoundingBox", "Join", SubCategory="CenterScale", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ViewportDisplay]
        public static SharpDX.BoundingBox JoinCenterScale([ViewportTool(ViewportToolType.Translate)] SharpDX.Vector3 center, SharpDX.Vector3 scale)
        {
            // Half the scale on each side makes the full scale the box's extent; centre (0,0,0)
            // with scale (2,4,6) gives corners (-1,-2,-3) and (1,2,3).
            SharpDX.Vector3 halfScale = (scale * 0.5F);
            return  new SharpDX.BoundingBox((center - halfScale), (center + halfScale));
        }
        
        [Metadata("flt.library.maths.boundingbox.center", "Center", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Vector3 GetCenter(SharpDX.BoundingBox input)
        {
            return input.Center();
        }
        
        [Metadata("flt.library.maths.boundingbox.size", "GetSize", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Vector3 GetSize(SharpDX.BoundingBox input)
        {
            return input.Size();
        }
        
        [Metadata("flt.library.maths.boundingbox.inflate", "Inflate", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.BoundingBox Inflate(SharpDX.BoundingBox input, float amount)
        {
            // Each face is moved outwards by the amount, so the box grows about its own centre;
            // a box from (1,1,1) to (3,3,3) with amount 2 becomes (-1,-1,-1) to (5,5,5).
            SharpDX.Vector3 offset = new SharpDX.Vector3(amount);
            return new SharpDX.BoundingBox((input.Minimum - offset), (input.Maximum + offset));
        }
        
        [Metadata("flt.library.maths.boundingbox.containspoint", "Contains", "BoundingBox", SubCategory="Point", Author="Seldavik")]
        [ClosedDelegate("flt.library.maths.boundingbox.containspoint.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool ContainsPoint(SharpDX.BoundingBox input, SharpDX.Vector3 point)
        {
            // Only the Contains result counts as a hit, so any other containment result gives
            // false.
            return (ContainmentType.Contains == input.Contains(ref point));
        }
        
        [Metadata("flt.library.maths.boundingbox.transform", "GetMatrix", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix GetTransform(SharpDX.BoundingBox input, bool preserveAspect)
        {
            // With aspect kept, one scale factor, the largest Size() component, is used on all
            // three axes; a size of (4,2,2) scales by 4 everywhere instead of by (4,2,2).
            if ((preserveAspect == true))
            {
                // With SharpDX's row-vector matrices, scaling comes first and translation second,
                // so a point is sized about the origin and then moved to the centre.
                return (SharpDX.Matrix.Scaling(input.Size().MaxComponent()) * SharpDX.Matrix.Translation(input.Center()));
            }
            else
            {
                return (SharpDX.Matrix.Scaling(input.Size()) * SharpDX.Matrix.Translation(input.Center()));
            }
        }
        
        [Metadata("flt.library.maths.boundingbox.gettransform", "Transform", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix Transform(SharpDX.BoundingBox input, SharpDX.Vector3 translate, [Default(new float[] {
                    1F, 
                    1F, 
                    1F})] SharpDX.Vector3 scale, SharpDX.Vector3 rotate)
        {
            return input.ApplyTransform(ref translate, ref scale, ref rotate);
        }
        
        [Metadata("flt.library.maths.boundingbox.gettransformpose", "TransformPose", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix TransformPose(SharpDX.BoundingBox input, Pose pose)
        {
            return input.TransformPose(ref pose);
        }
        
        [Metadata("flt.library.maths.boundingbox.gettransformuv", "TransformUv", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix TransformUv(SharpDX.BoundingBox input, SharpDX.Vector3 translate, [Default(new float[] {
                    1F, 
                    1F, 
                    1F})] SharpDX.Vector3 scale, SharpDX.Vector3 rotate)
        {
            // The box transform is built as in Transform and then inverted in place, so the result
            // maps points into the box's local frame rather than out of it.
            SharpDX.Matrix transform = input.ApplyTransform(ref translate, ref scale, ref rotate);
            transform.Invert();
            // The final shift adds 0.5 to each local axis, so local coordinates from -0.5 to 0.5
            // become 0 to 1.
            return (transform * SharpDX.Matrix.Translation(0.5F, 0.5F, 0.5F));
        }
        
        [Metadata("flt.library.maths.boundingbox.gettransformuvpose", "TransformUvPose", "BoundingBox", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Matrix TransformUvPose(SharpDX.BoundingBox input, Pose pose)
        {
            return input.TransformPoseUv(ref pose);
        }
        
        [Metadata("flt.library.maths.boundingbox.frompointlist", "FromPointList", "BoundingBox", Author="Seldavik")]
        [Operator(false)]
        [ViewportDisplay]
        public static SharpDX.BoundingBox ComputeBoundingBox(System.Collections.Generic.IReadOnlyList<SharpDX.Vector3> input)
        {
            return BoundsBuilders.BoundingBoxFromPointList(input);
        }
        
        [Metadata("flt.library.maths.boundingbox.union", "Union", "BoundingBox", Author="Seldavik")]
        [Operator(false)]
        public static SharpDX.BoundingBox Union(SharpDX.BoundingBox box1, SharpDX.BoundingBox box2)
        {
            return SharpDX.BoundingBox.Merge(box1, box2);
        }
        
        [Metadata("flt.library.maths.boundingbox.union.aggregate", "Union", "BoundingBox", SubCategory="Aggregate", Author="Seldavik")]
        [Operator(false)]
        public static SharpDX.BoundingBox Union(Spread<SharpDX.BoundingBox> boxes)
        {
            // An empty spread has nothing to merge and yields the default box, with both corners
            // at the origin.
            if ((boxes.SliceCount == 0))
            {
                return default(SharpDX.BoundingBox);
            }
            // The first slice seeds the fold, so the loop starts at index 1; boxes spanning 0 to 1
            // and 2 to 3 on every axis merge to one spanning 0 to 3.
            SharpDX.BoundingBox result = boxes[0];
            for (int sliceIndex = 1; (sliceIndex < boxes.SliceCount); sliceIndex = (sliceIndex + 1))
            {
                result = SharpDX.BoundingBox.Merge(result, boxes[sliceIndex]);
            }
            return result;
        }
    }
}
