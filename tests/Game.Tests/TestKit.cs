using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: an empty engine, a fixed random seed and a temporary persistent data folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = DataPath;
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    /// Builds a scene as a level would hold it and loads it: Awake runs once all of it exists.
    protected static void Scene(Action build)
    {
        EngineHost.RegisterScene("Test" + SceneCount++, build);
        EngineHost.LoadScene("Test" + (SceneCount - 1));
    }
    static int SceneCount;

    /// A GameManager whose world spans the given half size around the origin.
    protected static GameManager World(float halfSize = 100f)
    {
        var gm = new GameObject("GameManager", typeof(GameManager)).GetComponent<GameManager>();
        gm.WorldBounds = new Bounds(Vector3.zero, new Vector3(2 * halfSize, 2 * halfSize, 0f));
        new GameObject("PoolsManager", typeof(PoolsManager));
        return gm;
    }

    /// The animator controller of a body that dies: PleaseDie, from any state, enters the death state.
    protected static RuntimeAnimatorController DyingController()
    {
        return new RuntimeAnimatorController("Dying")
            .AddState("Alive")
            .AddState("Dead", 1f, 1f, ScriptableObject.CreateInstance<DieStateBehaviour>())
            .AddAnyStateTransition("Dead", false, AnimatorCondition.Trigger("PleaseDie"));
    }

    protected static T Make<T>(string name, Vector3 position, params Type[] others) where T : Component
    {
        var go = new GameObject(name, others);
        go.transform.position = position;
        return go.AddComponent<T>();
    }
}
