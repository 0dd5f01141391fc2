/*
 * Declares the platform layer that provides paths, configuration, achievements, language, save
 * storage, cloud slots and exception handling. Save storage is a mount that is opened, optionally
 * for writing, and then closed. Cloud calls report their outcome as a CloudStorageResult.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Chasm.Platforms
{
    /// <summary>
    /// Returns the result of a cloud save request
    /// </summary>
    public enum CloudStorageResult
    {
        /// <summary>
        /// Unknown is zero, so an unset result reads as Unknown rather than Success.
        /// </summary>
        Unknown,
        NotOnline,
        Error,
        Success,
        NotFound
    }

    public interface IPlatform
    {
        string ChasmDefaultSettingsPath { get; }
        string ChasmUserDir { get; }
        string ChasmUserSettingsPath { get; }
        string ChasmUserSaveDir { get; }
        string ChasmUserInfoPath { get; }
        void LoadConfiguration();
        void OnApplicationQuit();
        void Update();
        bool Initialized { get; }
        /// <summary>
        /// Takes the game's GraphicsDeviceManager and returns whether setup succeeded.
        /// </summary>
        bool Initialize(GraphicsDeviceManager graphics);
        bool RemoteAchievements { get; }
        bool IsAchievementUnlocked(Achievement achievement);
        void UnlockAchievement(Achievement achievement);
        string GetLanguage { get; }
        void UserInfoCustomLoad(UserInfo userInfo, BinaryReader reader);
        void UserInfoCustomSave(UserInfo userInfo, BinaryWriter writer);
        /// <summary>
        /// The write flag defaults to false, so a plain call does not request write access; the
        /// call returns a string.
        /// </summary>
        string OpenSaveMount(bool write = false);
        void CloseSaveMount();
        bool WriteSave(string path, MemoryStream stream);
        void DeleteSaveFile(string filename);
        void UnhandledException(Exception e);
        bool CloudAvailable { get; }
        CloudData GetCloudSaveSlotData();
        CloudStorageResult SetCloudSaveSlotData(MemoryStream worldData, MemoryStream userData);
    }
}
