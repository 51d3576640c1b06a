using System.IO;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class GameBootTests
    {
        private static SplashScreen BuildSplashScene()
        {
            var game = new GameObject("Game");
            game.SetActive(false);
            game.AddComponent<Game>();
            var splash = new GameObject("SplashScreen").AddComponent<SplashScreen>();
            game.SetActive(true);
            return splash;
        }

        [Fact]
        public void BootLoadsTheResourcesAndSavesThenTheSplashScreenStartsTheLobby()
        {
            FrameRunner.Reset();
            Application.dataPath = Path.Combine(Path.GetTempPath(), "WandWarsBoot_" + Path.GetRandomFileName());
            SplashScreen splash = BuildSplashScene();

            Assert.True(FrameRunner.RunUntil(() => Game.IsSaveLoaded, 10));
            Assert.NotNull(Game.GlobalResources.FindCharacter("apprentice"));
            Assert.Equal("referee", Game.GlobalResources.GetReferee().ShortName);
            Assert.NotEmpty(Game.GlobalResources.AIMovementPatterns.PatternList);
            Assert.NotNull(Game.SpellstormResources);
            Assert.NotNull(ArcadeDirector.ArcadeResources);
            foreach (string file in new[] { "keyboard_bindings.txt", "settings.json", "save.dat", "ui_save.dat", "score_save.dat" })
                Assert.True(File.Exists(Path.Combine(Application.dataPath, file)), file);
            Assert.Contains("apprentice", Game.Progress.UnlockedContent);

            splash.LoadLobby();
            Assert.True(FrameRunner.RunUntil(() => Game.State is GameLobby, 10));
            Assert.Equal("GameLobby", Game.State.SceneToLoad);
            Assert.Empty(FrameRunner.Errors);

            Game.Progress.UnlockPoints = 1234;
            Game.Progress.Save();
            Game.Settings.MaxFPS = 90;
            Game.Settings.Save();
            FrameRunner.Reset();

            BuildSplashScene();
            Assert.True(FrameRunner.RunUntil(() => Game.IsSaveLoaded, 10));
            Assert.Equal(1234, Game.Progress.UnlockPoints);
            Assert.Equal(90, Game.Settings.MaxFPS);
            Assert.Empty(FrameRunner.Errors);
            Directory.Delete(Application.dataPath, true);
        }
    }
}
