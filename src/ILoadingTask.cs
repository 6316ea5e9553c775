using System;
using System.Collections;

/// <summary>
/// A piece of work run by LoadingTaskQueue as a coroutine; the queue polls Progress until
/// IsComplete, then calls OnComplete.
/// </summary>
public interface ILoadingTask
{
    bool IsComplete { get; }
    float Progress { get; }
    Action OnComplete { get; set; }
    IEnumerator Work();
}
