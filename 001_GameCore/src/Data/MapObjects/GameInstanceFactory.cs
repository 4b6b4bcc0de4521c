using System;
using GameCore.Common.Game.Items;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// Builds the client's copy of a server object from its create info; the caller then sets the
    /// level and calls Create(info) to fill the states. A drop that carries an item (a non-zero
    /// subtype) gets the item rebuilt from the config.
    /// </summary>
    public static class GameInstanceFactory
    {
        public static GameInstance Create(GameInstanceCreateInfo info)
        {
            switch (info.InstanceType)
            {
                case GameInstanceType.Player:
                    return new PlayerObject();
                case GameInstanceType.Generator:
                    return new Generator();
                case GameInstanceType.Chest:
                    return new Chest();
                case GameInstanceType.Door:
                    return new Door();
                case GameInstanceType.Gate:
                    return new Gate();
                case GameInstanceType.Exit:
                    return new Exit();
                case GameInstanceType.Cage:
                    return new Cage();
                case GameInstanceType.Drop:
                    var drop = new DropObject();
                    if (info.InstanceSubType != 0)
                    {
                        var item = ItemFactory.CreateItem(info);
                        item.DropObject = drop;
                        drop.entity.value = item;
                    }
                    return drop;
                default:
                    throw new ArgumentOutOfRangeException(nameof(info), info.InstanceType, "No game instance class for this type");
            }
        }
    }
}
