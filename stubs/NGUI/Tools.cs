// Stand-in for NGUI's NGUITools (the members the game calls) and its BetterList<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

    // Deactivates the object, or activates it; when every child of an activated object is
    // inactive (a tree switched off as a whole), the children are activated the same way.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        go.SetActive(state);
        if (!state) return;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; ++i) SetActive(t.GetChild(i).gameObject, true);
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }
}

public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer;
    public int size;

    public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
        buffer[size++] = item;
    }

    public int IndexOf(T item) { return buffer == null ? -1 : Array.IndexOf(buffer, item, 0, size); }
    public bool Contains(T item) { return IndexOf(item) >= 0; }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0) return false;
        RemoveAt(i);
        return true;
    }

    /// <summary>
    /// An index outside 0..size-1 is not checked in this stub: it throws or shifts size wrongly,
    /// unlike NGUI's BetterList, which ignores such an index and leaves the list unchanged.
    /// </summary>
    public void RemoveAt(int i)
    {
        --size;
        Array.Copy(buffer, i + 1, buffer, i, size - i);
        buffer[size] = default(T);
    }

    public void Clear() { if (buffer != null) Array.Clear(buffer, 0, size); size = 0; }

    public T[] ToArray()
    {
        T[] a = new T[size];
        if (size > 0) Array.Copy(buffer, a, size);
        return a;
    }

    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; ++i) yield return buffer[i]; }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
