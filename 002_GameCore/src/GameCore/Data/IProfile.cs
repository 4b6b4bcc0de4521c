/*
 * Declares the player's profile as the screens read it: cells for user id, name and gold, the
 * characters, one inventory per role and the gold packs, plus requests that move items, select
 * characters and settle transactions by id.
 */
using System;

namespace GameCore.Data
{
    /// <summary>
    /// The player's profile as the screens see it (Profile.Inst).
    /// </summary>
    public interface IProfile
    {
        /// <summary>
        /// Player.id reads this cell's value, and gives 0 while there is no profile yet.
        /// </summary>
        ICell<long> UserId { get; }
        ICell<string> UserName { get; }
        ICell<int> Gold { get; }
        int DailyGold { get; }
        Config Config { get; }
        ICharacters Characters { get; }
        IInventory InventorySurvivor { get; }
        IInventory InventoryManiac { get; }
        IGoldProducts GoldProducts { get; }
        bool RequestMoveItem(Role role, IItemSlot from, IItemSlot to, Action onDiscard = null);
        void OnSuccessedTransaction(uint id);
        void OnFailedTransaction(uint id);
        void ChangeGold(int current);
        void SelectManiac(ICharacter character);
        void SelectSurvivor(ICharacter character);
    }
}
