using System;
using System.IO;
using System.Threading.Tasks;
using BugsnagUnity;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the client: a fresh engine, stand-ins and data folder per test, empty tables, and the
/// host's boot scene, on the backend stand-in.
/// </summary>
[Collection("backend")]
public abstract class ClientTest : IDisposable
{
    protected ClientScene scene;
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));

    protected ClientTest(BackendFixture _backend)
    {
        BackendFixture.ResetDatabase();
        FirebaseAuth.Reset();
        FirebaseDatabase.Reset();
        FmodState.Reset();
        AssetBundle.UnloadAllAssetBundles(true);
        Bugsnag.notified.Clear();
        Application.ResetRecords();
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Input.ResetInput();
        Debug.isDebugBuild = false;
        EngineLoop.quiet = true;
        FirebaseStorage.root = Path.Combine(dataFolder, "bucket");
        EngineLoop.Run(() => scene = ClientScene.Boot(new HostSettings { dataFolder = dataFolder }));
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }

    /// <summary>Runs the action on the main thread, as a user's press or the engine's call would: awaits in it resume
    /// in the frame loop.</summary>
    protected static void Do(Action _action)
    {
        EngineLoop.Run(_action);
    }

    /// <summary>Runs frames until the condition holds; fails the test after the timeout.</summary>
    protected static void RunUntil(Func<bool> _condition, double _timeoutSeconds = 10)
    {
        Assert.True(EngineLoop.RunUntil(_condition, _timeoutSeconds), "timed out waiting in the frame loop");
    }

    /// <summary>Starts the call on the main thread, runs frames until its task is done and gives its result (its
    /// exception fails the test).</summary>
    protected static T Run<T>(Func<Task<T>> _call)
    {
        Task<T> task = null;
        Do(() => task = _call());
        RunUntil(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    protected static void Run(Func<Task> _call)
    {
        Task task = null;
        Do(() => task = _call());
        RunUntil(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    /// <summary>The rows of a query whose values are given as parameters $1, $2, ...</summary>
    protected static System.Collections.Generic.List<object[]> Rows(string _sql, params object[] _values)
    {
        return BackendFixture.Query(_sql, _values);
    }
}
