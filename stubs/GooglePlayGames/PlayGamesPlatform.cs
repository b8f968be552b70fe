// Stand-in for the Google Play Games plug-in (GooglePlayGames, .BasicApi, .BasicApi.SavedGame).
// Sign-in succeeds for the account that the host names and fails when none is named. Saved games
// are files in a cloud folder, one folder per account; scores and achievements are kept there too
// and their views print them. Callbacks come at once.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;
        private static string _account;
        private static string _cloudFolder = Path.Combine(Path.GetTempPath(), "cloud");
        private readonly LocalUser _user = new LocalUser();
        private readonly SavedGameClient _savedGame = new SavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null) _instance = new PlayGamesPlatform();
                return _instance;
            }
        }

        /// <summary>
        /// Host: the account that signs in (null: sign-in fails) and the cloud folder. The device
        /// starts signed out.
        /// </summary>
        public static void Configure(string account, string cloudFolder)
        {
            _account = account;
            _cloudFolder = cloudFolder;
            Instance.SignOut();
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance._savedGame.Enabled = configuration.SavedGamesEnabled;
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public ILocalUser localUser { get { return _user; } }
        public ISavedGameClient SavedGame { get { return _savedGame; } }

        internal static string AccountFolder
        {
            get { return Instance._user.authenticated ? Path.Combine(_cloudFolder, Instance._user.id) : null; }
        }

        public void SignOut()
        {
            _user.SignOut();
        }

        /// <summary>
        /// Keeps the best score per leaderboard.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = _user.authenticated;
            if (ok)
            {
                // Scores go to a tab-separated file in the account's cloud folder, and only a
                // higher score replaces the stored best, while the real plug-in submits the score
                // to the Play Games service.
                var scores = Read("scores.txt");
                if (!scores.TryGetValue(board, out var best) || long.Parse(best) < score)
                {
                    scores[board] = score.ToString();
                    Write("scores.txt", scores);
                }
            }
            if (callback != null) callback(ok);
        }

        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            bool ok = _user.authenticated;
            if (ok)
            {
                var achievements = Read("achievements.txt");
                achievements[achievementId] = "unlocked";
                Write("achievements.txt", achievements);
            }
            if (callback != null) callback(ok);
        }

        public void ShowLeaderboardUI()
        {
            // Prints the stored scores to the console instead of opening the Play Games
            // leaderboard view.
            Print("leaderboard", Read("scores.txt"));
        }

        public void ShowAchievementsUI()
        {
            Print("achievements", Read("achievements.txt"));
        }

        private static void Print(string view, Dictionary<string, string> entries)
        {
            Console.WriteLine("play games " + view + ":" + (entries.Count == 0 ? " none" : string.Empty));
            foreach (var pair in entries) Console.WriteLine("  " + pair.Key + " " + pair.Value);
        }

        private static Dictionary<string, string> Read(string file)
        {
            var entries = new Dictionary<string, string>();
            string path = AccountFolder == null ? null : Path.Combine(AccountFolder, file);
            if (path != null && File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var parts = line.Split('\t');
                    entries[parts[0]] = parts[1];
                }
            }
            return entries;
        }

        private static void Write(string file, Dictionary<string, string> entries)
        {
            Directory.CreateDirectory(AccountFolder);
            var lines = new List<string>();
            foreach (var pair in entries) lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(Path.Combine(AccountFolder, file), lines);
        }

        private class LocalUser : ILocalUser
        {
            public string id { get; private set; } = string.Empty;
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                // Sign-in takes no player input and succeeds exactly when the host named an
                // account, unlike the real plug-in, which may show the Google sign-in flow.
                authenticated = !string.IsNullOrEmpty(_account);
                id = authenticated ? _account : string.Empty;
                if (!authenticated) Console.WriteLine("play games: sign-in failed, no account on this device");
                callback(authenticated);
            }

            public void SignOut()
            {
                authenticated = false;
                id = string.Empty;
            }
        }

        private class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public string Path;
        }

        private class SavedGameClient : ISavedGameClient
        {
            public bool Enabled;

            public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
                ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            {
                // The data source and the conflict callback are ignored: the callback is never
                // called, so no conflict reaches the caller as it can with the real plug-in.
                if (!Enabled || AccountFolder == null)
                {
                    completedCallback(Enabled ? SavedGameRequestStatus.AuthenticationError : SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                Directory.CreateDirectory(AccountFolder);
                completedCallback(SavedGameRequestStatus.Success, new Metadata { Filename = filename, Path = System.IO.Path.Combine(AccountFolder, filename) });
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                string path = ((Metadata)metadata).Path;
                completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                // The metadata update is ignored and only the bytes are written, unlike the real
                // plug-in, which applies it to the saved game.
                File.WriteAllBytes(((Metadata)metadata).Path, updatedBinaryData);
                callback(SavedGameRequestStatus.Success, metadata);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork,
        ReadNetworkOnly
    }

    public class PlayGamesClientConfiguration
    {
        public bool SavedGamesEnabled { get; private set; }

        public class Builder
        {
            private bool _savedGames;

            public Builder EnableSavedGames()
            {
                _savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { SavedGamesEnabled = _savedGames };
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1,
        TimeoutError = -1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData);

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }
}
