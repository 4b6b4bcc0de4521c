/*
 * Kinds of dropped entity: a gold reward or an item.
 */
namespace GameCore.Data
{
	public enum DropEntityTypes
	{
		GoldReward,
		Item,
	}
}
