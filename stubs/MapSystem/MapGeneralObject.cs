// Stand-in for the engine's MapGeneralObject (Engine.MapSystem): a map object that stands for a
// whole-map service rather than a thing in the scene.
namespace Engine.MapSystem
{
	public class MapGeneralObjectType : MapObjectType
	{
	}

	public class MapGeneralObject : MapObject
	{
	}
}
