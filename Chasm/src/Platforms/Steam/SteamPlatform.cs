/*
 * Adds Steam to the desktop platform. Initialize checks the assembly, stores the static
 * m_instance, starts the Steam API and registers the stats callbacks. It then builds a save folder
 * from the Steam user id. The static members Initialized and StatsAndAchievements read through
 * m_instance, so Initialize must run first. Each frame, Update flushes pending stat stores before
 * running the Steam callbacks. Achievement unlocks go to Steam instead of a local message, and
 * quitting shuts the API down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using System.Text;
using Chasm.Reporting;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Reflection;
using System.Security;
using Chasm.Util;
using welsalor.common;

namespace Chasm.Platforms.Steam
{
	public class SteamPlatform : PCPlatform
	{
		public override bool Initialize(GraphicsDeviceManager graphics)
		{
			string defaultConfigPath = System.IO.Path.Combine(Utility.GetDirectory(), "config.ini");
			_chasmDefaultSettingsPath = defaultConfigPath;
			string baseDir = System.IO.Path.Combine(Utility.GetStorageRoot(), "Chasm");
			if(!System.IO.Directory.Exists(baseDir)) {
				System.IO.Directory.CreateDirectory(baseDir);
			}
			_chasmUserDir = baseDir;
			string userConfigPath = System.IO.Path.Combine(_chasmUserDir, "config.ini");
			_chasmUserSettingsPath = userConfigPath;

			// Packsize.Test checks that struct packing matches this Steamworks.NET build.
			if( Packsize.Test() == false )
			{
				throw new Exception( "STEAM:You're using the wrong Steamworks.NET Assembly for this platform!" );
			}
			
			// Store off our instance 
			m_instance = this;
			
			// This object is created before SteamAPI.Init. Its OnEnable checks Initialized, which
			// reads m_instance, so the instance must already be stored.
			_mStatsAndAchievements = new SteamStatsAndAchievements();
			_mBInitialized = SteamAPI.Init();
			if ( _mBInitialized == false ) {
				throw new Exception( "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information." );
			}

			Console.WriteLine("CurrentGameLanguage: "+SteamApps.GetCurrentGameLanguage());
			Console.WriteLine("PersonaName: "+SteamFriends.GetPersonaName());
			string path;
			uint ui = SteamApps.GetAppInstallDir(SteamUtils.GetAppID(), out path, 260);
			Console.WriteLine("AppInstallDir: "+ui +" "+path);

			// Cache the GameID for use in the Callbacks
			_mStatsAndAchievements.OnEnable();
			
			// The user id is read after Init, so it is the Steam ID and not the debug fallback.
			// Underscores are trimmed from its ends, and a trailing slash is added.
			string savepath = System.IO.Path.Combine(_chasmUserDir, string.Format("{0}", UserId).Trim(new char[]{'_'}))+"/";
			if(!System.IO.Directory.Exists(savepath)) {
				System.IO.Directory.CreateDirectory(savepath);
			}
			_chasmUserSaveDir = savepath;
			_chasmUserInfoPath = System.IO.Path.Combine(_chasmUserSaveDir, "UserInfo.cfg");
			return true;
		}

		public override void UnlockAchievement(Achievement ach)
		{
			// Only marks the achievement. The stats are stored on a later Update.
			StatsAndAchievements.SetAcheivement(ach.Id);
		}

		public void Save()
		{
			
		}

		private string _id;
		/// <summary>
		/// The first result is cached, so a value of "debug" read before initialization stays for
		/// the whole session.
		/// </summary>
		public String UserId {
			get {
				if(_id == null)
				{
					if(Initialized) {
						_id = SteamUser.GetSteamID ().ToString ();
					} else {
						_id = "debug";
					}
				}
				return _id;
			}
		}

		private void OnEnable() {
			if (SteamPlatform.m_instance == null) {
				SteamPlatform.m_instance = this;
			}
			
			if ( _mBInitialized == false ) {
				return;
			}
			
			if ( _mSteamAPIWarningMessageHook == null ) {
				// Set up our callback to recieve warning messages from Steam.
				// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
				_mSteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t( SteamAPIDebugTextHook );
				// The delegate is held in a field so it stays alive while native code holds the
				// hook, and it is registered only once.
				SteamClient.SetWarningMessageHook( _mSteamAPIWarningMessageHook );
			}
		}
		
		public override void OnApplicationQuit()
		{
			if ( _mBInitialized == false ) {
				return;
			}

			// Shutdown the SteamAPI
			SteamAPI.Shutdown();
		}

		public override void Update()
		{
			if ( _mBInitialized == false ) {
				return;
			}
			
			// Pending stores are sent first, so their results can arrive through RunCallbacks.
			_mStatsAndAchievements.Update();
			
			// Run Steam client callbacks
			SteamAPI.RunCallbacks();
		}

		public void ResetStats()
		{
			// Passing true resets achievements as well as stats.
			SteamUserStats.ResetAllStats(true);
		}

		public override bool Initialized {
			get {
				// Throws if no instance has been stored yet.
				return SteamPlatform.m_instance._mBInitialized;
			}
		}

		public override bool RemoteAchievements {
			get {
				return true;
			}
		}

		public override string GetLanguage
		{
			get
			{
				return SteamApps.GetCurrentGameLanguage();
			}
		}

		public override bool IsAchievementUnlocked(Achievement achievement)
		{
			Achievement_t ach = StatsAndAchievements.GetAchievment(achievement.Id);
			// If the lookup fails, a default struct comes back, so this reports false.
			return ach.m_bAchieved;
		}

		// Purpose: Displays a message when Steam has emitted a warning
		//-----------------------------------------------------------------------------
		private static void SteamAPIDebugTextHook( int nSeverity, StringBuilder pchDebugText )
		{
			Console.WriteLine(pchDebugText);
		}

		public static SteamStatsAndAchievements StatsAndAchievements {
			get {
				return SteamPlatform.m_instance._mStatsAndAchievements;
			}
		}

		public static SteamPlatform m_instance;
		SteamStatsAndAchievements _mStatsAndAchievements;
		SteamAPIWarningMessageHook_t _mSteamAPIWarningMessageHook;
		bool _mBInitialized;
	}
}
