using Engine.MathEx;

namespace Engine.MapSystem
{
	public partial class DecorativeObjectManager
	{
		sealed partial class WriteTypeItemClass
		{
			/// <summary>
			/// Appends one 17-byte record (Vec3 position, ushort rotation, ushort scale, byte mesh
			/// index) to the buffer, and writes the buffer out each time it holds bufferItemCount
			/// records. OnSave writes the last, partly filled buffer.
			/// </summary>
			public unsafe void WriteTypeItemMethod( Vec3 itemPosition, ushort itemRotation, ushort itemScale, byte itemMeshIndex )
			{
				fixed( byte* pBuffer = itemToWrite.buffer )
				{
					byte* pointer = pBuffer + itemsInBuffer * itemToWrite.itemSize;

					*(Vec3*)pointer = itemPosition;
					pointer += sizeof( Vec3 );

					*(ushort*)pointer = itemRotation;
					pointer += 2;

					*(ushort*)pointer = itemScale;
					pointer += 2;

					*pointer = itemMeshIndex;
				}
				itemsInBuffer++;

				if( itemsInBuffer == itemToWrite.bufferItemCount )
				{
					writer.stream.Write( itemToWrite.buffer, 0, itemsInBuffer * itemToWrite.itemSize );
					itemsInBuffer = 0;
				}
			}
		}
	}
}
