/*
 * Picks up to amount items from list that sit well apart, starting with a minimum gap of three
 * quarters of the average pairwise distance.
 */
using System.Collections.Generic;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameSimulation.Utils
{
    public static class SpreadObjects
    {
        public static List<T> InitObjectsSpreaded<T>(List<T> list, int amount) where T : GameInstance
        {
            float avgDistance = 0f;
            int distances = 0;
            for (int i = 0; i < list.Count; ++i)
            {
                for (int j = i + 1; j < list.Count; ++j)
                {
                    avgDistance += list[i].Distance(list[j]);
                    distances++;
                }
            }

            // An average pair distance of 8 starts the gap at 6. With fewer than two items,
            // distances is 0 and the float division gives NaN, so no distance compares below the
            // gap.
            float minDistance = (avgDistance / distances) * 0.75f;

            var spreadList = new List<T>();
            var attempts = 50;
            // Every pass uses one of 50 attempts, including passes that only shrink the gap, so
            // the result can hold fewer than amount items.
            while (amount > spreadList.Count && attempts-- > 0)
            {
                T obj = null;
                if (spreadList.Count == 0)
                {
                    obj = list.Random();
                }
                else
                {
                    var checkList = new List<T>();
                    foreach (var item in list)
                    {
                        var add = true;
                        foreach (var socket in spreadList)
                        {
                            if (item.Distance(socket) < minDistance)
                            {
                                add = false;
                                break;
                            }
                        }
                        if (add)
                        {
                            checkList.Add(item);
                        }
                    }
                    if (checkList.Count == 0)
                    {
                        // No item is far enough from every chosen one, so the gap shrinks by a
                        // quarter, for example from 6 to 4.5, and the next attempt retries.
                        minDistance *= 0.75f;
                    }
                    else
                    {
                        obj = checkList.Random();
                    }
                }

                if (obj != null)
                    spreadList.Add(obj);
            }

            return spreadList;
        }
    }
}
