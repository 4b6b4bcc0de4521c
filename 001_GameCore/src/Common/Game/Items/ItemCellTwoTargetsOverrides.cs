/*
 * Keeps a registry that grows on demand and hands out one CellMap for each combination of item
 * type, carrier instance and target instance. GetCellMap walks three nested lists in order (type,
 * then carrier within that type, then target within that carrier) and creates and appends whatever
 * level is missing. The same combination therefore always returns the same CellMap object, and its
 * ValidationCell can be stored once and reused. Clear passes every stored validation cell to
 * DisposeSafe and empties the registry from the top.
 */
using System;
using GameCore.Data.MapObjects;
using System.Collections.Generic;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
    public class ItemCellTwoTargetsOverrides
    {
        public class TypeMap
        {
            public Type ItemType;
            public List<CarrierMap> CarrierMaps = new List<CarrierMap>();
        }

        public class CarrierMap
        {
            public GameInstance Carrier;
            public List<CellMap> CellMaps = new List<CellMap>();
        }

        public class CellMap
        {
            public GameInstance Target;
            public ICell<bool> ValidationCell;
        }

        /// <summary>
        /// Every level is a linear scan with ==, so the cost grows with the number of types, then
        /// carriers, then targets. Null keys are matched and stored like any other value. For
        /// example, a second call with the same type and carrier but a new target reuses the first
        /// two levels and appends only one CellMap.
        /// </summary>
        public CellMap GetCellMap(Type itemType, GameInstance carrier, GameInstance target)
        {
            TypeMap typeMap = null;

            for (int i = 0, count = _typeMaps.Count; i < count; i++)
            {
                // Resetting to null on each miss means a loop that ends without a match leaves
                // null rather than the last entry examined.
                typeMap = _typeMaps[i];
                if (typeMap.ItemType == itemType)
                    break;
                else typeMap = null;
            }

            if (typeMap == null)
            {
                typeMap = new TypeMap {ItemType = itemType};
                _typeMaps.Add(typeMap);
            }

            CarrierMap carrierMap = null;

            for (int i = 0, count = typeMap.CarrierMaps.Count; i < count; i++)
            {
                // Carriers are grouped per item type, so the same carrier under two different item
                // types gets two separate CarrierMap entries.
                carrierMap = typeMap.CarrierMaps[i];
                if (carrierMap.Carrier == carrier)
                    break;
                else carrierMap = null;
            }

            if (carrierMap == null)
            {
                carrierMap = new CarrierMap {Carrier = carrier};
                typeMap.CarrierMaps.Add(carrierMap);
            }

            CellMap cellMap = null;

            for (int i = 0, count = carrierMap.CellMaps.Count; i < count; i++)
            {
                cellMap = carrierMap.CellMaps[i];
                if (cellMap.Target == target)
                    break;
                else cellMap = null;
            }

            if (cellMap == null)
            {
                // The new CellMap has a null ValidationCell until the caller assigns one.
                cellMap = new CellMap {Target = target};
                carrierMap.CellMaps.Add(cellMap);
            }

            return cellMap;
        }

        public void Clear()
        {
            foreach (var typeMap in _typeMaps)
            {
                typeMap.ItemType = null;
                foreach (var carrierMap in typeMap.CarrierMaps)
                {
                    carrierMap.Carrier = null;
                    foreach (var cellMap in carrierMap.CellMaps)
                    {
                        cellMap.Target = null;
                        // Each validation cell goes to DisposeSafe before its list is cleared. A
                        // cell the caller never assigned is still null at this point.
                        cellMap.ValidationCell.DisposeSafe(ref cellMap.ValidationCell);
                    }

                    carrierMap.CellMaps.Clear();
                    carrierMap.CellMaps = null;
                }

                typeMap.CarrierMaps.Clear();
            }

            _typeMaps.Clear();
        }

        private List<TypeMap> _typeMaps = new List<TypeMap>();
    }
}
