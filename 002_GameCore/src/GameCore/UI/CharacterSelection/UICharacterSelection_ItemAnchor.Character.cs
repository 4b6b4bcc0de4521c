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

            // The skill's item first, so that an empty slot shows this character's skill item, not the last one's.
            Slot = character.Inventory.Get(itemPos + 1);
            character.SkillLevel.Bind(level => GetSkillItem(character, level)).AddTo(_characterConnections);
            Slot.Object.Bind(OnItemChanged).AddTo(_characterConnections);
        }
    }
}
