using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Enables usage of the await operations in Unity for UnityWebRequests versus using yield returns
/// </summary>
public class UnityWebRequestAwaiter : INotifyCompletion
{
    private UnityWebRequestAsyncOperation asyncOp;
    private Action continuation;

    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
    {
        this.asyncOp = asyncOp;
        // await reads IsCompleted first and calls OnCompleted only while the request is still
        // running. The stored continuation then runs from this completed event.
        asyncOp.completed += OnRequestCompleted;
    }

    public bool IsCompleted { get { return asyncOp.isDone; } }

    /// <summary>
    /// Nothing is returned. The response is read from the UnityWebRequest itself after the await.
    /// </summary>
    public void GetResult() { }

    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
    }

    private void OnRequestCompleted(AsyncOperation obj)
    {
        continuation?.Invoke();
    }
}

/// <summary>
/// Holds the extension method for the UnityWebRequestAwaiter
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// This makes `await request.SendWebRequest()` compile in place of a coroutine yield.
    /// </summary>
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOp)
    {
        return new UnityWebRequestAwaiter(asyncOp);
    }
}
