/*
 * Runs queued loading tasks one after another as a coroutine and reports their combined progress
 * from 0 to 1. Each task's own coroutine is started on the worker MonoBehaviour. Work polls that
 * task every frame, raises OnProgressChanged, and calls the task's OnComplete before dequeuing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingTaskQueue
{
    private MonoBehaviour m_Worker;
    private Queue<ILoadingTask> m_TaskQueue;

    private float m_TotalWorkLoad;
    private float m_CurrTaskProgress;

    public bool IsComplete { get { return m_TaskQueue.Count == 0; } }
    public float Progress
    {
        get {
            if (m_TotalWorkLoad == 0) {
                return 1;
            }

            // The running task stays in the queue until done, so Count - 1 tasks are untouched.
            // With 4 tasks, 3 queued and the current one at 0.5: diff = 0.5 + 2 = 2.5, progress =
            // 1 - 2.5 / 4 = 0.375.
            float diff = 1 - m_CurrTaskProgress + (m_TaskQueue.Count - 1);
            return 1f - (diff / m_TotalWorkLoad);
        }
    }

    public Action<float> OnProgressChanged = delegate { };

    public LoadingTaskQueue(MonoBehaviour worker)
    {
        m_Worker = worker;
        m_TaskQueue = new Queue<ILoadingTask>();
    }

    public void AddTask(ILoadingTask task)
    {
        m_TaskQueue.Enqueue(task);
    }

    public IEnumerator Work()
    {
        m_TotalWorkLoad = m_TaskQueue.Count;
        OnProgressChanged(0);

        while (m_TaskQueue.Count > 0) {
            ILoadingTask currTask = m_TaskQueue.Peek();
            m_Worker.StartCoroutine(currTask.Work());

            while (!currTask.IsComplete) {
                m_CurrTaskProgress = currTask.Progress;
                OnProgressChanged(Progress);
                yield return null;
            }

            currTask.OnComplete();
            m_TaskQueue.Dequeue();
        }

        OnProgressChanged(1);
        yield return null;
    }
}
