/*
 * Builds items by reflection, choosing the class in this namespace whose name equals the
 * configured item name. It then copies cooldown, duration and role from the data, plus the free
 * count.
 */
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public static class ItemFactory
    {
        static object sync = new object();
        public static BaseItem CreateItem(GameInstanceCreateInfo info)
        {
            lock (sync)
            {
                // The subtype indexes the configured item table, and the instance count becomes
                // the item's free value.
                var data = GameCore.Data.Config.Inst.Items[info.InstanceSubType];
                return CreateItem(data, info.InstanceCount);
            }
        }

        public static BaseItem CreateItem(ItemData data, int free = 0)
        {
            lock (sync)
            {
                var res =
                    Tools.ReflectionUtil.Instantiate<BaseItem>("GameCore.Common.Game.Items." + data.name, data,
                        data.parameters);
                res.cooldown = data.cooldown;
                res.duration = data.duration;
                res.role = data.role;
                res.free = free;
                return res;
            }
        }
    }
}
