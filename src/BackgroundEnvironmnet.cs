/*
 * Keeps one background object for the whole game. At startup it passes the light's position and
 * color and the camera's position to its material, and the static LightSwitch methods later set
 * the material's bright and dark colors or dim them toward black. A second copy made by a later
 * scene load destroys itself in Awake, so the first one stays. Two public dictionaries, created
 * empty here, hold per-environment ambient and camera-back values. The Check methods return the
 * largest or smallest value among all environments other than the one given.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundEnvironmnet : MonoBehaviour {
    [System.Serializable]
    private class ColorOption
    {
        public Color BrightColor;
        public Color DarkColor;
    }

    [SerializeField]
    List<ColorOption> colorOptions;

    [SerializeField]
    Camera m_Camera;
    [SerializeField]
    Light m_Light;
    [SerializeField]
    Renderer m_Renderer;

    /// <summary>
    /// Index into colorOptions used by both LightSwitch overloads. Nothing in this class changes
    /// it, so colorOptions needs at least one entry.
    /// </summary>
    int currentIndex = 0;

    public float lightSwitchRatio;

    public float stormRatio = 0.0f;
    public float stormCamera = 0.0f;
    public float stormAmbient = 0.0f;

    public Dictionary<LevelSettings.GameEnvironment, float> ambientDict;
    public Dictionary<LevelSettings.GameEnvironment, float> cameraBackDict;

    private static BackgroundEnvironmnet instance;

	// Use this for initialization
	void Awake () {
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        // Renderer.material gives this renderer its own material copy. The light and camera
        // positions are sampled only once here, so moving either later does not update the shader.
        Material mat = m_Renderer.material;
        Vector4 position = new Vector4(m_Light.transform.position.x, m_Light.transform.position.y, m_Light.transform.position.z, 0);
        mat.SetVector("_LightPosition", position);
        mat.SetColor("_LightColor", m_Light.color);
        position = new Vector4(m_Camera.transform.position.x, m_Camera.transform.position.y, m_Camera.transform.position.z, 0);
        mat.SetVector("_CameraPosition", position);

        ambientDict = new Dictionary<LevelSettings.GameEnvironment, float>();
        cameraBackDict = new Dictionary<LevelSettings.GameEnvironment, float>();
    }

    public static BackgroundEnvironmnet GetInstance()
    {
        return instance;
    }

    public float CheckMaxAmbient(LevelSettings.GameEnvironment env)
    {
        // Skips the given environment. If no other entry exists, float.MinValue comes back
        // unchanged. With {A:0.2, B:0.7, C:0.4} and env B, the result is 0.4.
        float maxAmbient = float.MinValue;
        foreach (KeyValuePair<LevelSettings.GameEnvironment, float> keyValPair in ambientDict)
        {
            if (keyValPair.Key != env && keyValPair.Value > maxAmbient)
            {
                maxAmbient = keyValPair.Value;
            }
        }
        return maxAmbient;
    }

    public float CheckMinAmbient(LevelSettings.GameEnvironment env)
    {
        // Mirror of CheckMaxAmbient: with no other entries it returns float.MaxValue, and with the
        // example above and env A it gives 0.4.
        float minAmbient = float.MaxValue;
        foreach (KeyValuePair<LevelSettings.GameEnvironment, float> keyValPair in ambientDict)
        {
            if (keyValPair.Key != env && keyValPair.Value < minAmbient)
            {
                minAmbient = keyValPair.Value;
            }
        }
        return minAmbient;
    }

    public float CheckMaxCameraBack(LevelSettings.GameEnvironment env)
    {
        float maxBack = float.MinValue;
        // Same search as CheckMaxAmbient, over the camera-back values.
        foreach (KeyValuePair<LevelSettings.GameEnvironment, float> keyValPair in cameraBackDict)
        {
            if (keyValPair.Key != env && keyValPair.Value > maxBack)
            {
                maxBack = keyValPair.Value;
            }
        }
        return maxBack;
    }

    public float CheckMinCameraBack(LevelSettings.GameEnvironment env)
    {
        float minBack = float.MaxValue;
        // Same search as CheckMinAmbient, over the camera-back values.
        foreach (KeyValuePair<LevelSettings.GameEnvironment, float> keyValPair in cameraBackDict)
        {
            if (keyValPair.Key != env && keyValPair.Value < minBack)
            {
                minBack = keyValPair.Value;
            }
        }
        return minBack;
    }

    public static void LightSwitch(float rate)
    {
        Material mat = instance.m_Renderer.material;
        // rate 1 keeps the option's color, rate 0 gives black, and rate 0.5 halves each color
        // channel. Alpha becomes a·rate + (1 − rate), because Color.black has alpha 1.
        Color brightColor = instance.colorOptions[instance.currentIndex].BrightColor * rate + Color.black * (1 - rate);
        Color darkColor = instance.colorOptions[instance.currentIndex].DarkColor * rate + Color.black * (1 - rate);
        mat.SetColor("_BrightColor", brightColor);
        mat.SetColor("_DarkColor", darkColor);
    }

    public static void LightSwitch(bool flag)
    {
        Material mat = instance.m_Renderer.material;
        // true restores the current option's colors exactly, and false sets both colors to black,
        // the same as rate 0 in the float overload.
        if (flag == true)
        {
            mat.SetColor("_BrightColor", instance.colorOptions[instance.currentIndex].BrightColor);
            mat.SetColor("_DarkColor", instance.colorOptions[instance.currentIndex].DarkColor);
        }
        else
        {
            mat.SetColor("_BrightColor", Color.black);
            mat.SetColor("_DarkColor", Color.black);
        }
    }
}
