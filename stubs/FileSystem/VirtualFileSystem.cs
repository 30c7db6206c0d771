// Stand-in for the engine's virtual file system (namespace Engine.FileSystem). Virtual paths are
// relative to one data folder, VirtualFileSystem.DataDirectory (settable); by default it is the
// "Data" folder beside the running assembly (AppDomain.CurrentDomain.BaseDirectory + "Data").
// Either '\' or '/' may separate the parts of a virtual path.
using System;
using System.IO;

namespace Engine.FileSystem
{
	public static class VirtualFileSystem
	{
		public static string DataDirectory { get; set; } =
			System.IO.Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" );

		public static string GetRealPathByVirtual( string virtualPath )
		{
			string relative = virtualPath.Replace( '\\', System.IO.Path.DirectorySeparatorChar )
				.Replace( '/', System.IO.Path.DirectorySeparatorChar );
			return System.IO.Path.Combine( DataDirectory, relative );
		}
	}

	public static class VirtualFile
	{
		//opens the real file for reading; throws when it is missing
		public static System.IO.Stream Open( string virtualPath )
		{
			return new FileStream( VirtualFileSystem.GetRealPathByVirtual( virtualPath ), FileMode.Open,
				FileAccess.Read, FileShare.Read );
		}
	}
}
