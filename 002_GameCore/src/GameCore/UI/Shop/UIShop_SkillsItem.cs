/*
 * One skill tile, offering a level for the character named by the shop item's first reward; a
 * locked character shows a lock and no buy button.
 */
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Data.Shop;
using GameCore.Tools;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Shop
{
	public class UIShop_SkillsItem : MonoBehaviour 
	{
		public UI2DSprite sprAvatar;
		public UILabel labelName;
		public UILabel labelDescription;
		public UILabel labelPrice;
		public GalvaroSimpleButton btnBuy;
		public GameObject objLock;

		public void Init(int index, ShopItem shopItem)
		{
			Reward skillReward = shopItem.rewards.FirstMatch(null);
			ICharacter character = Profile.Inst.value.Characters.Get(skillReward.customId);
			CharacterData characterConfig = Profile.Inst.value.Config.Characters[skillReward.customId];

			bool isUnlocked = character.Unlocked.value;
			// Three tiles per row, 535 apart and centred on the middle column; index 4 gives
			// column 1, row 1, so the tile sits at (0, -270).
			int horizontalOffset = (index) % 3;
			int verticalOffset = (index) / 3;
			transform.localPosition = Vector3.right * (horizontalOffset - 1) * 535 + Vector3.up * verticalOffset * (-270);

			// The buy button and name show for unlocked characters and the lock shows for locked
			// ones.
			btnBuy.gameObject.SetActiveSafe(isUnlocked);
			labelName.gameObject.SetActiveSafe(isUnlocked);
			objLock.SetActiveSafe(!isUnlocked);

			if (isUnlocked) 
			{
				labelName.text = characterConfig.name;
				labelPrice.text = string.Empty + shopItem.price;
				ResourceCollection.MainResourcesCollection.GetCharacterImageHd(characterConfig.id, sprAvatar);
				labelDescription.text = "+1 уровень персонажа";

				btnBuy.onClick.Clear();
				btnBuy.onClick.Add(new EventDelegate(delegate()
				{
					AudioManager.Play("menu_click");
					// The purchase goes ahead only if ShopController accepts it.
					if (ShopController.VerifyBuyItem(shopItem))
					{
						ShopController.BuyItem(shopItem);
					}
				}));
			} 
			else 
			{
				ResourceCollection.MainResourcesCollection.GetCharacterImageHd(characterConfig.id, sprAvatar);
				labelDescription.text = "Недоступен";
			}
			
			// The avatar offset is picked by tile index, so positionsOfIconImages needs an entry
			// for every tile.
			sprAvatar.transform.localPosition = UIShop_Skills.inst.positionsOfIconImages[index];
		}
	}
}
