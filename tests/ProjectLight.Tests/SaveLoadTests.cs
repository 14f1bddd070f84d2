/*
 * Round-trips game and settings data through SaveLoad and checks the defaults it writes when files
 * are missing and the rejection of a settings file of the wrong type.
 * MissingFilesAreMadeWithDefaults relies on no slot 0 or settings file being present when it
 * starts.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Calsavia.ProjectLight.Serializable;
using Xunit;

namespace ProjectLight.Tests
{
    public class SaveLoadTests : GameTest
    {
        [Fact]
        public void GameAndSettingsComeBackAsSaved()
        {
            SaveLoad.SAVEGAME(new GameSaveData { m_CurrentCheckpoint = 2, m_HighestCheckpoint = 3, m_SoulsObtained = 1 }, 1);
            SaveLoad.SAVESETTINGS(new SettingsSaveData { m_CurrentSaveFile = 1, m_MusicVolume = 0.25f, m_Quality = 2, m_Fullscreen = false });

            GameSaveData game = SaveLoad.LOADGAME(1);
            SettingsSaveData settings = SaveLoad.LOADSETTINGS();

            Assert.Equal((2, 3, 1), (game.m_CurrentCheckpoint, game.m_HighestCheckpoint, game.m_SoulsObtained));
            // Fields left unset come back at their defaults: sound volume 1 and resolution -1.
            Assert.Equal((1, 0.25f, 1f, 2, -1, false),
                (settings.m_CurrentSaveFile, settings.m_MusicVolume, settings.m_SoundVolume, settings.m_Quality, settings.m_Resolution, settings.m_Fullscreen));
            Assert.True(SaveLoad.SAVEEXISTS(1));
            // Saving slot 1 does not create slot 2.
            Assert.False(SaveLoad.SAVEEXISTS(2));
        }

        [Fact]
        public void MissingFilesAreMadeWithDefaults()
        {
            // Loading from absent files writes default files, which SAVEEXISTS then finds for both
            // slot 0 and the settings file.
            GameSaveData game = SaveLoad.LOADGAME(0);
            SettingsSaveData settings = SaveLoad.LOADSETTINGS();

            Assert.Equal((0, 0, 0), (game.m_CurrentCheckpoint, game.m_HighestCheckpoint, game.m_SoulsObtained));
            // Fresh settings report no current save file and no chosen resolution.
            Assert.False(settings.HasSaveFile());
            Assert.False(settings.HasSetResolution());
            Assert.True(SaveLoad.SAVEEXISTS(0));
            Assert.True(SaveLoad.SAVEEXISTS("ProjectLight.LightConfig"));
        }

        [Fact]
        public void BinderRefusesWhatIsNotASave()
        {
            // A BinaryFormatter file holding a List<int> is written where the settings file goes,
            // so loading must refuse that type with a SerializationException instead of returning
            // it.
            using (Stream stream = File.Create("ProjectLight.LightConfig"))
            {
                new BinaryFormatter().Serialize(stream, new System.Collections.Generic.List<int> { 1 });
            }

            Assert.Throws<SerializationException>(() => SaveLoad.LOADSETTINGS());
        }
    }
}
