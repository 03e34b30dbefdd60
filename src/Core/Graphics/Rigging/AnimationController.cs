/*
 * Evaluates a skeletal animation at one moment and returns each joint's combined transform, keyed
 * by joint name. Traverse maps a relative time onto the animation's time range, then walks the
 * joint tree from the root. Each joint takes its animated or stored local transform and multiplies
 * in its parent's result, which has already been computed.
 */
using SeldaVik.Core.Maths;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Class that replays the animation by traversing the animation data
    /// </summary>
    public class AnimationController
    {
        private Joint rootJoint;
        private AnimationData animationData;

        public AnimationController(Joint rootJoint, AnimationData animationData)
        {
            this.rootJoint = rootJoint;
            this.animationData = animationData;
        }

        /// <summary>
        /// Traverses the animation data at a given time.
        /// </summary>
        /// <param name="time">Time value relative to the animation length.</param>
        /// <returns>Transformation matrices for each bone.</returns>
        public Dictionary<string, Matrix> Traverse(float time)
        {
            // ValueMap.MapWrap receives 0..1 as the source range and StartTime..EndTime as the
            // target, so callers pass a fraction rather than seconds.
            time = ValueMap.MapWrap(time, 0, 1, animationData.StartTime, animationData.EndTime);
            Dictionary<string, Matrix> combinedTransforms = new Dictionary<string, Matrix>();
            Processjoint(rootJoint, combinedTransforms, time);
            return combinedTransforms;
        }

        private void Processjoint(Joint joint, Dictionary<string, Matrix> combinedTransforms, float time)
        {
            // A translation curve is taken to imply a rotation curve under the same name; the
            // rotation lookup throws otherwise.
            if (animationData.Translations.ContainsKey(joint.Name))
            {
                var translationAnimation = animationData.Translations[joint.Name];
                var rotAnimation = animationData.Rotations[joint.Name];
                Quaternion frameRotation = rotAnimation.GetValue(time);
                Vector3 frameTranslation = translationAnimation.GetValue(time);
                // Scaling stays at one, so the local matrix holds only the sampled rotation and
                // translation.
                Matrix transform = Matrix.Transformation(
                    scalingCenter: Vector3.Zero,
                    scalingRotation: Quaternion.Identity,
                    scaling: Vector3.One,
                    rotationCenter: Vector3.Zero,
                    rotation: frameRotation,
                    translation: frameTranslation);
                if (joint.Parent != null)
                {
                    // Parents are processed before their children, so the parent entry is already
                    // present. Local times parent applies the joint's own transform first, then
                    // its parent's.
                    transform = transform * combinedTransforms[joint.Parent.Name];
                }
                // Add throws if two joints share a name.
                combinedTransforms.Add(joint.Name, transform);
            }
            else
            {
                Matrix fallbackTransform = joint.Transform;
                if (joint.Parent != null)
                {
                    fallbackTransform = fallbackTransform * combinedTransforms[joint.Parent.Name];
                }
                combinedTransforms.Add(joint.Name, fallbackTransform);
            }
            for (int i = 0; i < joint.Children.Count; i++)
            {
                Processjoint(joint.Children[i], combinedTransforms, time);
            }
        }
    }
}
