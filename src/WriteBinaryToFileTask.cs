/*
 * Writes a byte array to a file on a thread-pool thread while the Work coroutine waits up to 10
 * seconds. It then logs whether the write finished and marks the task complete either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class WriteBinaryToFileTask : ILoadingTask
{
    private Action m_OnComplete = () => { return; };

    private string m_FilePath;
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

    public WriteBinaryToFileTask(string filePath, byte[] data)
    {
        m_FilePath = filePath;
        m_Data = data;
    }

    public IEnumerator Work()
    {
        // QueueUserWorkItem returns false when it cannot queue the item, so queuing is retried
        // each frame.
        while (!ThreadPool.QueueUserWorkItem(new WaitCallback(performWritingTask)))
        {
            yield return 0;
        }
        // The 10-second limit is measured with Time.time, which stops advancing while
        // Time.timeScale is 0.
        float aTime = Time.time;
        while (!IsComplete && Math.Abs(Time.time - aTime) < 10.0f)
        {
            yield return 0;
        }
        Debug.Log("Writing To File - " + m_FilePath + " " + IsComplete.ToString());
        // Set even after a timeout, so IsComplete alone does not show that the bytes reached the
        // file.
        Progress = 1.0f;
    }

    private void performWritingTask(System.Object stateInfo)
    {
        FileSystem.File.WriteAllBytes(m_FilePath, m_Data);
        Progress = 1.0f;
    }
}
