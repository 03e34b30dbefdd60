/*
 * Produces camera controllers. Each method captures its arguments in a closure and returns an
 * Action<Camera> that changes whatever camera it is later invoked on, so nothing moves until the
 * action runs. The enabled flag is captured as well and checked on every invocation, which makes a
 * disabled controller a no-op. Aggregate combines controllers into one action that applies them in
 * list order; that order matters when an Absolute controller and an incremental one touch the same
 * property.
 */
namespace SeldaVik.Library.Graphics.Scene
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Maths;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    /// <summary>
    /// Describes functions for manipulating camera properties.
    /// </summary>
    [FunctionLibrary("Camera Actions")]
    [ComVisible(false)]
    public static class ControllableCameraFunctions
    {
        /// <summary>
        /// Chooses how Zoom and LensShift combine their value with the camera's current one;
        /// ShiftOrientation distinguishes only Absolute from the rest.
        /// </summary>
        public enum ControlMode
        {
            /// <summary>
            /// Replaces the current value.
            /// </summary>
            Absolute,
            /// <summary>
            /// Adds to the current value.
            /// </summary>
            Increment,
            /// <summary>
            /// Multiplies the current value.
            /// </summary>
            Factor
        }

        #region Binary controllers

        /// <summary>
        /// The step per invocation is amount times speed, which is 0.1 with the defaults. It is
        /// applied once per call, so continuous movement needs repeated invocation.
        /// </summary>
        [Metadata("flt.library.graphics.scene.camera.moveforward", "MoveForward", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveForward(bool enabled = true, float speed = 1f, float amount = 0.1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                c.MoveTowardsDirection(amount * speed);
            };
        }

        [Metadata("flt.library.graphics.scene.camera.movebackward", "MoveBackward", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveBackward(bool enabled = true, float speed = 1f, float amount = 0.1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                // Same as MoveForward with the step negated.
                c.MoveTowardsDirection(-amount * speed);
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveleft", "MoveLeft", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveLeft(bool enabled = true, float speed = 1f, float amount = 0.1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                // Left is a negative strafe; MoveRight uses the positive one.
                c.Strafe(-amount * speed);
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveright", "MoveRight", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveRight(bool enabled = true, float speed = 1f, float amount = 0.1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                c.Strafe(amount * speed);
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveup", "MoveUp", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveUp(bool enabled = true, float speed = 1f, float amount = 0.1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                // The step is amount times speed, as in MoveForward.
                c.MoveUpwards(amount * speed);
            };
        }

        /// <summary>
        /// Unlike the other movers, enabled and amount have no defaults, and amount is a full
        /// vector.
        /// </summary>
        [Metadata("flt.library.graphics.scene.camera.moveaxis", "MoveAxis", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> MoveAxis(bool enabled, Vector3 amount, bool useDirection, float speed = 1f)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                if (useDirection)
                {
                    // Vector3 multiplication is per component, so Direction scales amount axis by
                    // axis. Direction (0,0,1) with amount (2,3,4) and speed 1 moves the camera by
                    // (0,0,4).
                    c.Position += (c.Direction * amount) * speed;
                }
                else
                {
                    // Otherwise amount is a world-space offset applied directly.
                    c.Position += amount * speed;
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.orientation", "Orientation", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> ShiftOrientation(
            [Default(true)] bool enabled,
            Vector3 amount,
            ControlMode controlMode = ControlMode.Increment)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                // amount holds yaw, pitch and roll in degrees in its X, Y and Z components.
                var yaw = new AngleSingle(amount.X, AngleType.Degree);
                var pitch = new AngleSingle(amount.Y, AngleType.Degree);
                var roll = new AngleSingle(amount.Z, AngleType.Degree);

                if (controlMode == ControlMode.Absolute)
                {
                    // Absolute mode builds the orientation from scratch. The pitch angle goes into
                    // RotationYawPitchRoll's first argument and the yaw angle into its second.
                    c.Orientation = Quaternion.RotationYawPitchRoll(
                        pitch.Radians,
                        yaw.Radians,
                        roll.Radians);

                    return;
                }

                // Increment and Factor both take this path: the degree amounts are added to
                // Rotation's components. For example, amount (10, 0, 0) raises Rotation.X by 10 on
                // each invocation.
                var orientation = c.Rotation;

                orientation.X += yaw.Degrees;
                orientation.Y += pitch.Degrees;
                orientation.Z += roll.Degrees;

                // The components are passed in the order Y, X, Z, the same order the Absolute
                // branch uses.
                c.SetOrientation(
                    orientation.Y,
                    orientation.X,
                    orientation.Z);
            };
        }

        /// <summary>
        /// fieldOfView defaults to 0. In Increment mode that leaves the camera unchanged, but
        /// Absolute or Factor mode sets the field of view to 0.
        /// </summary>
        [Metadata("flt.library.graphics.scene.camera.zoom", "Zoom", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> Zoom(
            bool enabled = true,
            float fieldOfView = 0f,
            ControlMode controlMode = ControlMode.Increment)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                if (controlMode == ControlMode.Absolute)
                {
                    c.FieldOfView = fieldOfView;
                    return;
                }

                if (controlMode == ControlMode.Increment)
                {
                    c.FieldOfView += fieldOfView;
                    return;
                }

                // In Factor mode, a field of view of 45 with factor 1.1 becomes 49.5.
                c.FieldOfView *= fieldOfView;
            };
        }

        [Metadata("flt.library.graphics.scene.camera.lensshift", "LensShift", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> LensShift([Default(true)] bool enabled, Vector2 lensShift, ControlMode controlMode = ControlMode.Increment)
        {
            return c =>
            {
                if (!enabled)
                {
                    return;
                }

                if (controlMode == ControlMode.Absolute)
                {
                    c.LensShift = lensShift;
                    return;
                }

                if (controlMode == ControlMode.Increment)
                {
                    c.LensShift += lensShift;
                    return;
                }

                // Vector2 multiplication is per component, so shift (0.1, 0.2) with factor (2,
                // 0.5) becomes (0.2, 0.1).
                c.LensShift *= lensShift;
            };
        }

        /// <summary>
        /// Hands the captured box to Camera.FitBoundingBox when enabled.
        /// </summary>
        [Metadata("flt.library.graphics.scene.camera.fitboundingbox", "FitBoundingBox", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        public static Action<Camera> FitBoundingBox([Default(true)] bool enabled, BoundingBox boundingBox)
        {
            return c =>
            {
                if (enabled)
                {
                    c.FitBoundingBox(boundingBox);
                }
            };
        }

        /// <summary>
        /// The controller list is read when the returned action runs, and its entries run in index
        /// order on the same camera.
        /// </summary>
        [Metadata("flt.library.graphics.scene.camera.aggregate", "AggregateControllers", "Camera", SubCategory = "Controller", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Action<Camera> Aggregate([DataCollector] IReadOnlyList<Action<Camera>> controllers)
        {
            return c =>
            {
                for (var i = 0; i < controllers.Count; i++)
                {
                    // Null entries are skipped instead of being invoked.
                    if (controllers[i] != null)
                    {
                        controllers[i](c);
                    }
                }
            };
        }

        #endregion
    }
}
