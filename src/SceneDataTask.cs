/*
 * Loads a scene asynchronously as one loading task, reporting load progress and finishing without
 * activating the new scene. AsyncOp exposes the operation so that other code can allow activation
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneDataTask : ILoadingTask
{
    public bool IsComplete { get { return Progress >= 1; } }
    public Action OnComplete { get { return m_OnComplete; } set{ m_OnComplete = value; } }
    public float Progress { get; private set; }

    public AsyncOperation AsyncOp { get { return m_AsyncOp; } }

    private Action m_OnComplete = delegate { };
    private AsyncOperation m_AsyncOp;
    private SceneLoadingManager.SceneID m_TargerSceneID;

    public SceneDataTask(SceneLoadingManager.SceneID sceneId)
    {
        m_TargerSceneID = sceneId;
    }

    public IEnumerator Work()
    {
        // The SceneID value is used as the build index; Single mode replaces the open scenes once
        // the new one is activated.
        m_AsyncOp = SceneManager.LoadSceneAsync((int)m_TargerSceneID,  LoadSceneMode.Single);

        // don't immediately trigger new scene when job is done
        // let FadingOutState do it! :)
        m_AsyncOp.allowSceneActivation = false;

        // With allowSceneActivation off, Unity's load progress stops at 0.9, so the loop waits for
        // 0.9 and then reports 1, which also makes IsComplete true.
        while (m_AsyncOp.progress < 0.9f) {
            Progress = m_AsyncOp.progress;
            yield return null;
        }

        Progress = 1;
    }
}
