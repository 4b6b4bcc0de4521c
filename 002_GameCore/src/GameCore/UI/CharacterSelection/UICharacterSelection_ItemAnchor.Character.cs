using GameCore.Data;

namespace GameCore.UI.CharacterSelection
{
    public partial class UICharacterSelection_ItemAnchor
    {
        /// <summary>
        /// Follows the selected character's slot under this anchor (character slots are 1-based,
        /// like the inventory's) and the item its skills grant.
        /// </summary>
        private void OnCharacterChanged(ICharacter character)
        {
            _characterConnections.Dispose();
            if (character == null)
                return;

            Slot = character.Inventory.Get(itemPos + 1);
            Slot.Object.Bind(OnItemChanged).AddTo(_characterConnections);
            character.SkillLevel.Bind(level => GetSkillItem(character, level)).AddTo(_characterConnections);
        }
    }
}
