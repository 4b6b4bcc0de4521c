using UnityEngine;

namespace Galvaro.Tools
{
    /// <summary>
    /// Marks an item icon that can be held down to see the item's description: it keeps the id of
    /// the item the icon shows (-1 for none). The owners of the icon set the id whenever the item
    /// changes.
    /// </summary>
    public class GalvaroLongPress : MonoBehaviour
    {
        public int itemId = -1;
    }
}
