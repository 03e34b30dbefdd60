using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Helper class for building skeletons.
    /// </summary>
    public static class SkeletonBuilder
    {
        /// <summary>
        /// Converts an array of bone weights to a vertex-wise table of indices and weights.
        /// </summary>
        public static VertexWeightTable BuildVertexWeights(this BoneDefinition[] bones, int vertexCount)
        {
            // Each vertex holds at most four bone influences. Further weights on the same vertex
            // replace the weakest slot when they are stronger.
            Int4[] boneIndics = new Int4[vertexCount];
            Vector4[] boneWeights = new Vector4[vertexCount];
            int[] writeCounts = new int[vertexCount];
            // The bone's position in the array becomes its bone index, so the array order must
            // match the order used by the skinning matrices.
            for (int i = 0; i < bones.Length; i++)
            {
                var boneDefinition = bones[i];
                if (boneDefinition.HasWeights)
                {
                    for (int j = 0; j < boneDefinition.VertexWeights.Length; j++)
                    {
                        var weight = boneDefinition.VertexWeights[j];
                        // Slots fill in the order bones are visited. Unused slots keep index 0 and
                        // weight 0.
                        int writeCount = writeCounts[(int)weight.VertexID];
                        if (writeCount >= 4)
                        {
                            Vector4 current = boneWeights[(int)weight.VertexID];
                            int minSlot = 0;
                            for (int k = 1; k < 4; k++)
                            {
                                if (current[k] < current[minSlot])
                                    minSlot = k;
                            }
                            if (weight.Weight > current[minSlot])
                            {
                                boneIndics[(int)weight.VertexID][minSlot] = i;
                                boneWeights[(int)weight.VertexID][minSlot] = weight.Weight;
                            }
                            continue;
                        }
                        // The VertexID must be less than vertexCount, or the array access throws.
                        boneIndics[(int)weight.VertexID][writeCount] = i;
                        boneWeights[(int)weight.VertexID][writeCount] = weight.Weight;
                        writeCounts[(int)weight.VertexID] = writeCount + 1;
                    }
                }
            }
            return new VertexWeightTable(boneIndics, boneWeights);
        }
    }
}
