using GameCore.Data;
using GameCore.Data.MapObjects;
using UnityEngine;

namespace GameCore.Common.Game.Objects
{
    /// <summary>
    /// A map object's scene controller as ExportLevel sees it: the object it exports, the scene
    /// object renamed by the export, the one whose path gives the id, and its spawn data.
    /// </summary>
    public interface IMapObjectController
    {
        void ExportPrepare(GameInstance instance);
        GameObject GetParent();
        GameObject GetGameObject();
        SpawnData GetSpawnData();
    }
}
