// Stand-in for the engine's HeightmapTerrain (Engine.MapSystem): a terrain map object; its bodies
// are the terrain's collision.
using Engine.PhysicsSystem;

namespace Engine.MapSystem
{
	public class HeightmapTerrainType : MapObjectType
	{
	}

	public class HeightmapTerrain : MapObject
	{
		/// <summary>
		/// The terrain on the map whose physics model holds the body, or null.
		/// </summary>
		public static HeightmapTerrain GetTerrainByBody( Body body )
		{
			if( Map.Instance == null )
				return null;
			foreach( var entity in Map.Instance.Children )
			{
				HeightmapTerrain terrain = entity as HeightmapTerrain;
				if( terrain != null && terrain.PhysicsModel != null && System.Array.IndexOf( terrain.PhysicsModel.Bodies, body ) >= 0 )
					return terrain;
			}
			return null;
		}
	}
}
