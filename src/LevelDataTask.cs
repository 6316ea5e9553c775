/*
 * Coroutine task that loads every listed level file, one per frame. It raises OnOneLevelLoaded for
 * each level that passes its legality checks and reports progress as it goes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Task of loading & deserializing all level data.
/// </summary>
public class LevelDataTask : ILoadingTask
{
    /// <summary>
    /// The default empty handler lets the event be raised without a null check.
    /// </summary>
    public event System.Action<Level> OnOneLevelLoaded = (Level a) => { };

    #region Member variables
    string m_LevelFilePath;
    string[] m_LevelFileNames;
    #endregion
    #region Public: module member interface

    // ILoadingTask interface
    public bool IsComplete { get { return Progress >= 1.0f; } }
    public System.Action OnComplete { get { return m_OnComplete; } set { m_OnComplete = value; } }
    public float Progress { get; private set; }
    #endregion
    #region Public: member methods
    #endregion
    #region Private: member variables
    System.Action m_OnComplete = () => { };
    #endregion
    #region Private: member methods
    #endregion
    #region Unity & System functions
    public LevelDataTask(string filePath, string[] fileNames)
    {
        m_LevelFilePath = filePath;
        m_LevelFileNames = fileNames;
    }
    public IEnumerator Work()
    {
        for (int i = 0; i < m_LevelFileNames.Length; i++)
        {
            // Progress is set before each file. With 4 files it reads 0, 0.25, 0.5 and 0.75, and
            // it reaches 1 (IsComplete) only after the loop.
            Progress = (float)i / m_LevelFileNames.Length;

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(m_LevelFileNames[i]);
            // Only the name part of each entry is used, joined to m_LevelFilePath, and each load
            // draws a fresh random seed.
            var lvl = Level.Factory.GetLevelSynchronously(m_LevelFilePath, fileInfo.Name);
            // Levels that fail the legality checks are skipped without notice.
            if (lvl.IsLegal)
            {
                lvl.ToJson(Newtonsoft.Json.Formatting.None);
                OnOneLevelLoaded(lvl);
            }

            yield return null;
        }
        Progress = 1.0f;
    }
    #endregion
}
