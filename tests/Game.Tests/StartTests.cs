using System.IO;
using game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void ManagersComeUpAndSaveFilesRoundTrip()
        {
            string dataPath = World.Start();

            // The joined log is the failure message, so a missing manager shows why it is missing.
            Assert.True(Object.FindObjectOfType<ProfileManager>(), string.Join("\n", World.Log));
            Assert.True(Object.FindObjectOfType<CSoundManager>(), string.Join("\n", World.Log));
            Assert.NotNull(Object.FindObjectOfType<game.SceneManager>());
            Assert.True(CScreenResolutionController.Instance);
            Assert.NotNull(AwardController.Instance);
            Assert.NotNull(CSoundManager.GetSoundManagerConfig().ButtonClickClip);
            Assert.True(GameController.IsTypeActive(BUILDS_TYPE.PELLANO));
            Assert.Equal("Level 7", TextReplaceController.GetTextWithParameter("Level", 7));

            ProfileManager.SetString("last_player_name", "Anna");
            string prefsFile = Path.Combine(dataPath, "common_settings.xml");
            // The name is not in the file as plain text, yet LoadFromFile reads it back.
            Assert.DoesNotContain("Anna", File.ReadAllText(prefsFile));
            var prefs = XmlConfigHandler.LoadFromFile<XmlSerializableDictionary<string, string>>("common_settings", out var result);
            // The settings load reports SUCCESS, while a profile load reports OK.
            Assert.Equal(READ_PROFILE_RESULT.SUCCESS, result);
            Assert.Equal("Anna", prefs["last_player_name"]);

            var profile = new CUserProfile { User_name = "Anna", Difficulty = DIFFICULTY_NAMES.HARD };
            profile.SetProperty("UpgradeMoney", 40);
            XmlConfigHandler.SaveToFile("Anna", profile);
            var read = XmlConfigHandler.LoadFromFile<CUserProfile>("Anna", out result);
            Assert.Equal(READ_PROFILE_RESULT.OK, result);
            Assert.Equal(DIFFICULTY_NAMES.HARD, read.Difficulty);
            Assert.Equal(40, read.GetProperty("UpgradeMoney"));

            string profileFile = Path.Combine(dataPath, "Anna.xml");
            byte[] bytes = File.ReadAllBytes(profileFile);
            // One byte in the middle is flipped by XOR 0x55. The load then returns null and
            // reports a hash mismatch.
            bytes[bytes.Length / 2] ^= 0x55;
            File.WriteAllBytes(profileFile, bytes);
            Assert.Null(XmlConfigHandler.LoadFromFile<CUserProfile>("Anna", out result));
            Assert.Equal(READ_PROFILE_RESULT.HASH_DOES_NOT_MATCH, result);
            // A name with no file reports FILE_NOT_FOUND.
            XmlConfigHandler.LoadFromFile<CUserProfile>("Ben", out result);
            Assert.Equal(READ_PROFILE_RESULT.FILE_NOT_FOUND, result);
        }
    }
}
