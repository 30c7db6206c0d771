using Engine.EntitySystem;

namespace Engine.MapSystem
{
	public class DecorativeObjectManagerType : MapGeneralObjectType
	{
		public DecorativeObjectManagerType()
		{
			// The manager keeps a static instance: one per map.
			UniqueEntityInstance = true;
			AllowEmptyName = true;
		}
	}
}
