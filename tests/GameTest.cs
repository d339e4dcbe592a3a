using System;
using StandIn;
using UnityEngine;

/// <summary>
/// Base of every test: a fresh engine stand-in with the project's layers, and small helpers to build
/// scene objects and prefabs in code.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        ProjectSettings.Apply();
    }

    public void Dispose() => Host.Reset();

    protected static GameObject Obj(string name, float x = 0, float y = 0, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    protected static GameObject Prefab(string name) => Host.MarkPrefab(new GameObject(name));

    protected static T Asset<T>(string name) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        return a;
    }
}
