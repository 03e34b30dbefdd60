/*
 * Accumulates triangle mesh data as two growable lists: vertex positions, and faces as Int3
 * triples. Single items and array ranges are appended without checking that face indices refer to
 * existing vertices.
 */
using System.Collections.Generic;
using SharpDX;

using SeldaVik.Core.Collections;

namespace SeldaVik.Core.Maths
{
	/// <summary>
	/// A mutable representation of an indexed triangle array. Use this to accumulate vertices, and then convert to an IndexedTriangleShape when done.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class IndexedTriangleArray
	{
		private StructList<Vector3> positions;
		private StructList<Int3> faces;

		/// <summary>
		/// Both properties return the live lists, so changes made through them alter this object.
		/// </summary>
		public StructList<Vector3> Positions { get { return this.positions; } }
		public StructList<Int3> Faces { get { return this.faces; } }

		public IndexedTriangleArray(int vertexCapacity = 128, int indexCapacity = 128)
		{
			this.positions = new StructList<Vector3>(vertexCapacity);
			this.faces = new StructList<Int3>(indexCapacity);
		}

		public void AddVertex(ref Vector3 v)
		{
			this.positions.Add(v);
			
		}

		public void AddFace(ref Int3 f)
		{
			this.faces.Add(f);
		}

		public void AddVertices(Vector3[] v, int offset, int count)
		{
			this.positions.AddRange(v, offset, count);
		}

		public void AddFaces(Int3[] f, int offset, int count)
		{
			this.faces.AddRange(f, offset, count);
		}

		public void AddVertices(Vector3[] v)
		{
			this.positions.AddRange(v, 0, v.Length);
		}

		public void AddFaces(Int3[] f)
		{
			this.faces.AddRange(f, 0, f.Length);
		}

		/// <summary>
		/// Capacities are sized exactly to the inputs. A null array throws at .Length.
		/// </summary>
		public static IndexedTriangleArray FromArray(Vector3[] vertices, Int3[] faces)
		{
			IndexedTriangleArray t = new IndexedTriangleArray(vertices.Length, faces.Length);
			t.AddVertices(vertices);
			t.AddFaces(faces);
			return t;
		}
	}
}
