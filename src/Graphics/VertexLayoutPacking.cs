/*
 * Vertex data arrangement: Array (value 0, the default) or Packed.
 */
using System;

namespace SeldaVik.Graphics {
	public enum VertexLayoutPacking {
		Array, Packed
	}
}
