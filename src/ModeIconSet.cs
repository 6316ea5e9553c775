/*
 * Holds a game mode and the three images that form its icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeIconSet : MonoBehaviour
{
    public LevelSettings.GameEnvironment Mode;
    public Image BackGround;
    public Image ForeGround;
    public Image TopMask;
}
