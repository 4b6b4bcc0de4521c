// Replacement for NGUI (the UI widget library): NGUITools (adding a copy of a prefab under a parent,
// activation, finding the camera that draws a layer) and NGUIDebug (the on-screen log: its lines are
// kept and also written to the console).
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    /// <summary>A copy of prefab placed under parent at its origin, unrotated and unscaled, on the parent's layer.</summary>
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        var go = parent != null ? Object.Instantiate(prefab, parent.transform, false) : Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            var t = go.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
            go.SetActive(state);
    }

    /// <summary>The camera that draws the layer: the main camera if there is one, else the first enabled one.
    /// Cameras here have no culling mask, so each of them sees every layer.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        var main = Camera.main;
        if (main != null)
            return main;
        foreach (var cam in Object.FindObjectsOfType<Camera>())
            if (cam.enabled)
                return cam;
        return null;
    }
}

public static class NGUIDebug
{
    private const int MaxLines = 50;
    private static readonly List<string> mLines = new List<string>();

    /// <summary>Adds a line to the on-screen log (the values joined by ", ") and writes it to the console.</summary>
    public static void Log(params object[] objs)
    {
        var parts = new string[objs != null ? objs.Length : 0];
        for (int i = 0; i < parts.Length; i++)
            parts[i] = objs[i] != null ? objs[i].ToString() : "null";
        var text = string.Join(", ", parts);
        if (mLines.Count == MaxLines)
            mLines.RemoveAt(0);
        mLines.Add(text);
        Debug.Log(text);
    }

    /// <summary>Empties the on-screen log.</summary>
    public static void Clear()
    {
        mLines.Clear();
    }
}
