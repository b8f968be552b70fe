/*
 * Wraps static Google Play Games calls for sign-in, sign-out, leaderboard scores, achievements and
 * their built-in screens. Login initializes the platform on first use, with saved games enabled,
 * and records the persisted AutoLogin choice. It then routes the sign-in result through
 * Authenticated to the public OnAuthenticated callback, either at once when already signed in or
 * later from the platform. LogOut clears the choice and signs out only when a user is signed in.
 * Reporting and view calls do nothing unless the local user is authenticated.
 */
using UnityEngine;
using System;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

#region Google Play Services Code
namespace Ixrito.GPG
{
    public class GPGInterface
    {
        /// <summary>
        /// Raised with the sign-in result from Authenticated; when null, nobody is notified.
        /// </summary>
        public static System.Action<bool> OnAuthenticated = null;
        private static Action<bool> onAuthenticatedSignIn = null;
        private static Action<bool> onAuthenticatedWithUI = null;

        private enum STATE
        {
            LIMBO,
            INITIALIZED
        }
        /// <summary>
        /// Only records whether Init has run, so Login can initialize lazily once; calling
        /// Initialize directly runs Init again regardless of this value.
        /// </summary>
        private static STATE _state = STATE.LIMBO;

        /// <summary>
        /// Stored in PlayerPrefs as 1 or 0; a missing key or any stored value other than 1 reads as
        /// false, so the choice survives restarts.
        /// </summary>
        public static bool AutoLogin 
        { 
            get 
            { 
                return PlayerPrefs.GetInt("ZF_GPG_AUTO_LOGIN", 0) == 1;
            }
            set
            {
                PlayerPrefs.SetInt("ZF_GPG_AUTO_LOGIN", value ? 1:0);
            }
        }

        public static void Initialize()
        {
            Init();
            _state = STATE.INITIALIZED;
        }

        /// <summary>
        /// AutoLogin is set before the attempt, so it stays true even if sign-in fails; an already
        /// signed-in user gets OnAuthenticated(true) synchronously, otherwise the result arrives
        /// later through the platform callback.
        /// </summary>
        public static void Login()
        {
            if (_state == STATE.LIMBO)
            {
                Initialize();
            }
            AutoLogin = true;
            if (IsAuthenticated())
            {
                Authenticated(true);
            }
            else
            {
                Authenticate();
            }
        }

        public static void LogOut()
        {
            AutoLogin = false;
            if (IsAuthenticated())
            {
                SignOut();
            }
        }

        private static void Authenticated(bool success)
        {
            if(OnAuthenticated != null)
            {
                OnAuthenticated(success);
            }
        }

        #region Achievments
        /// <summary>
        /// When no user is signed in, the score is dropped without any retry or queue.
        /// </summary>
        public static void ReportScore(long score)
        {
            if ( PlayGamesPlatform.Instance.localUser.authenticated )
            {
		        PlayGamesPlatform.Instance.ReportScore(score, "YOUR_LEADERBOARD_ID", ScoreReported);
            }
	    }

        public static void ReportAchievement(string achievement)
        {
            if ( PlayGamesPlatform.Instance.localUser.authenticated )
            {
			    // The null callback means the unlock result is never observed.
			    PlayGamesPlatform.Instance.UnlockAchievement(achievement, null);
            }
	    }

        private static void ScoreReported(bool success)
        {
        }
        #endregion

        #region Google Sign In
        /// <summary>
        /// Saved games must be enabled here for the SavedGame calls made by GPGSync; the instance
        /// is configured before Activate makes it the active social platform.
        /// </summary>
        private static void Init()
        {
            GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
        }

        private static void Authenticate()
        {
            PlayGamesPlatform.Instance.localUser.Authenticate(Authenticated);
        }

        /// <summary>
        /// Also checked by GPGSync before it opens the cloud save.
        /// </summary>
        public static bool IsAuthenticated()
        {
            return PlayGamesPlatform.Instance.localUser.authenticated;
        }

        private static void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
        }
         #endregion

        #region Views
        public static void ShowAchievements()
        {
            if (IsAuthenticated())
            {
                PlayGamesPlatform.Instance.ShowAchievementsUI();
            }
        }

        public static void ShowLeaderboards()
        {
            if (IsAuthenticated())
            {
                PlayGamesPlatform.Instance.ShowLeaderboardUI();
            }
        }
        #endregion
    }
}
#endregion
