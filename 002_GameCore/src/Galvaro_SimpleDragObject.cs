/*
 * Makes a drag on a UIDragObject temporary. When a drag starts, it saves the target's parent and
 * local position and raises the depth of every widget under the target. When the drag ends, or the
 * component is enabled or disabled, it puts parent, position and depths back. Listeners in the
 * three delegate lists run at start, once per frame while dragging, and at the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class Galvaro_SimpleDragObject : MonoBehaviour
{

    private Transform dragObj;
    private Transform lastParent;

    private Vector3 lastPos;

    /// <summary>
    /// Added to the depth of every UIWidget in the target's hierarchy at drag start and subtracted
    /// on return, so the default 1000 turns depth 5 into 1005 and back to 5.
    /// </summary>
    public int depthChange = 1000;
    /// <summary>
    /// Makes DragStart and ForceReturn run at most once per drag; ForceReturn does nothing when no
    /// drag is in progress.
    /// </summary>
    private bool isinDrag = false;

    public List<EventDelegate> onDragUpdate = new List<EventDelegate>();
    public List<EventDelegate> onDragStart = new List<EventDelegate>();
    public List<EventDelegate> onDragEnd = new List<EventDelegate>();


    void Awake()
    {
        // Needs a UIDragObject with a target on the same GameObject. Momentum is zeroed so the
        // target does not keep moving after release.
        dragObj = this.GetComponent<UIDragObject>().target;
        GetComponent<UIDragObject>().momentumAmount = 0;
        lastParent = dragObj.parent;
        lastPos = dragObj.localPosition;
    }

    void Update()
    {
        if (isinDrag)
        {
            // If the component is disabled mid-drag, the drag is undone instead of running the
            // update listeners.
            if (!enabled)
            {
                ForceReturn();
                return;
            }
            EventDelegate.Execute(onDragUpdate);
        }
    }
    void OnDragStart()
    {
        if (enabled)
            DragStart();
    }
    void OnDragEnd()
    {
        if (enabled)
            ForceReturn();
    }
    void DragStart()
    {
        if (!isinDrag)
        {
            isinDrag = true;
            lastParent = dragObj.parent;
            lastPos = dragObj.localPosition;
            ChangeDepth(dragObj, depthChange);
            EventDelegate.Execute(onDragStart);
        }
    }
    void ForceReturn()
    {
        if (isinDrag)
        {
            isinDrag = false;
            // End listeners run before parent, position and depth are restored, so they still see
            // where the target was dropped.
            EventDelegate.Execute(onDragEnd);

            GetComponent<UIDragObject>().enabled = false;
            dragObj.parent = lastParent;
            dragObj.localPosition = lastPos;
            ChangeDepth(dragObj, -depthChange);
            GetComponent<UIDragObject>().enabled = true;
        }
    }
    /// <summary>
    /// Recurses into every descendant. Objects without a UIWidget are skipped, but their children
    /// are still visited.
    /// </summary>
    void ChangeDepth(Transform tr, int amount)
    {
        UIWidget wid = tr.GetComponent<UIWidget>();
        if (wid != null)
        {
            wid.depth += amount;
        }

        foreach (Transform t in tr)
        {
            ChangeDepth(t, amount);
        }
    }

    /// <summary>
    /// Disabling or enabling during a drag both cancel it and return the target.
    /// </summary>
    void OnDisable()
    {
        ForceReturn();
    }

    void OnEnable()
    {
        ForceReturn();
    }
}
