using UnityEngine;

// The engine stand-in is one process-wide world, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine world whose persistent and streaming-assets folders are
/// folders of its own.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath = Directory.CreateTempSubdirectory("data").FullName;
    protected readonly string StreamingPath = Directory.CreateTempSubdirectory("streaming").FullName;

    protected EngineTest()
    {
        EngineHost.Reset();
        Application.persistentDataPath = DataPath;
        Application.streamingAssetsPath = StreamingPath;
    }

    /// <summary>A GameObject with the given components, optionally under a parent.</summary>
    protected static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A component on a new object, its inspector fields wired before Awake, as a scene does.</summary>
    protected static T Add<T>(string name, Action<T> wire = null) where T : Component
    {
        var go = Make(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        Directory.Delete(DataPath, true);
        Directory.Delete(StreamingPath, true);
    }
}
