/*
 * Scene subclass that adds one check: whether the loaded scene is the splash screen, compared
 * case-insensitively, and false when no scene is loaded.
 */
namespace WandWars
{
    using Staple;
    using UnityEngine;

    public class GameScene : Scene
    {
        public static bool IsCurrentSceneSplashScreen
        {
            get
            {
                return SceneLoader.CurrentScene != null && SceneLoader.CurrentScene.name.ToLower() == "splashscreen";
            }
        }
    }
}
