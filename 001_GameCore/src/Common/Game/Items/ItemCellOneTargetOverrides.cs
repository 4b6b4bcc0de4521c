/*
 * Keeps a registry that grows on demand and hands out one CellMap for each pair of item type and
 * target instance. The caller can store a bool validation cell on that pair and get the same slot
 * back on later calls. GetCellMap scans a list of TypeMap entries for the type, then that entry's
 * CellMaps for the target, and creates and appends whichever level is missing. Clear passes every
 * stored validation cell to DisposeSafe and empties the registry.
 */
using System;
using GameCore.Data.MapObjects;
using System.Collections.Generic;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
    public class ItemCellOneTargetOverrides
    {
        public class TypeMap
        {
            public Type ItemType;
            public List<CellMap> CellMaps = new List<CellMap>();
        }

        public class CellMap
        {
            public GameInstance Target;
            public ICell<bool> ValidationCell;
        }

        /// <summary>
        /// Both lookups are linear scans that use ==, so a null type or null target is matched like
        /// any other key and gets its own entry.
        /// </summary>
        public CellMap GetCellMap(Type itemType, GameInstance target)
        {
            TypeMap typeMap = null;

            for (int i = 0, count = _typeMaps.Count; i < count; i++)
            {
                // The variable is reset to null on every miss, so a pass with no match leaves it
                // null instead of holding the last entry checked.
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

            CellMap cellMap = null;

            for (int i = 0, count = typeMap.CellMaps.Count; i < count; i++)
            {
                cellMap = typeMap.CellMaps[i];
                if (cellMap.Target == target)
                    break;
                else cellMap = null;
            }

            if (cellMap == null)
            {
                // ValidationCell starts out null; filling it is up to the caller of GetCellMap.
                cellMap = new CellMap {Target = target};
                typeMap.CellMaps.Add(cellMap);
            }

            return cellMap;
        }

        public void Clear()
        {
            foreach (var typeMap in _typeMaps)
            {
                typeMap.ItemType = null;
                foreach (var cellMap in typeMap.CellMaps)
                {
                    cellMap.Target = null;
                    cellMap.ValidationCell.DisposeSafe(ref cellMap.ValidationCell);
                }

                typeMap.CellMaps.Clear();
                // Removed TypeMap objects keep a null list, so anything still holding one must not
                // look up cells through it.
                typeMap.CellMaps = null;
            }

            _typeMaps.Clear();
        }

        private List<TypeMap> _typeMaps = new List<TypeMap>();
    }
}
