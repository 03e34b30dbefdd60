/*
 * Turns a serialized triangle-mesh blob into a QuadGeometry on a Direct3D 11 device. After reading
 * a description struct from the stream, it walks a pointer through tightly packed sections: 32-bit
 * indices, then positions, then each optional attribute flagged in the description. It creates one
 * immutable GPU buffer per section. It then builds an input layout with one slot per buffer in the
 * same order, and swaps that layout for a named preset when the attribute set fits one. The
 * description flags therefore fix both the byte offsets and the slot numbering, and the two must
 * stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Meshes;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using D3D = SharpDX.Direct3D11;
using SC = SharpDX.DXGI;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class QuadMeshLoader : IContentItemLoader
	{
		readonly Direct3D11GraphicsDevice graphicsDevice;

		public QuadMeshLoader(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
		}

		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == QuadMeshContentType.ContentTypeId_Guid;			
		}
		
		private QuadGeometry Load(Direct3D11GraphicsDevice graphicsDevice, DataStream dataStream, TriangleMeshAssetLocation loc, TriangleMeshAssetHeader header)
		{
			var desc = dataStream.Read<TriangleMeshAssetDescription>();
			// Buffer data starts right after the description struct; baseOffset is a raw pointer
			// moved past each section as it is consumed.
			var baseOffset = dataStream.PositionPointer;
			
			ImmutableVertexBuffer positionBuffer, normalBuffer = null, texCoordBuffer = null, objectIdBuffer = null,
			binormBuffer = null, tangentBuffer = null;
			ImmutableIndexBuffer indexBuffer;
			var buffers = new List<VertexBufferReadView>();
			
			indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(baseOffset, desc.IndexCount,
				true);
			// Indices come first, 4 bytes each: with IndexCount 6 the positions begin 24 bytes
			// after the description.
			baseOffset = baseOffset + desc.IndexCount * sizeof(Int32);			
			
			// Positions are always present, 12 bytes per Vector3, so VertexCount 4 takes 48 bytes.
			positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
				Marshal.SizeOf(typeof(Vector3)), desc.VertexCount, baseOffset);
			baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(Vector3));
			
			buffers.Add(positionBuffer);
			// Each optional section is read only when its flag is nonzero, so an absent attribute
			// takes no bytes and later sections move forward. Example: normals only, IndexCount 6,
			// VertexCount 4 puts normals at byte 72 and ends the data at byte 120.
			if (desc.HasNormals != 0)
			{
				normalBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
					Marshal.SizeOf(typeof(Vector3)), desc.VertexCount, baseOffset);
				baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(Vector3));
				buffers.Add(normalBuffer);
			}
			if (desc.HasTexCoord != 0)
			{
				texCoordBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
					Marshal.SizeOf(typeof(Vector2)), desc.VertexCount, baseOffset);
				baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(Vector2));									
				buffers.Add(texCoordBuffer);
			}
			// Tangents come before binormals in the data, and one flag controls both sections.
			if (desc.HasTangent != 0)
			{
				tangentBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
					Marshal.SizeOf(typeof(Vector3)), desc.VertexCount, baseOffset);
				baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(Vector3));
				binormBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
					Marshal.SizeOf(typeof(Vector3)), desc.VertexCount, baseOffset);
				baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(Vector3));
				buffers.Add(tangentBuffer);
				buffers.Add(binormBuffer);
			}
			if (desc.HasObjectID != 0)
			{
				// Object ids are one 4-byte int per vertex.
				objectIdBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
					Marshal.SizeOf(typeof(int)), desc.VertexCount, baseOffset);
				baseOffset = baseOffset + desc.VertexCount * Marshal.SizeOf(typeof(int));
				buffers.Add(objectIdBuffer);
			}
			
			var resources = new DelegateDisposable(delegate {
				positionBuffer.Dispose();
				indexBuffer.Dispose();
				if (normalBuffer != null) normalBuffer.Dispose();
				if (texCoordBuffer != null) texCoordBuffer.Dispose();
				if (tangentBuffer != null) tangentBuffer.Dispose();
				if (binormBuffer != null) binormBuffer.Dispose();
				if (objectIdBuffer != null) objectIdBuffer.Dispose();
			});
			
			var layout = new List<D3D.InputElement>();
			// num is the input slot number, increased in the same order the buffers were added, so
			// slot n reads buffers[n].
			var num = 0;

			layout.Add(new D3D.InputElement("POSITION", 0, SC.Format.R32G32B32_Float, D3D.InputElement.AppendAligned,
			                                num++));
			if (desc.HasNormals != 0)
				layout.Add(new D3D.InputElement("NORMAL", 0, SC.Format.R32G32B32_Float,
				                                D3D.InputElement.AppendAligned, num++));
			if (desc.HasTexCoord != 0)
				layout.Add(new D3D.InputElement("TEXCOORD", 0, SC.Format.R32G32_Float,
				                                D3D.InputElement.AppendAligned, num++));
			if (desc.HasTangent != 0)
			{
				layout.Add(new D3D.InputElement("TANGENT", 0, SC.Format.R32G32B32_Float,
				                                D3D.InputElement.AppendAligned, num++));
				layout.Add(new D3D.InputElement("BINORMAL", 0, SC.Format.R32G32B32_Float,
				                                D3D.InputElement.AppendAligned, num++));
			}
			if (desc.HasObjectID != 0)
				layout.Add(new D3D.InputElement("OBJECTID", 0, SC.Format.R32_SInt,
				                                D3D.InputElement.AppendAligned, num++));
			var layoutInformation = GeometryLayout.AsCustom(layout.ToArray());
			
			// The first matching branch wins. When none matches, for example with positions plus
			// texcoords only, the custom layout built above is kept.
			if (desc.HasNormals != 0 && desc.HasTexCoord != 0 && desc.HasTangent != 0)
				layoutInformation = GeometryLayout.AsPreset(
					VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array);						
			else if (desc.HasNormals != 0 && desc.HasTexCoord != 0)
			    layoutInformation = GeometryLayout.AsPreset(
					VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array);
			else if (desc.HasNormals != 0 && desc.HasTexCoord == 0 && desc.HasTangent == 0 && desc.HasObjectID == 0)
				layoutInformation = GeometryLayout.AsPreset(
					VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);
			else if (desc.HasNormals == 1 && desc.HasTexCoord == 0 && desc.HasTangent == 0 && desc.HasObjectID == 1)
				layoutInformation = GeometryLayout.AsPreset(
					VertexLayoutPreset.Position3_Normal3_ObjectID, VertexLayoutPacking.Array);
			
			// The returned binding id is not stored; the call is made only for its effect on the
			// device's GeometryBindingCache.
			graphicsDevice.GeometryBindingCache.GetBindingId(layoutInformation);
			
			// The order of the buffers array matches the slot numbers used in the layout.
			return new QuadGeometry(layoutInformation, indexBuffer, desc.BoundingBox, buffers.ToArray());
		}		
	}
}
