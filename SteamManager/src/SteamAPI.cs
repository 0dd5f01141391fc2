using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Steamworks;
using Color = Microsoft.Xna.Framework.Color;

namespace SteamManager
{
	//-----------------------------------------------------------------------------
	// Purpose: Steamworks API wrapper
	//-----------------------------------------------------------------------------
	public class SteamAPI
	{
		private static SteamAPI m_instance;
		public SteamStatsAndAchievements m_StatsAndAchievements;
		private bool m_bInitialized = false;
		SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
		private string _id = null;
		private Action<List<LeaderEntry>> _leaderboardCallback = null;
		

		//-----------------------------------------------------------------------------
		// Purpose: Get the current SteamStatsAndAchievements instance
		//-----------------------------------------------------------------------------
		public static SteamStatsAndAchievements StatsAndAchievements { get { return m_instance.m_StatsAndAchievements; } }

		//-----------------------------------------------------------------------------
		// Purpose: Get whether the API is currently initialized
		//-----------------------------------------------------------------------------
		public static bool Initialized { get { return m_instance.m_bInitialized; } }


		//-----------------------------------------------------------------------------
		// Purpose: Simple passthrough for debug messages from Steam
		// Input  : nSeverity - The severity of the message
		//			pchDebugText - The message
		//-----------------------------------------------------------------------------
		static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
		{
			Console.WriteLine(pchDebugText);
		}

		public string UserId
		{
			get
			{
				// The result is cached on the first read. If that read happens before Steam
				// initializes, the result stays "debug" for the rest of the run.
				if (_id == null)
				{
					if (Initialized)
						_id = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
					else
					{
						_id = "debug";
					}
				}
				
				return _id;
			}
		}

		List<LeaderEntry> leaderEntries = new List<LeaderEntry>();
		CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
		
		public SteamAPI()
		{

			// The CallResults are kept in fields so that each stays registered until its pending
			// call returns.
			m_findLeaderBoard = CallResult<LeaderboardFindResult_t>.Create(LeaderBoardCallResult);
			m_findLeaderBoard_GetScores = CallResult<LeaderboardFindResult_t>.Create(LeaderBoardGetScores);

			LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
		}



		//-----------------------------------------------------------------------------
		// Purpose: Game initialization on program start
		//-----------------------------------------------------------------------------
		public bool Intialize()
		{
			if (!Packsize.Test())
			{
				Console.WriteLine("You're using the wrong Steamworks.NET Assembly for this platform!");
				return false;
			}

			// m_instance is set before SteamAPI.Init, so Initialized can be read even if Init
			// fails below.
			m_instance = this;
			m_StatsAndAchievements = new SteamStatsAndAchievements();

			// Initialize SteamAPI, if this fails we bail out since we depend on Steam for lots of stuff.
			// You don't necessarily have to though if you write your code to check whether all the Steam
			// interfaces are NULL before using them and provide alternate paths when they are unavailable.
			//
			// This will also load the in-game steam overlay dll into your process.  That dll is normally
			// injected by steam when it launches games, but by calling this you cause it to always load,
			// even when not launched via steam.

			m_bInitialized = Steamworks.SteamAPI.Init();

			if (!m_bInitialized)
			{
				Console.WriteLine("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
				return false;
			}

			if(!SteamUser.BLoggedOn())
			{
				Console.WriteLine("[Steamworks.NET] Steam user must be logged in to play this game (SteamUser()->BLoggedOn() returned false).", this);
				return false;
			}
			
			Console.WriteLine("CurrentGameLanguage: " + SteamApps.GetCurrentGameLanguage());
			Console.WriteLine("PersonaName: " + SteamFriends.GetPersonaName());

			string installFolder;
			uint length = SteamApps.GetAppInstallDir(SteamUtils.GetAppID(), out installFolder, 260);
			Console.WriteLine("AppInstallDir: " + length + " " + installFolder);
			// Runs last because it checks SteamAPI.Initialized, which is true only after Init
			// succeeded.
			m_StatsAndAchievements.OnEnable();
			return true;
		}

		public void WriteHardcoreLeader(int score, string boardname)
		{
			// The score is read only when the board lookup returns. A second call before then
			// changes the value that gets uploaded.
			hardCoreScore = score;
			SteamAPICall_t handle = SteamUserStats.FindLeaderboard(boardname);
			m_findLeaderBoard.Set(handle);
		}

		public void GetLeaderBoard(Action<List<LeaderEntry>> callback, string boardname)
		{
			_leaderboardCallback = callback;
			SteamAPICall_t handle = SteamUserStats.FindLeaderboard(boardname);
			m_findLeaderBoard_GetScores.Set(handle);
		}

		protected CallResult<LeaderboardFindResult_t> m_findLeaderBoard;
		private int hardCoreScore;
		protected CallResult<LeaderboardFindResult_t> m_findLeaderBoard_GetScores;

		void LeaderBoardCallResult(LeaderboardFindResult_t steamApiCallT, bool ioIssue)
		{
			if (steamApiCallT.m_bLeaderboardFound != 0)
				SteamUserStats.UploadLeaderboardScore(steamApiCallT.m_hSteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, hardCoreScore, new int[0], 0);
		}

		void LeaderBoardGetScores(LeaderboardFindResult_t param, bool biofailure)
		{
			if (param.m_bLeaderboardFound != 0)
			{
				// Requests global ranks 1 to 50 inclusive, so there are at most 50 entries.
				SteamAPICall_t hscores = SteamUserStats.DownloadLeaderboardEntries(param.m_hSteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 50);

				LeaderboardScoresDownloaded.Set(hscores);
			}
		}



		
		void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t param, bool biofailure)
		{
			// The same list is cleared and refilled on every download. A caller that keeps the
			// reference will see the next download's contents.
			leaderEntries.Clear();

			if (_leaderboardCallback != null)
			{
				for (int i = 0; i < param.m_cEntryCount; i++)
				{
					LeaderboardEntry_t lEntry;
					bool ret = SteamUserStats.GetDownloadedLeaderboardEntry(param.m_hSteamLeaderboardEntries, i, out lEntry, null, 0);
					var userid = new CSteamID(lEntry.m_steamIDUser.m_SteamID);

					var entry = new LeaderEntry
					{
						User = lEntry.m_steamIDUser.m_SteamID,
						Name = SteamFriends.GetFriendPersonaName(userid),
						Rank = lEntry.m_nGlobalRank,
						Score = lEntry.m_nScore,
					};
					
					leaderEntries.Add(entry);

					int avatarHandle = SteamFriends.GetMediumFriendAvatar(userid);
					
					// A medium avatar is 64 x 64 pixels with 4 bytes each, so the buffer is 16384
					// bytes.
					entry.RGBA = new byte[64 * 64 * 4];
					// The entry is already in the list, so filling its buffer here also updates
					// what the callback receives.
					ret = SteamUtils.GetImageRGBA(avatarHandle, entry.RGBA, entry.RGBA.Length);
				}

				_leaderboardCallback(leaderEntries);
			}
		}


		public void Save()
		{
		}

		//-----------------------------------------------------------------------------
		// Purpose: Registers this instance and hooks up Steam warning messages.
		//-----------------------------------------------------------------------------
		private void OnEnable()
		{
			if (m_instance == null)
			{
				m_instance = this;
			}

			if (!m_bInitialized)
				return;
			
			// The delegate is held in a field so it is not garbage-collected while native Steam
			// code still calls it.
			if (m_SteamAPIWarningMessageHook == null)
			{
				// Set up our callback to recieve warning messages from Steam.
				// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
				m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
				SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
			}
		}

		//-----------------------------------------------------------------------------
		// Purpose: Called at program shutdown.
		//-----------------------------------------------------------------------------
		public void OnApplicationQuit()
		{
			// Shutdown runs only if Init succeeded.
			if (!m_bInitialized)
				return;

			// Shutdown steam api
			Steamworks.SteamAPI.Shutdown();
		}

		//-----------------------------------------------------------------------------
		// Purpose: Called once per frame.
		//-----------------------------------------------------------------------------
		public void Update()
		{
			if (!m_bInitialized)
				return;

			// Pending stats are stored first. RunCallbacks then dispatches every result that has
			// arrived, including leaderboard results.
			m_StatsAndAchievements.Update();
			Steamworks.SteamAPI.RunCallbacks();
		}
	}
}
