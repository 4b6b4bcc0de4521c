// Replacement for NGUI (the UI widget library): EventDelegate, one handler of a widget's event list
// (UIButton.onClick, UITweener.onFinished, UISlider.onChange...). A handler is either a callback given
// in code or a method of a MonoBehaviour named by its target and method name. As in Unity, only the
// target and method name survive Instantiate: a lambda added at run time is not copied to the clone.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] private MonoBehaviour mTarget;
    [SerializeField] private string mMethodName;

    [NonSerialized] private Callback mCachedCallback;

    private EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        Set(call);
    }

    private void Set(Callback call)
    {
        mCachedCallback = call;
        if (call == null)
            return;
        // A method of a behaviour is also kept by name, so that a copy of the behaviour calls its own.
        var behaviour = call.Target as MonoBehaviour;
        if (behaviour != null && !call.Method.IsStatic)
        {
            mTarget = behaviour;
            mMethodName = call.Method.Name;
        }
    }

    /// <summary>The callback to run: the one given, or the named method of the target.</summary>
    private Callback GetCallback()
    {
        if (mTarget == null)
            return mCachedCallback != null && !(mCachedCallback.Target is MonoBehaviour) ? mCachedCallback : null;
        if (mCachedCallback != null && ReferenceEquals(mCachedCallback.Target, mTarget))
            return mCachedCallback;
        if (string.IsNullOrEmpty(mMethodName))
            return null;
        MethodInfo method = null;
        for (var type = mTarget.GetType(); method == null && type != null; type = type.BaseType)
            method = type.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
        if (method == null || method.ReturnType != typeof(void))
            return null;
        mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, method);
        return mCachedCallback;
    }

    /// <summary>Runs the handler; false if it has nothing left to call (its target was destroyed).</summary>
    private bool Execute()
    {
        var call = GetCallback();
        if (call == null)
            return false;
        call();
        return true;
    }

    public override bool Equals(object obj)
    {
        var call = obj as Callback;
        if (call != null)
            return call.Equals(GetCallback());
        var other = obj as EventDelegate;
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        var mine = GetCallback();
        return mine != null && mine.Equals(other.GetCallback());
    }

    public override int GetHashCode()
    {
        return mMethodName != null ? mMethodName.GetHashCode() : 0;
    }

    /// <summary>Runs every handler of the list in order. A handler may change the list: the walk goes on
    /// from where it stands.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        for (int i = 0; i < list.Count;)
        {
            var del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count)
                    break;
                if (list[i] != del)
                    continue;
            }
            ++i;
        }
    }

    /// <summary>Adds the callback unless the list already holds it; the handler that is in the list.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            Debug.LogWarning("Attempting to add a callback to a list that's null");
            return null;
        }
        foreach (var del in list)
            if (del != null && del.Equals(callback))
                return del;
        var added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }
}
