/*
 * Loads an image file into a texture in two steps: a worker thread reads the bytes, and the Work
 * coroutine waits for them on the main thread and then decodes them. Progress jumps from 0 to 1
 * only after decoding, and that is the value IsComplete checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ImageLoadingTask : ILoadingTask
{
    private Action m_OnComplete = () => { return; };

    private string m_FilePath;
    private Texture2D m_OutputTexture;
    /// <summary>
    /// Volatile so the main thread's polling sees the array written by the worker thread.
    /// </summary>
    private volatile byte[] m_Bytes;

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

    public ImageLoadingTask(string filePath)
    {
        m_FilePath = filePath;
        // The 960x540 size is only initial; LoadImage resizes the texture to the decoded image.
        m_OutputTexture = new Texture2D(960, 540);
    }

    public IEnumerator Work()
    {
        // Only the file read runs off the main thread; Texture2D.LoadImage is a Unity API and runs here.
        new Thread(() => { performLoadingImage(); }).Start();
        while (m_Bytes == null)
        {
            // Polls once per frame until the worker has read the file.
            yield return 0;
        }
        m_OutputTexture.LoadImage(m_Bytes);
        Progress = 1.0f;
    }

    private void performLoadingImage()
    {
        Debug.Log("Work");
        var bytes = FileSystem.File.ReadAllBytes(m_FilePath);
        Debug.Log("Work");
        // The field is assigned only after the whole read, so the poll never sees a partly filled
        // buffer.
        m_Bytes = bytes;
        Debug.Log("Work");
    }

    public Texture2D OutputTexture
    {
        get
        {
            return m_OutputTexture;
        }
    }
}
