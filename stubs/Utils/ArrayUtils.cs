// Stand-in for the engine's ArrayUtils (namespace Engine.Utils): the in-place selection sort that
// orders transparent decorative triangles.
using System;

namespace Engine.Utils
{
	public static class ArrayUtils
	{
		public static void SelectionSort<T>( T[] array, Comparison<T> comparison )
		{
			for( int n = 0; n < array.Length - 1; n++ )
			{
				int min = n;
				for( int k = n + 1; k < array.Length; k++ )
				{
					if( comparison( array[ k ], array[ min ] ) < 0 )
						min = k;
				}
				if( min != n )
				{
					T temp = array[ n ];
					array[ n ] = array[ min ];
					array[ min ] = temp;
				}
			}
		}
	}
}
