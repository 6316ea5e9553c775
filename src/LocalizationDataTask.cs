/*
 * Loading task that loads a scene's localization data synchronously in the first step of Work,
 * then sets Progress to 1 so IsComplete turns true. OnComplete defaults to a no-op and is not
 * invoked here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class LocalizationDataTask : ILoadingTask
{
  private SceneLoadingManager.SceneID m_TargerSceneID;
  public bool IsComplete { get => Progress >= 1; }
  public Action OnComplete
  {
    get => m_OnComplete;
    set => m_OnComplete = value;
  }

  public float Progress { get; private set; }

  private Action m_OnComplete = () => { };

  public LocalizationDataTask(SceneLoadingManager.SceneID sceneId)
  {
    m_TargerSceneID = sceneId;
  }

  public IEnumerator Work()
  {
    LocalizationManager.Instance.LoadSceneLocalizationData(m_TargerSceneID);
    Progress = 1;
    yield return null;
  }
}
