/*
 * Registers each instance once in a shared static list. On Awake it hides its GameObject in
 * release builds and shows it otherwise.
 */
using System.Collections.Generic;
using GameCore.Common;
using UnityEngine;

public class HideAdminElements : MonoBehaviour
{
    public static List<HideAdminElements> listOfElements = new List<HideAdminElements>();
    void Awake()
    {
        if (!listOfElements.Contains(this))
            listOfElements.Add(this);
        gameObject.SetActiveSafe(checkVisible);
    }
    public bool checkVisible
    {
        get
        {
            return !ActionManager.Instance.isReleaseVersion;
        }
    }
}
