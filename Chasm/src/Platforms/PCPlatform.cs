/*
 * Provides desktop platform services. Initialize resolves the config and save paths under the
 * storage root and creates the folders it needs; the path getters are null until it runs. Saves
 * are written straight to disk, and achievement states go into the user info stream in matching
 * save and load orders. Crashes are written to a log file and reported. Cloud storage reports
 * itself unavailable, and its calls throw NotSupportedException. The virtual members let a
 * subclass replace path setup, achievements and updates.
 */
using System;
using System.IO;
using Chasm.Platforms.Steam;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Chasm.Gameplay;
using Chasm.Reporting;
using Chasm.Util;
using welsalor.common;

namespace Chasm.Platforms {
	public class PCPlatform : IPlatform {
		#region IPlatform implementation

		protected string _chasmDefaultSettingsPath;
		protected string _chasmUserDir;
		protected string _chasmUserSettingsPath;
		protected string _chasmUserSaveDir;
		protected string _chasmUserInfoPath;

		public virtual String ChasmDefaultSettingsPath {
			get {
				return _chasmDefaultSettingsPath;
			}
		}

		public virtual String ChasmUserDir {
			get {
				return _chasmUserDir;
			}
		}

		public virtual String ChasmUserSettingsPath {
			get {
				return _chasmUserSettingsPath;
			}
		}

		public virtual String ChasmUserSaveDir {
			get {
				return _chasmUserSaveDir;
			}
		}

		public String ChasmUserInfoPath {
			get {
				return _chasmUserInfoPath;
			}
		}

		public virtual bool Initialize(GraphicsDeviceManager graphics) {
			// The default config sits in the application directory, while the user config and
			// saves go under the storage root.
			string defaultConfigPath = Path.Combine(Utility.GetDirectory(), "config.ini");
			_chasmDefaultSettingsPath = defaultConfigPath;
			string baseDir = Path.Combine(Utility.GetStorageRoot(), "Chasm");
			if(!Directory.Exists(baseDir)) {
				Directory.CreateDirectory(baseDir);
			}
			_chasmUserDir = baseDir;
			string userConfigPath = Path.Combine(_chasmUserDir, "config.ini");
			_chasmUserSettingsPath = userConfigPath;
			string savepath = Path.Combine(_chasmUserDir, "Saves");
			if(!Directory.Exists(savepath)) {
				Directory.CreateDirectory(savepath);
			}
			_chasmUserSaveDir = savepath;
			_chasmUserInfoPath = Path.Combine(_chasmUserSaveDir, "UserInfo.cfg");
			return true;
		}

		public void LoadConfiguration()
		{
			if(ConfigReader.ReadBoolean("Log"))
			{
				ChasmGame.Consoled.LogShadowFilePath = Path.Combine(Utility.GetStorageRoot(), "Chasm", "Log.txt");
				ChasmGame.Consoled.EnableShadowLog();
			}
			// Redirects all later Console output into the in-game console.
			Console.SetOut(new TextBoxOutputter(ChasmGame.Consoled));
			GlobalShare.EnableTeleport = ConfigReader.ReadBoolean("EnableTeleport");
		}

		public virtual void OnApplicationQuit() {

		}

		public virtual void Update() {
		}

		public virtual bool Initialized {
			get {
				return true;
			}
		}

		public virtual bool RemoteAchievements {
			get {
				return false;
			}
		}

		public virtual bool IsAchievementUnlocked(Achievement achievement) {
			return false;
		}

		public virtual void UnlockAchievement(Achievement ach) {
			// Without a remote service, unlocking only shows a message in the world.
			GlobalShare.World.MessageDisplay.AddAcheivementMessage(ach);
		}

		public virtual string GetLanguage {
			get {
				return "English";
			}
		}

		public virtual void UserInfoCustomSave(UserInfo userinfo, System.IO.BinaryWriter writer)
		{
			// Layout: an Int32 count, then an id string and a bool for each achievement.
			// UserInfoCustomLoad reads this same order.
			writer.Write(userinfo.Achievements.Count);
			foreach(var ach in userinfo.Achievements.Values)
			{
				writer.Write(ach.Id);
				writer.Write(ach.IsUnlocked);
			}
			if(!String.IsNullOrEmpty(userinfo.Email))
			{
				// Saving also recomputes the backer tier from the email as a side effect.
				userinfo.BackerTeir = Database.ValidateEmail(userinfo.Email);
			}
		}
		public string OpenSaveMount(bool write) {
			return "";
		}
		public void CloseSaveMount() {
		}
		public virtual bool WriteSave(string filename, System.IO.MemoryStream stream) {
			// FileMode.Create truncates any existing file. ToArray copies the whole stream
			// whatever its Position is.
			using (FileStream saveFile = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
				byte[] data = stream.ToArray();
				saveFile.Write(data, 0, data.Length);
				saveFile.Close();
			}
			return true;
		}
		public void DeleteSaveFile(string filename) {
			if(File.Exists(filename))
				File.Delete(filename);
		}

		public virtual void UnhandledException(Exception e) {
			if (e != null) {
				string storagePath = welsalor.common.Utility.GetStorageRoot();
				storagePath = Path.Combine(storagePath, "Chasm");
				if (!Directory.Exists(storagePath)) {
					Directory.CreateDirectory(storagePath);
				}
				storagePath = Path.Combine(storagePath, "crashlog.txt");
				// Each crash overwrites the previous log.
				File.WriteAllText(storagePath, e.ToString());
                NetSystem.ReportError(e, false);
			}
		}
		public bool CloudAvailable{ get { return false; }}
		public CloudData GetCloudSaveSlotData(){throw new NotSupportedException();}
		public CloudStorageResult SetCloudSaveSlotData(MemoryStream worldData, MemoryStream userData){throw new NotSupportedException();}

		public virtual void UserInfoCustomLoad(UserInfo userinfo, System.IO.BinaryReader reader)
		{
			var achievementCount = reader.ReadInt32();
			for(var i = 0; i < achievementCount; i++)
			{
				var name = reader.ReadString();
				var unlocked = reader.ReadBoolean();
				var ach = userinfo.GetAcheivement(name);
				// An unknown name gives Achievement.Empty and is skipped. Both fields were already
				// read, so the stream stays aligned.
				if(!ach.Equals(Achievement.Empty))
				{
					ach.IsUnlocked = unlocked;
					userinfo.Achievements[ach.Id] = ach;
				}
			}
		}
		#endregion
	}
}
