/*
 * Reads a whole file on a thread-pool thread while the Work coroutine waits on the main thread.
 * When Work ends, Data holds the bytes, or null if the read failed. Progress goes straight from 0
 * to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ReadBinaryFromFileTask : ILoadingTask
{
    private Action m_OnComplete = () => { return; };

    private string m_FilePath;
    /// <summary>
    /// Written on the pool thread and read by callers only after IsComplete turns true.
    /// </summary>
    private byte[] m_Data;

    public bool IsComplete
    {
        get
        {
            return Progress >= 1.0f ? true : false;
        }
    }

    public Action OnComplete
    {
        get
        {
            return m_OnComplete;
        }
        set
        {
            m_OnComplete = value;
        }
    }

    public float Progress { get; private set; }
    public byte[] Data { get { return m_Data; } }

    public ReadBinaryFromFileTask(string filePath)
    {
        m_FilePath = filePath;
    }

    public IEnumerator Work()
    {
        // QueueUserWorkItem returns false when it cannot queue the item, so the request is retried
        // on the next frame.
        while (!ThreadPool.QueueUserWorkItem(new WaitCallback(performReadingTask)))
        {
            yield return 0;
        }
        while (!IsComplete)
        {
            yield return 0;
        }
    }

    private void performReadingTask(System.Object stateInfo)
    {
        // A failed read leaves Data null, and the task still completes.
        try
        {
            m_Data = FileSystem.File.ReadAllBytes(m_FilePath);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        Progress = 1.0f;
    }
}
