/*
 * Hint naming the level that LevelHintUpdater loads; it adds no animation.
 */
using UnityEngine;

public class LevelHint : Hint
{
    public string HintLevelName;

    public override void Init()
    {
        base.Init();
    }

    public override void UpdateAnimation(float timeStep)
    {
    }

    public override void Clean()
    {
    }
}
