/*
 * Checks that game data comes back unchanged after saving and loading. GameSettings and a small
 * SaveFile subclass go to a temporary file and are read back, as JSON and, for the subclass, also
 * as binary. GameUISettings is serialized and read back in memory, with no file. The checks cover
 * private members, nested configs, arrays and lists of loadouts, and that the file path is not
 * written but is set again from Load's argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullSerializer;
using Xunit;

namespace WandWars.Tests
{
    public class DataSerializerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own file
        /// name and Dispose deletes that file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "wandwars-settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>
        /// Every value set here differs from the setting's default, so a load that dropped any of
        /// them would fail the checks.
        /// </summary>
        private GameSettings SaveSettings(SaveFileStorageType storageType)
        {
            GameSettings settings = GameSettings.Create(path);
            settings.StorageType = storageType;
            settings.MusicVolume = 0.25f;
            settings.MaxFPS = 75;
            settings.ScalingMode = VideoScalingMode.PixelPrecise;
            settings.Save();
            return settings;
        }

        [Fact]
        public void SettingsSavedAsJsonComeBackWithTheirPrivateSerializedFieldsAndWithoutTheirPath()
        {
            SaveSettings(SaveFileStorageType.JSON);
            string text = File.ReadAllText(path);

            GameSettings loaded = GameSettings.Load(path, SaveFileStorageType.JSON);

            // The private field name in the text shows which member is written. The missing "Path"
            // key together with the last check shows that Load takes the path from its argument.
            Assert.Contains("\"_musicVolume\": 0.25", text);
            Assert.DoesNotContain("\"Path\"", text);
            Assert.Equal(0.25f, loaded.MusicVolume);
            Assert.Equal(75, loaded.MaxFPS);
            Assert.Equal(VideoScalingMode.PixelPrecise, loaded.ScalingMode);
            Assert.Equal(path, loaded.Path);
        }

        public class SecretSave : SaveFile<SecretSave>
        {
            /// <summary>
            /// This private field is marked only by fsProperty, so it is kept only if the
            /// serializer honours that attribute, in both storage types.
            /// </summary>
            [fsProperty] private int code;

            public int Code { get { return code; } set { code = value; } }
        }

        [Theory]
        [InlineData(SaveFileStorageType.JSON)]
        [InlineData(SaveFileStorageType.Binary)]
        public void PrivateFsPropertyMemberIsKeptAsTextAndAsBytes(SaveFileStorageType storageType)
        {
            SecretSave save = SecretSave.Create(path);
            save.StorageType = storageType;
            save.Code = 7;
            save.Save();

            Assert.Equal(7, SecretSave.Load(path, storageType).Code);
        }

        [Fact]
        public void UISettingsKeepTheirFsPropertyMemberAndTheirLoadoutsAutoProperties()
        {
            var settings = new GameUISettings
            {
                CampaignSelectionConfig = new CharacterSelectionConfig { CharacterIndex = 2, Difficulty = 40 },
                TeamSelectionIndeces = new[] { 1, 0, 1, 0 },
                Loadouts = new List<Loadout> { new Loadout { Name = "Mine", Items = new List<string> { "haste", "shield" } } }
            };

            // Serialize and Deserialize are paired directly here, so this checks only the text
            // form and not file storage.
            GameUISettings read = DataSerializer.Deserialize<GameUISettings>(DataSerializer.Serialize<GameUISettings>(settings, false));

            Assert.Equal(2, read.CampaignSelectionConfig.CharacterIndex);
            Assert.Equal(40, read.CampaignSelectionConfig.Difficulty);
            Assert.Equal(new[] { 1, 0, 1, 0 }, read.TeamSelectionIndeces);
            Assert.Equal("Mine", read.Loadouts[0].Name);
            Assert.Equal(new[] { "haste", "shield" }, read.Loadouts[0].Items);
        }
    }
}
