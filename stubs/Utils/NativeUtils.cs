// Stand-in for the engine's NativeUtils (namespace Engine.Utils): unmanaged memory blocks for the
// decorative object batches' scratch space.
using System;
using System.Runtime.InteropServices;

namespace Engine.Utils
{
	public static class NativeUtils
	{
		public static IntPtr Alloc( int size )
		{
			return Marshal.AllocHGlobal( size );
		}

		public static void Free( IntPtr pointer )
		{
			Marshal.FreeHGlobal( pointer );
		}

		public static unsafe void CopyMemory( IntPtr destination, IntPtr source, int size )
		{
			Buffer.MemoryCopy( source.ToPointer(), destination.ToPointer(), size, size );
		}
	}
}
