/// <summary>
/// What a trade window's owner offers to the item views and to TraderTools.fillItems: a click on an
/// item, and the number of pages the items filled.
/// </summary>
public interface ITrader
{
	void ItemClicked(ItemTradeView itv);
	void setPageCount(int cnt);
}
