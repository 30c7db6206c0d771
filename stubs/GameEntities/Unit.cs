// Stand-in for the SDK library GameEntities: Unit, a Dynamic that an intellect can control.
namespace GameEntities
{
	public class UnitType : DynamicType
	{
	}

	public class Unit : Dynamic
	{
	}
}
