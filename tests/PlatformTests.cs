/*
 * Each test gets a fresh temporary folder as XDG_DATA_HOME from the constructor, and Dispose puts
 * the previous value back and deletes the folder, so one test's saves are not seen by the next.
 * The PC test writes a save under the platform's save directory and deletes it. The Steam tests
 * set the licensed app id before building a platform or a SteamAPI, then call Update to let queued
 * work finish before reading results back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Chasm;
using Chasm.Platforms;
using Chasm.Platforms.Steam;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Platform services: saves on the PC platform, achievements through the Steam platform and
    /// leaderboard scores through SteamManager's SteamAPI, all over the Steamworks stand-in. They set the
    /// process's XDG_DATA_HOME and the stand-in's one client, so they run apart from other tests
    /// that touch the game's statics.
    /// </summary>
    [Collection("Chasm statics")]
    public class PlatformTests : IDisposable
    {
        readonly string m_storage;
        readonly string m_oldDataHome;

        public PlatformTests()
        {
            // A Guid in "N" form (32 hex digits, no dashes) makes the folder name unique, and
            // xUnit builds a new instance for every fact, so each test has its own folder.
            m_storage = Path.Combine(Path.GetTempPath(), "chasm-platform-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_storage);
            // The old value may be null; Dispose passes it back unchanged, and setting a variable
            // to null removes it again.
            m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_storage);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
            // Deleted recursively, since the platform creates its save directory and files inside.
            Directory.Delete(m_storage, true);
        }

        [Fact]
        public void PCPlatformSavesAndDeletesAFile()
        {
            PCPlatform platform = new PCPlatform();
            Assert.True(platform.Initialize(null));
            // Initialize must have put the save directory under the temporary XDG_DATA_HOME, not
            // under the user's real data folder.
            Assert.StartsWith(m_storage, platform.ChasmUserSaveDir);

            string path = Path.Combine(platform.ChasmUserSaveDir, "slot0.sav");
            byte[] data = { 1, 2, 3, 4 };
            Assert.True(platform.WriteSave(path, new MemoryStream(data)));
            Assert.Equal(data, File.ReadAllBytes(path));

            platform.DeleteSaveFile(path);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void SteamPlatformUnlocksAnAchievementAndReadsItBack()
        {
            // The app id must be nonzero before Initialize; with 0 the next test expects
            // Initialize to throw.
            Steamworks.SteamApps.LicensedAppId = 1;
            SteamPlatform platform = new SteamPlatform();
            Assert.True(platform.Initialize(null));
            Achievement achievement = new Achievement { Id = "ACH_PLATFORM_TEST" };
            Assert.False(platform.IsAchievementUnlocked(achievement));

            platform.UnlockAchievement(achievement);
            // The unlock is read back only after one Update has run.
            platform.Update();

            Assert.True(platform.IsAchievementUnlocked(achievement));
            platform.OnApplicationQuit();
        }

        [Fact]
        public void SteamPlatformDoesNotStartWithoutALicence()
        {
            Steamworks.SteamApps.LicensedAppId = 0;
            // Assert.Throws passes only for the exact type Exception, not for a subclass of it.
            Assert.Throws<Exception>(delegate { new SteamPlatform().Initialize(null); });
        }

        [Fact]
        public void LeaderboardScoreIsWrittenAndReadBack()
        {
            Steamworks.SteamApps.LicensedAppId = 1;
            SteamManager.SteamAPI api = new SteamManager.SteamAPI();
            Assert.True(api.Intialize());

            api.WriteHardcoreLeader(1234, "Hardcore");
            api.Update();
            List<SteamManager.LeaderEntry> entries = null;
            // GetLeaderBoard answers through its callback, not a return value, so entries stays
            // null until an Update delivers the list; two Updates run before the check.
            api.GetLeaderBoard(delegate(List<SteamManager.LeaderEntry> list) { entries = list; }, "Hardcore");
            api.Update();
            api.Update();

            Assert.NotNull(entries);
            SteamManager.LeaderEntry entry = Assert.Single(entries);
            Assert.Equal(1234, entry.Score);
            // With a single score written to the board, that score holds rank 1.
            Assert.Equal(1, entry.Rank);
            api.OnApplicationQuit();
        }
    }
}
