// Stand-in for the engine's vertex and index data (namespace Engine.Renderer): declarations of
// vertex elements and the in-memory hardware buffers that hold a mesh's or a batch's geometry.
using System;
using System.Collections.Generic;

namespace Engine.Renderer
{
	/// <summary>
	/// The value of each type is its number of floats.
	/// </summary>
	public enum VertexElementType
	{
		Float3 = 3,
	}

	public enum VertexElementSemantic
	{
		Position,
		Normal,
		Tangent,
		Binormal,
		TextureCoordinates,
	}

	public class VertexElement
	{
		int source;
		int offset;
		VertexElementType type;
		VertexElementSemantic semantic;
		int index;

		internal VertexElement( int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			this.source = source;
			this.offset = offset;
			this.type = type;
			this.semantic = semantic;
			this.index = index;
		}

		public int Source
		{
			get { return source; }
		}

		public int Offset
		{
			get { return offset; }
		}

		public VertexElementType Type
		{
			get { return type; }
		}

		public VertexElementSemantic Semantic
		{
			get { return semantic; }
		}

		public int Index
		{
			get { return index; }
		}

		public int GetSizeInBytes()
		{
			return (int)type * 4;
		}
	}

	public class VertexDeclaration
	{
		List<VertexElement> elements = new List<VertexElement>();

		internal VertexDeclaration()
		{
		}

		public VertexElement[] Elements
		{
			get { return elements.ToArray(); }
		}

		public VertexElement AddElement( int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			VertexElement element = new VertexElement( source, offset, type, semantic, index );
			elements.Add( element );
			return element;
		}

		/// <summary>
		/// The end of the furthest element of that source.
		/// </summary>
		public int GetVertexSizeInBytes( int source )
		{
			int size = 0;
			foreach( VertexElement element in elements )
				if( element.Source == source )
					size = Math.Max( size, element.Offset + element.GetSizeInBytes() );
			return size;
		}
	}

	public class VertexBufferBinding
	{
		Dictionary<int, HardwareVertexBuffer> buffers = new Dictionary<int, HardwareVertexBuffer>();
		internal List<HardwareVertexBuffer> ownedBuffers = new List<HardwareVertexBuffer>();

		internal VertexBufferBinding()
		{
		}

		/// <summary>
		/// A buffer bound with disposeWithData is freed with the vertex data.
		/// </summary>
		public void SetBinding( int source, HardwareVertexBuffer buffer, bool disposeWithData )
		{
			buffers[ source ] = buffer;
			if( disposeWithData )
				ownedBuffers.Add( buffer );
		}

		public HardwareVertexBuffer GetBuffer( int source )
		{
			HardwareVertexBuffer buffer;
			buffers.TryGetValue( source, out buffer );
			return buffer;
		}
	}

	public class VertexData
	{
		VertexDeclaration vertexDeclaration = new VertexDeclaration();
		VertexBufferBinding vertexBufferBinding = new VertexBufferBinding();
		int vertexCount;

		public VertexDeclaration VertexDeclaration
		{
			get { return vertexDeclaration; }
		}

		public VertexBufferBinding VertexBufferBinding
		{
			get { return vertexBufferBinding; }
		}

		public int VertexCount
		{
			get { return vertexCount; }
			set { vertexCount = value; }
		}

		public void Dispose()
		{
			foreach( HardwareVertexBuffer buffer in vertexBufferBinding.ownedBuffers )
				buffer.Dispose();
			vertexBufferBinding.ownedBuffers.Clear();
		}
	}

	public class IndexData
	{
		int indexStart;
		int indexCount;
		HardwareIndexBuffer indexBuffer;
		bool disposeBuffer;

		public int IndexStart
		{
			get { return indexStart; }
			set { indexStart = value; }
		}

		public int IndexCount
		{
			get { return indexCount; }
			set { indexCount = value; }
		}

		public void SetIndexBuffer( HardwareIndexBuffer buffer, bool disposeWithData )
		{
			indexBuffer = buffer;
			disposeBuffer = disposeWithData;
		}

		/// <summary>
		/// Copies the indices into a new buffer: 32-bit when forced or when an index does not fit
		/// 16 bits, 16-bit otherwise.
		/// </summary>
		public static unsafe IndexData CreateFromArray( int* indices, int count, bool force32Bit )
		{
			bool use32Bit = force32Bit;
			for( int n = 0; n < count; n++ )
				if( indices[ n ] > ushort.MaxValue )
					use32Bit = true;

			HardwareIndexBuffer buffer = HardwareBufferManager.Instance.CreateIndexBuffer(
				use32Bit ? HardwareIndexBuffer.IndexType._32Bit : HardwareIndexBuffer.IndexType._16Bit, count,
				HardwareBuffer.Usage.StaticWriteOnly );
			IntPtr pointer = buffer.Lock( HardwareBuffer.LockOptions.Normal );
			for( int n = 0; n < count; n++ )
			{
				if( use32Bit )
					( (int*)pointer )[ n ] = indices[ n ];
				else
					( (ushort*)pointer )[ n ] = (ushort)indices[ n ];
			}
			buffer.Unlock();

			IndexData data = new IndexData();
			data.IndexCount = count;
			data.SetIndexBuffer( buffer, true );
			return data;
		}

		/// <summary>
		/// The IndexCount indices from IndexStart, widened to int.
		/// </summary>
		public unsafe int[] GetIndices()
		{
			int[] result = new int[ indexCount ];
			IntPtr pointer = indexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
			for( int n = 0; n < indexCount; n++ )
			{
				if( indexBuffer.Type == HardwareIndexBuffer.IndexType._32Bit )
					result[ n ] = ( (int*)pointer )[ indexStart + n ];
				else
					result[ n ] = ( (ushort*)pointer )[ indexStart + n ];
			}
			indexBuffer.Unlock();
			return result;
		}

		public void Dispose()
		{
			if( indexBuffer != null && disposeBuffer )
				indexBuffer.Dispose();
			indexBuffer = null;
		}
	}
}
