using GameCore.Data.MapObjects;

namespace GameCore.Data
{
    /// <summary>
    /// An event shown on a player's minimap: what happened, to whom and where, with a caption.
    /// It waits delay seconds, then shows for time seconds; the minimap shows the highest
    /// Priority first.
    /// </summary>
    public class MinimapNotification
    {
        public MinimapEvent minimapEvent;
        public GameInstance target;
        public Point position;
        public string text;
        public float time;
        public float delay;
        public int Priority;
    }
}
