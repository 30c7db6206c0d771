using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Engine.PhysicsSystem;

namespace Core
{
	/// <summary>
	/// Defines a type of <see cref="DamagePlatform"/>.
	/// </summary>
	public class DamagePlatformType : LogicObjectType
	{
	}
}
