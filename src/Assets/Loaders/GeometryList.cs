/*
 * Holds three parallel arrays, each of length geometryCount, indexed by geometry slot. Dispose
 * releases only the geometryDispose entries; Geometries and GeometryData are left as they are.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Library;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class GeometryList : IDisposable
	{
		public Geometry[] Geometries;
		public GeometryData[] GeometryData;
		internal IDisposable[] geometryDispose;

		public GeometryList(int geometryCount)
		{
			this.Geometries = new Geometry[geometryCount];
			this.GeometryData = new GeometryData[geometryCount];
			this.geometryDispose = new IDisposable[geometryCount];
		}

		public void Dispose()
		{
			Utilities.SafeDisposeAll(geometryDispose);
		}
	}
}
