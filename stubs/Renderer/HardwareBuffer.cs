// Stand-in for the engine's hardware buffers (namespace Engine.Renderer): there is no graphics
// device, so a buffer keeps its bytes in managed memory and Lock pins them and gives their address.
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	public abstract class HardwareBuffer
	{
		public enum Usage
		{
			StaticWriteOnly,
		}

		public enum LockOptions
		{
			Normal,
			ReadOnly,
		}

		byte[] data;
		GCHandle handle;

		protected HardwareBuffer( int sizeInBytes )
		{
			data = new byte[ sizeInBytes ];
		}

		public IntPtr Lock( LockOptions options )
		{
			if( !handle.IsAllocated )
				handle = GCHandle.Alloc( data, GCHandleType.Pinned );
			return handle.AddrOfPinnedObject();
		}

		/// <summary>
		/// The address given by the last Lock; valid until Unlock.
		/// </summary>
		public IntPtr GetUnmanagedLockPointer()
		{
			if( !handle.IsAllocated )
				throw new InvalidOperationException( "HardwareBuffer: the buffer is not locked." );
			return handle.AddrOfPinnedObject();
		}

		public void Unlock()
		{
			if( handle.IsAllocated )
				handle.Free();
		}

		internal void Dispose()
		{
			Unlock();
			data = null;
		}
	}

	public class HardwareVertexBuffer : HardwareBuffer
	{
		int vertexSizeInBytes;

		internal HardwareVertexBuffer( int vertexSizeInBytes, int vertexCount )
			: base( vertexSizeInBytes * vertexCount )
		{
			this.vertexSizeInBytes = vertexSizeInBytes;
		}

		public int VertexSizeInBytes
		{
			get { return vertexSizeInBytes; }
		}
	}

	public class HardwareIndexBuffer : HardwareBuffer
	{
		public enum IndexType
		{
			_16Bit,
			_32Bit,
		}

		IndexType type;

		internal HardwareIndexBuffer( IndexType type, int indexCount )
			: base( ( type == IndexType._32Bit ? 4 : 2 ) * indexCount )
		{
			this.type = type;
		}

		internal IndexType Type
		{
			get { return type; }
		}
	}

	public class HardwareBufferManager
	{
		static HardwareBufferManager instance = new HardwareBufferManager();

		public static HardwareBufferManager Instance
		{
			get { return instance; }
		}

		public HardwareVertexBuffer CreateVertexBuffer( int vertexSizeInBytes, int vertexCount, HardwareBuffer.Usage usage )
		{
			return new HardwareVertexBuffer( vertexSizeInBytes, vertexCount );
		}

		public HardwareIndexBuffer CreateIndexBuffer( HardwareIndexBuffer.IndexType type, int indexCount, HardwareBuffer.Usage usage )
		{
			return new HardwareIndexBuffer( type, indexCount );
		}

		public VertexDeclaration CreateVertexDeclaration()
		{
			return new VertexDeclaration();
		}

		/// <summary>
		/// This stub leaves the body empty, so nothing is freed, unlike the engine's manager, which
		/// destroys the declaration it is given.
		/// </summary>
		public void DestroyVertexDeclaration( VertexDeclaration declaration )
		{
		}
	}
}
