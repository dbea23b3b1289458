/// <summary>
/// Display class of an item (ItemDefinition.dispclass, parsed by name): which model list of
/// BattleCharAccessory shows it.
/// </summary>
public enum ItemClass
{
	hiebwaffen,
	stichwaffen,
	schwerter,
	aexte,
	speere,
	zweihaender,
	schusswaffen,
	wurfwaffen,
	zauberstaebe,
	schilde
}
