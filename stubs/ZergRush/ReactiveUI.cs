// Replacement for the ZergRush reactive library's UI helpers (its Unity-dependent part): switching
// objects on and off without touching those that are already in the state asked for or are destroyed.
using UnityEngine;

public static class ReactiveUI
{
    /// <summary>Sets the object active or inactive, only when it is alive and its own state differs.</summary>
    public static void SetActiveSafe(this GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
            go.SetActive(active);
    }

    /// <summary>Sets the component's object active or inactive (see the GameObject form).</summary>
    public static void SetActiveSafe(this Component c, bool active)
    {
        if (c != null)
            c.gameObject.SetActiveSafe(active);
    }
}
