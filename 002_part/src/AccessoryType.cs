/// <summary>
/// How many parts of one list BattleCharAccessory shows: none, exactly one, one or none, two or one,
/// two or none.
/// </summary>
public enum AccessoryType
{
	none,
	exactSingle,
	singleOrNone,
	twoToOne,
	twoToNone
}
