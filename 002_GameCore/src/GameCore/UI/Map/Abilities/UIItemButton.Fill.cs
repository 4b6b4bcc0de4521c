using GameCore.Common.Game.Items;
using ResourceCollection;

namespace GameCore.UI.Map.Abilities
{
	public partial class UIItemButton
	{
		/// <summary>
		/// Shows the slot's item, its count, its group's cooldown and whether it is picked; an empty
		/// slot leaves the button cleared.
		/// </summary>
		void Fill(BaseItem value)
		{
			Clear();
			tails = new ConnectionCollector();
			if (value == null)
				return;

			item = value;
			backFrame.alpha = 1f;
			back.SetActiveSafe(true);
			button.SetActiveSafe(true);
			amount.SetActiveSafe(true);
			icon.sprite2D = MainResourcesCollection.GetItem_Icon(value.item);
			value.count.Bind(OnAmountWasChanged).AddTo(tails);
			value.GetCooldown.Bind(OnCooldownWasCahnged).AddTo(tails);
			value.SelectedAsAutoCastItem.Bind(selected => selection.SetActiveSafe(selected)).AddTo(tails);
		}
	}
}
