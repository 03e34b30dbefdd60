/*
 * Keeps flat host-side lists of rigid bodies, springs and dynamic triangles and hands their
 * internal arrays to a Flex `Solver`. Each host class fills its lists through `Append`, sends them
 * with `Update` and empties them with `Reset`. For rigid bodies, `offsets` marks where each body's
 * points begin and end in the shared `indices`, `restPositions` and `restNormals` lists. `Update`
 * first puts each auto-built body's translation at the mean of its particles and then stores each
 * point's position relative to that translation, before calling `SetRigids`.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SharpDX;
using QuaternionF = SharpDX.Quaternion;
using Vector3F = SharpDX.Vector3;
using Vector4F = SharpDX.Vector4;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Flex;

public class FlexRigidBodyHost {
    /// <summary>
    /// Holds one more entry than there are bodies once anything is appended: body i owns the point
    /// slots from `offsets[i]` up to, but not including, `offsets[i + 1]`.
    /// </summary>
    StructList<int> offsets;
    StructList<int> indices;
    StructList<Vector3F> restPositions;
    StructList<Vector4F> restNormals;
    StructList<float> stiffness;
    StructList<float> thresholds;
    StructList<float> creeps;
    StructList<QuaternionF> rotations;
    StructList<Vector3F> translations;

    public FlexHostBuffer rotationsBuffer;
    public FlexHostBuffer positionsBuffer;
    public FlexHostBuffer stiffnessBuffer;

    /// <summary>
    /// The body count comes from `translations`, which gets exactly one entry per `Append`.
    /// </summary>
    public int RigidCount => translations.Count;

    List<RigidBodyDesc> rigidBodies = new();

    public FlexRigidBodyHost(int capacity) {
        offsets = new StructList<int>(capacity);
        indices = new StructList<int>(capacity);
        restPositions = new StructList<Vector3F>(capacity);
        restNormals = new StructList<Vector4F>(capacity);
        stiffness = new StructList<float>(capacity);
        thresholds = new StructList<float>(capacity);
        creeps = new StructList<float>(capacity);
        rotations = new StructList<QuaternionF>(capacity);
        translations = new StructList<Vector3F>(capacity);
    }

    /// <summary>
    /// Adds one body's per-body values and its points, then records the new end of the point range.
    /// The leading zero is added only when `offsets` is empty, so a first append with two points
    /// leaves `offsets` as [0, 2], and a second body with three points makes it [0, 2, 5].
    /// </summary>
    public void Append(RigidBodyDesc rigidBody) {
        ////enforce invariant
        if (offsets.Count == 0) {
            offsets.Add(0);
        }

        translations.Add(rigidBody.Position);
        rotations.Add(rigidBody.Orientation);
        stiffness.Add(rigidBody.Stiffness);
        thresholds.Add(rigidBody.Threshold);
        creeps.Add(rigidBody.Creep);

        for(int i = 0; i < rigidBody.Points.Count; i++) {
            // Reads the point entry in place through a ref into the list's backing array, using
            // only indices below `Points.Count`.
            ref RigidBodyPointDesc point = ref rigidBody.Points.InternalArray[i];
            indices.Add(point.Index);
            restPositions.Add(point.RestPosition);
            restNormals.Add(point.RestNormal);
        }
        offsets.Add(indices.Count);

        rigidBodies.Add(rigidBody);
    }

    /// <summary>
    /// `k` walks the point slots in the same order `Append` wrote them, so it is advanced past the
    /// points of bodies that keep their given rest positions. The method uses `translations`, so it
    /// must run after `CalculateCenterOfMass`.
    /// </summary>
    void CalculateRigidLocalPositions(FlexBufferHost bufferHost) {
        int k = 0;

        for(int rigidIndex = 0; rigidIndex < RigidCount; rigidIndex++) {
            if (rigidBodies[rigidIndex].AutoBuildLocals) {
                int start = offsets[rigidIndex];
                int end = offsets[rigidIndex + 1];

                for(int pointIndex = start; pointIndex < end; pointIndex++) {
                    int particleIndex = indices[pointIndex];
                    // Particles at (0,0,0) and (2,0,0) whose centre is (1,0,0) get local positions
                    // (-1,0,0) and (1,0,0).
                    restPositions[k++] = (Vector3F)bufferHost.positions[particleIndex] - translations[rigidIndex];
                }
            } else {
                k += rigidBodies[rigidIndex].Points.Count;
            }
        }


    }

    //offset positions with each capsule to avoid too high numbers
    Vector3F shapeOffset = new Vector3F(0.0f);

    void BuildShapeOffset(FlexBufferHost bufferHost) {
        Vector3F averagePos = new Vector3F(0.0f);
        for(int i = 0; i < bufferHost.ParticleCount; i++) {
            averagePos = averagePos + (Vector3F)bufferHost.positions[i];
        }
        averagePos = averagePos / bufferHost.ParticleCount;
    }

    /// <summary>
    /// Replaces the translation of each auto-built body with the average position of its particles,
    /// and leaves other bodies' translations as appended or as set by `SetRigidPose`.
    /// </summary>
    void CalculateCenterOfMass(FlexBufferHost bufferHost) {
        for(int i = 0; i < RigidCount; i++) {
            if (rigidBodies[i].AutoBuildLocals) {
                int start = offsets[i];
                int end = offsets[i + 1];
                int pointCount = end - start;
                Vector3F center = Vector3F.Zero;
                for(int pointIndex = start; pointIndex < end; pointIndex++) {
                    int particleIndex = indices[pointIndex];
                    center = center + ((Vector3F)bufferHost.positions[particleIndex] - shapeOffset);
                }

                // If a body has no points, `pointCount` is zero and the division produces NaN
                // components.
                center = center / pointCount;
                center = center + shapeOffset;
                translations[i] = center;
            }
        }
    }

    /// <summary>
    /// The order matters: the centres must exist before the local positions are taken relative to
    /// them. Nothing is sent to the solver when there are no bodies.
    /// </summary>
    public void Update(Solver solver, FlexBufferHost bufferHost) {
        BuildShapeOffset(bufferHost);
        CalculateCenterOfMass(bufferHost);
        CalculateRigidLocalPositions(bufferHost);

        if (RigidCount > 0) {
            // The backing arrays can be longer than their contents, so the counts passed alongside
            // them tell the solver how many entries to read.
            solver.SetRigids(offsets.InternalArray, indices.InternalArray, restPositions.InternalArray, stiffness.InternalArray, translations.InternalArray, rotations.InternalArray, RigidCount, indices.Count);
        }
    }

    /// <summary>
    /// Writes the same stiffness for every body into a host buffer, recreating it whenever its
    /// length no longer matches the body count. Only the stiffness argument is given to
    /// `SetRigidBodies`; every other buffer argument is null.
    /// </summary>
    public void UpdateStiffness(Solver solver, float newStiffness) {
        if (RigidCount > 0) {
            if (stiffnessBuffer != null && stiffnessBuffer.ElementCount != RigidCount) {
                Utilities.SafeDispose(ref stiffnessBuffer);
            }

            if (stiffnessBuffer == null) {
                stiffnessBuffer = FlexHostBuffer.Create<float>(solver.Library, RigidCount);
            }

            var stream = stiffnessBuffer.Map();
            for(int i = 0; i < RigidCount; i++) {
                stream.Write(newStiffness);
            }

            stiffnessBuffer.Unmap();

            solver.SetRigidBodies(null, null, null, null, stiffnessBuffer, null, null, null, null, RigidCount, indices.Count);
        }
    }

    /// <summary>
    /// Fetches the solver's current rotations and positions into the two public buffers. They are
    /// created and disposed together, based on whether `rotationsBuffer` exists and has the right
    /// length. The pose is not copied back into `translations` or `rotations`.
    /// </summary>
    public void ReadPose(Solver solver) {
        if (RigidCount > 0) {
            if (rotationsBuffer != null && rotationsBuffer.ElementCount != RigidCount) {
                Utilities.SafeDispose(ref rotationsBuffer);
                Utilities.SafeDispose(ref positionsBuffer);

            }
            if (rotationsBuffer == null) {
                positionsBuffer = FlexHostBuffer.Create<Vector3F>(solver.Library, RigidCount);
                rotationsBuffer = FlexHostBuffer.Create<QuaternionF>(solver.Library, RigidCount);
            }
            solver.GetRigidBodies(null, null, null, null, null, null, null, rotationsBuffer, positionsBuffer);
        }
    }

    /// <summary>
    /// Clearing `offsets` as well means the next `Append` adds the leading zero again.
    /// </summary>
    public void Reset() {
        offsets.Clear();
        indices.Clear();
        restPositions.Clear();
        restNormals.Clear();
        stiffness.Clear();
        thresholds.Clear();
        creeps.Clear();
        rotations.Clear();
        translations.Clear();
        rigidBodies.Clear();
    }

    /// <summary>
    /// Moves one body to a new pose and uploads the rigid bodies again.
    /// </summary>
    public void SetRigidPose(Solver solver, int index, Vector3 position, Quaternion orientation) {
        translations[index] = position;
        rotations[index] = orientation;

        // Sends every body, not just the changed one, because `SetRigids` takes the full arrays.
        solver.SetRigids(offsets.InternalArray, indices.InternalArray, restPositions.InternalArray, stiffness.InternalArray, translations.InternalArray, rotations.InternalArray, RigidCount, indices.Count);
    }
}

public class FlexSpringListHost {
    /// <summary>
    /// Stores two particle indices per spring, while `lengths` and `stiffness` store one value per
    /// spring.
    /// </summary>
    StructList<int> indices;
    StructList<float> lengths;
    StructList<float> stiffness;

    public FlexSpringListHost(int capacity) {
        indices = new StructList<int>(capacity);
        lengths = new StructList<float>(capacity);
        stiffness = new StructList<float>(capacity);
    }

    public void SetCapacity(int newCapacity) {
        indices.SetCapacity(newCapacity);
        lengths.SetCapacity(newCapacity);
        stiffness.SetCapacity(newCapacity);
    }

    public void Append(int from, int to, float length, float stiffness) {
        indices.Add(from);
        indices.Add(to);
        lengths.Add(length);
        this.stiffness.Add(stiffness);
    }

    /// <summary>
    /// Takes the rest length from the current positions, dropping the w component. For example,
    /// (0,0,0) and (3,4,0) give a length of 5.
    /// </summary>
    public void Append(StructList<Vector4F> positionBuffer, int from, int to, float stiffness) {
        indices.Add(from);
        indices.Add(to);
        var vertex0 = (Vector3F)positionBuffer[from];
        var vertex1 = (Vector3F)positionBuffer[to];
        lengths.Add(Vector3F.Distance(vertex0, vertex1));
        this.stiffness.Add(stiffness);
    }

    public void Update(Solver solver) {
        if (indices.Count > 0) {
            // The spring count comes from `stiffness.Count`, which is half of `indices.Count`.
            solver.SetSprings(indices.InternalArray, lengths.InternalArray, stiffness.InternalArray, stiffness.Count);
        }
    }

    public void Reset() {
        indices.Clear();
        lengths.Clear();
        stiffness.Clear();
    }
}

public class FlexTriangleHost {
    /// <summary>
    /// Stores three particle indices per triangle next to one normal in `normals`, which is why the
    /// triangle count is read from `normals`.
    /// </summary>
    public StructList<int> indices;
    StructList<Vector3F> normals;

    public int TriangleCount => normals.Count;

    public FlexTriangleHost(int capacity) {
        indices = new StructList<int>(capacity);
        normals = new StructList<Vector3F>(capacity);
    }

    public void SetCapacity(int newCapacity) {
        indices.SetCapacity(newCapacity);
        normals.SetCapacity(newCapacity);
    }

    public void Append(int i0, int i1, int i2, Vector3F normal) {
        indices.Add(i0);
        indices.Add(i1);
        indices.Add(i2);
        normals.Add(normal);
    }

    public void Update(Solver solver) {
        // Unlike the other hosts, this calls the solver even when the count is zero.
        solver.SetDynamicTriangles(indices.InternalArray, normals.InternalArray, TriangleCount);
    }

    public void Reset() {
        indices.Clear();
        normals.Clear();
    }
}
