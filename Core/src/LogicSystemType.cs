/*
 * Type class for the logic system object, adding nothing to MapObjectType.
 */
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace Core
{
	public class LogicSystemType : MapObjectType
	{
	}
}
