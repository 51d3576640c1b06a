using UnityEngine;
using WandWars;

// Holds the camera that draws the game and fits its viewport to the window as the video settings ask:
// AspectStretch keeps TargetResolution's aspect, PixelPrecise the largest whole multiple of it, Stretch fills the window.
public class GameRenderer : SingletonBehaviour<GameRenderer>, IGameComponent
{
    public Camera GameCamera;
    public Vector2 TargetResolution = new Vector2(640, 360);

    protected override void Awake()
    {
        base.Awake();
        WandWars.Game.IGameComponents.Add(this);
    }

    public void OnStart()
    {
        UpdateScreenSize();
    }

    public void OnGameStateChanged(Staple.GameState state)
    {
    }

    public void OnBeforeSceneChanged()
    {
    }

    public void OnSceneChanged()
    {
        UpdateGameScreenScaling();
    }

    public void OnNextStateTransitionStarted(Staple.GameState state)
    {
    }

    /// <summary>Sets the window to the settings' size (when they give one) and full screen choice.</summary>
    public void UpdateScreenSize()
    {
        GameSettings settings = WandWars.Game.Settings;
        if (settings.CustomWidth > 0 && settings.CustomHeight > 0)
        {
            Screen.SetResolution(settings.CustomWidth, settings.CustomHeight, settings.FullScreen);
        }
        else
        {
            Screen.fullScreen = settings.FullScreen;
        }
        UpdateGameScreenScaling();
    }

    public void UpdateGameScreenScaling()
    {
        VideoScalingMode scalingMode = WandWars.Game.Settings.ScalingMode;
        float width = 1f;
        float height = 1f;
        // Aspects as width over height: a 1280x1024 window gives 1.25, the 640x360 target 1.78.
        float screenAspect = (float)Screen.width / Screen.height;
        float targetAspect = TargetResolution.x / TargetResolution.y;

        if (scalingMode == VideoScalingMode.AspectStretch)
        {
            // Only the axis that is too long shrinks. With 1.25 against 1.78, width stays 1 and
            // height is 1.25 / 1.78 = 0.70, which leaves bars above and below.
            width = Mathf.Min(1f, targetAspect / screenAspect);
            height = Mathf.Min(1f, screenAspect / targetAspect);
        }
        else if (scalingMode == VideoScalingMode.PixelPrecise)
        {
            // The largest whole multiple that fits both axes, at least 1. A 1600x900 window gives
            // min(2, 2) = 2, so the viewport is 1280x720, which is 0.8 of each side.
            int scale = Mathf.Max(1, Mathf.Min(Screen.width / (int)TargetResolution.x, Screen.height / (int)TargetResolution.y));
            width = Mathf.Min(1f, scale * TargetResolution.x / Screen.width);
            height = Mathf.Min(1f, scale * TargetResolution.y / Screen.height);
        }

        // Centres the viewport. Stretch leaves it 1 by 1, the whole window.
        GameCamera.rect = new Rect((1f - width) / 2f, (1f - height) / 2f, width, height);
    }
}
