/*
 * Exports every level to files. saveIntoLevelFile builds each level's tiles under a temporary
 * root, frames them with the InstantCameraAdapter, renders a screenshot, saves the level with its
 * image, then destroys the root. saveIntoRawTextLevelFile saves text only. Both walk
 * LevelDataManager.AllLevels and then ShowdownLevels, yielding a frame between steps, so they must
 * run as coroutines for those waits to take effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleDebugUI : MonoBehaviour
{
    // serweialize field
    [SerializeField] private InstantCameraAdapter m_LevelCamera;

    // private member
    private Transform m_LevelRoot;
    private GridPool m_GridPool;

    private IEnumerator saveIntoLevelFile()
    {
        if (m_GridPool == null)
        {
            // A pool of 50 is created on first use and reused across levels and calls.
            m_GridPool = new GridPool(50);
        }

        foreach (var set in LevelDataManager.AllLevels)
        {
            var level = LevelDataManager.GetLevelDetail(set.Key);

            genLevel(level);
            yield return null;

            var screenshot = takeScreenshot();
            LevelAssetHelper.SaveLevelIntoFile(level, screenshot, level.FileFolder, level.FileName);

            // clear
            Destroy(m_LevelRoot.gameObject);
            m_LevelCamera.SetTargets(new List<GameObject>());
            // Destroy takes effect at the end of the frame, so this wait clears the old root
            // before the next level is built.
            yield return null;
        }

        for (int i = 0; i < LevelDataManager.ShowdownLevels.Count; i++)
        {
            var level = LevelDataManager.ShowdownLevels[i].Value;

            genLevel(level);
            yield return null;

            var screenshot = takeScreenshot();
            LevelAssetHelper.SaveLevelIntoFile(level, screenshot, level.FileFolder, level.FileName);

            // clear
            Destroy(m_LevelRoot.gameObject);
            m_LevelCamera.SetTargets(new List<GameObject>());
            yield return null;
        }
    }

    private IEnumerator saveIntoRawTextLevelFile()
    {
        if (m_GridPool == null)
        {
            m_GridPool = new GridPool(50);
        }

        foreach (var set in LevelDataManager.AllLevels)
        {
            var level = LevelDataManager.GetLevelDetail(set.Key);
            LevelAssetHelper.SaveLevelIntoRawTextFile(level, level.FileFolder, level.FileName);
            yield return null;
        }

        for (int i = 0; i < LevelDataManager.ShowdownLevels.Count; i++)
        {
            var level = LevelDataManager.ShowdownLevels[i].Value;
            LevelAssetHelper.SaveLevelIntoRawTextFile(level, level.FileFolder, level.FileName);
            yield return null;
        }
    }

    private void genLevel(Level level)
    {
        // instantiate root
        m_LevelRoot = new GameObject("Root").transform;
        m_LevelRoot.position = Vector3.one * 1000f;
        m_LevelCamera.SetTargets(new List<GameObject>());

        // The level's SizeY counts tiles along world z.
        int lengthX = level.SizeX, lengthZ = level.SizeY;

        for (int i = 0; i < lengthX; i++)
        {
            for (int j = 0; j < lengthZ; j++)
            {
                // Grids are stored with z varying fastest, at index i * lengthZ + j; for example,
                // lengthZ 4, i 2 and j 1 give 9.
                var instance = m_GridPool.GetPooledInstance(level.Grids[i * lengthZ + j].TypeName, new Vector3(i, 0f, j), m_LevelRoot);
                instance.layer = LayerMask.NameToLayer("PreviewPlayers");
                instance.transform.RecursivelySetChildrenLayers("PreviewPlayers");

                var gridScript = instance.GetComponent<GridBase>();
                gridScript.SetUpParameters(level.Grids[i * lengthZ + j].Parameters);

                // Tiles of type "empty" are not added as targets, so they don't widen the framed
                // area.
                if (gridScript.TypeName != "empty")
                {
                    m_LevelCamera.AddTarget(instance);
                }
            }
        }

        // Framing runs once, after every target has been added.
        m_LevelCamera.UpdateCameraPosition();
    }

    private Texture2D takeScreenshot()
    {
        // Temporary 960 by 540 target for a single render, released below.
        var renderTexture = RenderTexture.GetTemporary(960, 540, 24, RenderTextureFormat.ARGB32);
        m_LevelCamera.Camera.targetTexture = renderTexture;
        var oldRT = RenderTexture.active;

        // ReadPixels copies from the active render texture, so it is pointed at the camera's
        // target and restored afterward.
        RenderTexture.active = m_LevelCamera.Camera.targetTexture;
        m_LevelCamera.Camera.Render();

        Texture2D image = new Texture2D(960, 540, TextureFormat.RGB24, false);
        image.ReadPixels(new Rect(0, 0, 960, 540), 0, 0);
        image.Apply(false);

        // Restore settings
        RenderTexture.active = oldRT;

        m_LevelCamera.Camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        return image;
    }
}
