/*
 * Picks a hint at random from an inspector list and runs it through the model hint updater. Play
 * activates and initializes the updater. _Update forwards time steps to it only while IsPlaying is
 * set. Stop clears that flag, cleans up and deactivates the updater.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadingMovieManager : MonoBehaviour
{
    [Serializable]
    struct HintData
    {
        public string       hintName;
        public Hint    hintGameObject;
        public Hint.HintType type;
    }

    [SerializeField]
    private LoadingScreenUI     m_loadingScreenUI;

    [SerializeField]
    private Transform           m_loadingProgressMovie;

    [SerializeField]
    private ModelHintUpdater    m_mdlHintUpdater;

    [SerializeField]
    private List<HintData>      m_HintList;

    BaseHintUpdater             m_HintBuilder;

    public void Play()
    {
        if (m_HintList.Count == 0) {
            return;
        }

        int id = 0;
        if (m_HintList.Count > 1) {
            // The int overload of Random.Range excludes the upper bound, so id is always a valid
            // index; a single entry skips the draw and uses 0.
            id = UnityEngine.Random.Range(0, m_HintList.Count);
        }

        HintData hintData = m_HintList[id];

        m_HintBuilder = m_mdlHintUpdater;
        m_HintBuilder.gameObject.SetActive(true);
        m_HintBuilder.Init(hintData.hintGameObject);

        m_HintBuilder.IsPlaying = true;
    }

    public void Stop()
    {
        // Makes Stop before any Play do nothing, since no updater has been assigned yet.
        if (m_HintBuilder != null) {
            m_HintBuilder.IsPlaying = false;
            m_HintBuilder.Clean();
            m_HintBuilder.gameObject.SetActive(false);
        }
    }

    public void _Update(float timeStep)
    {
        if (m_HintBuilder != null && 
            m_HintBuilder.IsPlaying == true) {
            m_HintBuilder.UpdateAnim(timeStep);
        }
    }
}
