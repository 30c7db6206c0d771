// Stand-in for the engine's textures (namespace Engine.Renderer): images are art and are not read;
// a texture only knows the name it was loaded by.
using System.Collections.Generic;

namespace Engine.Renderer
{
	public class Texture
	{
		string name;

		internal Texture( string name )
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}

	public class TextureManager
	{
		static TextureManager instance = new TextureManager();

		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public static TextureManager Instance
		{
			get { return instance; }
		}

		//the same name gives the same texture
		public Texture Load( string fileName )
		{
			Texture texture;
			if( !textures.TryGetValue( fileName, out texture ) )
			{
				texture = new Texture( fileName );
				textures.Add( fileName, texture );
			}
			return texture;
		}
	}
}
