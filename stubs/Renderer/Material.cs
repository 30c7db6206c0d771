// Stand-in for the engine's materials (namespace Engine.Renderer): materials are art defined in
// files that are not here, so a material is made by name on first use and only knows whether it is
// transparent (false unless set).
using System.Collections.Generic;

namespace Engine.Renderer
{
	public class Material
	{
		bool transparent;

		/// <summary>
		/// What the material file would say; set by whoever defines the material.
		/// </summary>
		public bool Transparent
		{
			get { return transparent; }
			set { transparent = value; }
		}

		public bool IsTransparent()
		{
			return transparent;
		}
	}

	public class MaterialManager
	{
		static MaterialManager instance = new MaterialManager();

		Dictionary<string, Material> materials = new Dictionary<string, Material>();

		public static MaterialManager Instance
		{
			get { return instance; }
		}

		public Material GetByName( string name )
		{
			Material material;
			if( !materials.TryGetValue( name, out material ) )
			{
				material = new Material();
				materials.Add( name, material );
			}
			return material;
		}
	}

	public class HighLevelMaterial
	{
		/// <summary>
		/// The textures and shaders are art that is not here: there is nothing to load.
		/// </summary>
		public void PreloadResources()
		{
		}
	}

	public class HighLevelMaterialManager
	{
		static HighLevelMaterialManager instance = new HighLevelMaterialManager();

		Dictionary<string, HighLevelMaterial> materials = new Dictionary<string, HighLevelMaterial>();

		public static HighLevelMaterialManager Instance
		{
			get { return instance; }
		}

		public HighLevelMaterial GetMaterialByName( string name )
		{
			HighLevelMaterial material;
			if( !materials.TryGetValue( name, out material ) )
			{
				material = new HighLevelMaterial();
				materials.Add( name, material );
			}
			return material;
		}
	}
}
