/*
 * Holds static build flags and lazily loaded locked-feature sprites with their tint color.
 */
using System;
using UnityEngine;

public class Version : MonoBehaviour
{
    public static readonly bool isDemo = true;

    static Sprite betaLockedSprite;
    public static Sprite BetaLockedSprite
    {
        get
        {
            // Loaded from Resources on first use and cached; loaded again if the cached sprite
            // becomes null.
            if (betaLockedSprite == null)
                betaLockedSprite = Resources.Load<Sprite>("UI/BetaLocked");
            return betaLockedSprite;
        }
    }

    static Sprite betaLockedSmallSprite;
    public static Sprite BetaLockedSmallSprite
    {
        get
        {
            if (betaLockedSmallSprite == null)
                betaLockedSmallSprite = Resources.Load<Sprite>("UI/BetaLockedSmall");
            return betaLockedSmallSprite;
        }
    }

    public static readonly Color betaLockedColor = new Color(0.8980392f, 0.8196079f, 0.2117647f, 0.5882353f);
}
