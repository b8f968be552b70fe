/*
 * These tests check the cloud-save rules by driving a GPGSyncPersistence component against a fresh
 * device folder and a cloud folder configured for the account "alice". Each sync test does the
 * same steps. It builds a local TankBreakerSyncData with Save and may write cloud bytes to
 * CloudFile. It then calls Sync, which runs engine frames and requires OnSyncDone to have fired.
 * Last, it checks the local object, the cloud file and the three flags the event passed. xUnit
 * creates a new instance for every test, so each constructor's set-up runs once per test.
 */
using System;
using System.IO;
using GooglePlayGames;
using Ixrito.GPG;
using TankBreaker;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The cloud-save rules of GPGSync, run through GPGSyncPersistence and the cloud folder.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// Each instance gets its own temporary cloud root, so no test sees a file left by another.
        /// </summary>
        private readonly string _cloud = Directory.CreateTempSubdirectory("cloud").FullName;
        /// <summary>
        /// These are filled only by the OnSyncDone handler, in the order the event passes them.
        /// _done stays false if the event never fires.
        /// </summary>
        private bool _reset, _save, _newer, _done;

        public SyncTests()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("device").FullName;
            // The account name given here is also the folder name that CloudFile uses under
            // _cloud.
            PlayGamesPlatform.Configure("alice", _cloud);
            Engine.Start(0, scene => { });
            // Every sync test starts signed in. The signed-out test calls LogOut itself before
            // syncing.
            GPGInterface.Login();
        }

        private string CloudFile { get { return Path.Combine(_cloud, "alice", "persistent.bin"); } }

        /// <summary>
        /// SetToDefault runs first, so every field other than the three set here keeps its default
        /// value.
        /// </summary>
        private static TankBreakerSyncData Save(string googleId, int saveTag, int blocks, int highScore)
        {
            var data = new TankBreakerSyncData();
            data.SetToDefault(googleId);
            data.SaveTag = saveTag;
            data.Blocks = blocks;
            data.HighScore = highScore;
            return data;
        }

        /// <summary>
        /// The bytes are what the cloud file holds for this save, so a test can plant them as the
        /// remote copy or compare them with the file afterwards.
        /// </summary>
        private static byte[] Bytes(TankBreakerSyncData data)
        {
            var stream = new MemoryStream();
            data.Save(new BinaryWriter(stream));
            return stream.ToArray();
        }

        private TankBreakerSyncData Cloud()
        {
            var data = new TankBreakerSyncData();
            data.Load(new BinaryReader(File.OpenRead(CloudFile)));
            return data;
        }

        /// <summary>
        /// A null cloud means no file is planted, but the folder is still created. Ten frames give
        /// the component time to finish, and the assertion fails the test if OnSyncDone has not
        /// fired by then.
        /// </summary>
        private void Sync(TankBreakerSyncData local, byte[] cloud)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CloudFile));
            if (cloud != null) File.WriteAllBytes(CloudFile, cloud);
            var sync = new GameObject("Sync").AddComponent<GPGSyncPersistence>();
            sync.OnSyncDone += (reset, save, newer) => { _reset = reset; _save = save; _newer = newer; _done = true; };
            sync.Sync(local);
            for (int i = 0; i < 10; i++) Engine.Frame();
            Assert.True(_done);
        }

        [Fact]
        public void ALocalSaveNeverSignedInIsUploadedUnderTheAccount()
        {
            // A save with GoogleID "none" is expected to take the account's ID and be uploaded,
            // with only the save flag raised.
            var local = Save("none", 2, 40, 500);
            Sync(local, null);
            Assert.Equal("alice", local.GoogleID);
            Assert.True(Cloud().IsEqual(local, false));
            Assert.Equal((false, true, false), (_reset, _save, _newer));
        }

        [Fact]
        public void AnotherAccountsSaveIsResetForThisAccount()
        {
            // A save owned by "bob" is expected to be reset for "alice": blocks and high score
            // drop to 0, and the reset copy is uploaded.
            var local = Save("bob", 2, 40, 500);
            Sync(local, null);
            Assert.Equal(("alice", 0, 0), (local.GoogleID, local.Blocks, local.HighScore));
            Assert.True(Cloud().IsEqual(local, false));
            Assert.Equal((true, true), (_reset, _save));
        }

        [Fact]
        public void ACloudSaveIsAdoptedByADeviceWhoseSaveHasNoAccount()
        {
            // The local tag 9 is higher than the cloud's 3, yet the cloud values win. A save with
            // no account does not take part in the tag comparison.
            var local = Save("none", 9, 1, 1);
            Sync(local, Bytes(Save("alice", 3, 70, 800)));
            Assert.Equal(("alice", 3, 70, 800), (local.GoogleID, local.SaveTag, local.Blocks, local.HighScore));
            Assert.Equal((true, true), (_reset, _save));
        }

        [Fact]
        public void ANewerLocalSaveIsUploaded()
        {
            // Local tag 5 beats cloud tag 4, so the cloud file is overwritten with the local save
            // and neither reset nor save is raised.
            var local = Save("alice", 5, 90, 100);
            Sync(local, Bytes(Save("alice", 4, 10, 900)));
            Assert.True(Cloud().IsEqual(local, false));
            Assert.Equal((false, false), (_reset, _save));
        }

        [Fact]
        public void ANewerCloudSaveIsTakenAndTheGameReloads()
        {
            // Cloud tag 6 beats local tag 4. The local object takes the cloud values, and the
            // cloud file stays byte for byte as planted.
            var local = Save("alice", 4, 90, 100);
            var cloud = Bytes(Save("alice", 6, 10, 900));
            Sync(local, cloud);
            Assert.Equal((6, 10, 900), (local.SaveTag, local.Blocks, local.HighScore));
            Assert.Equal(cloud, File.ReadAllBytes(CloudFile));
            Assert.Equal((true, true), (_reset, _save));
        }

        [Fact]
        public void EqualTagsThatDifferAreMergedUnderTheNextTag()
        {
            // Both saves carry tag 4 but different contents. The merge keeps 90 blocks and a 900
            // high score, the larger of each pair here, unlocks both items and bumps the tag to 4
            // + 1 = 5.
            var local = Save("alice", 4, 90, 100);
            local.Items.Unlock("Heavy");
            var remote = Save("alice", 4, 10, 900);
            remote.Items.Unlock("Driller");
            Sync(local, Bytes(remote));
            Assert.Equal((5, 90, 900), (local.SaveTag, local.Blocks, local.HighScore));
            Assert.False(local.Items.IsItemLocked("Heavy") || local.Items.IsItemLocked("Driller"));
            Assert.True(Cloud().IsEqual(local, false));
            Assert.Equal((true, true), (_reset, _save));
        }

        [Fact]
        public void EqualSavesWriteNothing()
        {
            var local = Save("alice", 4, 90, 100);
            Directory.CreateDirectory(Path.GetDirectoryName(CloudFile));
            // An old timestamp is planted on a cloud copy equal to the local save. If the
            // timestamp is still there after the sync, the file was never rewritten.
            File.WriteAllBytes(CloudFile, Bytes(local));
            File.SetLastWriteTimeUtc(CloudFile, new DateTime(2000, 1, 1));
            Sync(local, null);
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(CloudFile));
            Assert.Equal((false, false, false), (_reset, _save, _newer));
        }

        /// <summary>
        /// The overridden version makes Bytes produce data as a later build would write it.
        /// </summary>
        private class NewerBuildSave : TankBreakerSyncData
        {
            public override int SaveVersion { get { return 2; } }
        }

        [Fact]
        public void ASaveFromANewerBuildIsLeftAlone()
        {
            // The test expects a cloud save with a higher version to stay untouched and the local
            // save to keep its 90 blocks, with only the newer flag raised.
            var newer = new NewerBuildSave();
            newer.SetToDefault("alice");
            var cloud = Bytes(newer);
            var local = Save("alice", 4, 90, 100);
            Sync(local, cloud);
            Assert.Equal(cloud, File.ReadAllBytes(CloudFile));
            Assert.Equal(90, local.Blocks);
            Assert.Equal((false, false, true), (_reset, _save, _newer));
        }

        [Fact]
        public void ACorruptCloudFileIsOverwrittenByTheLocalSave()
        {
            var local = Save("alice", 1, 90, 100);
            // Five bytes cannot be read as a save, so the local save is expected to replace the
            // file.
            Sync(local, new byte[] { 1, 2, 3, 4, 5 });
            Assert.True(Cloud().IsEqual(local, false));
        }

        [Fact]
        public void SignedOutTheSyncEndsWithNoFlags()
        {
            // Even signed out, Sync still asserts that OnSyncDone fired. No cloud file may appear,
            // and the local ID stays "none".
            GPGInterface.LogOut();
            var local = Save("none", 1, 90, 100);
            Sync(local, null);
            Assert.False(File.Exists(CloudFile));
            Assert.Equal("none", local.GoogleID);
            Assert.Equal((false, false, false), (_reset, _save, _newer));
        }
    }

    /// <summary>
    /// No Login runs here. Each test configures its own account before acting.
    /// </summary>
    public class PlayGamesTests
    {
        private readonly string _cloud = Directory.CreateTempSubdirectory("cloud").FullName;

        public PlayGamesTests()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("device").FullName;
        }

        [Fact]
        public void LoginRemembersAutoLoginEvenWhenSignInFailsAndLogoutClearsIt()
        {
            // A null account makes sign-in fail. The handler is removed straight after Login, so
            // it cannot catch events from later calls.
            PlayGamesPlatform.Configure(null, _cloud);
            bool? result = null;
            Action<bool> handler = success => result = success;
            GPGInterface.OnAuthenticated += handler;
            GPGInterface.Login();
            GPGInterface.OnAuthenticated -= handler;
            Assert.False(result);
            // AutoLogin is set even though sign-in failed, and only LogOut clears it.
            Assert.True(GPGInterface.AutoLogin);
            GPGInterface.LogOut();
            Assert.False(GPGInterface.AutoLogin);
        }

        [Fact]
        public void ScoresAndAchievementsAreSentOnlyWhenSignedIn()
        {
            PlayGamesPlatform.Configure("alice", _cloud);
            // This score is reported before Login, and the test expects it not to reach the file.
            GPGInterface.ReportScore(50);
            GPGInterface.Login();
            GPGInterface.ReportScore(70);
            GPGInterface.ReportScore(60);
            GPGInterface.ReportAchievement("ACHIEVEMENT_ID_WAVE_10");
            var folder = Path.Combine(_cloud, "alice");
            // The trimmed file holds exactly one line, with the 70 score. Neither the earlier 50
            // nor the later, lower 60 appears in it.
            Assert.Equal("YOUR_LEADERBOARD_ID\t70", File.ReadAllText(Path.Combine(folder, "scores.txt")).Trim());
            Assert.Contains("ACHIEVEMENT_ID_WAVE_10", File.ReadAllText(Path.Combine(folder, "achievements.txt")));
        }
    }

    /// <summary>
    /// _done is nullable, so null can stand for "not reported yet".
    /// </summary>
    public class AdTests
    {
        private bool? _done;

        public AdTests()
        {
            Engine.Start(0, scene => { });
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        [Fact]
        public void ARewardedVideoReportsTheReward()
        {
            // Two frames let the ad load before it is shown. Three frames after Show let it finish
            // and report the reward.
            var ad = new GameObject("Rewarded").AddComponent<AdmobRewarded>();
            ad.OnAdDone += rewarded => _done = rewarded;
            Frames(2);
            Assert.True(ad.IsAdReady());
            ad.Show();
            Frames(3);
            Assert.True(_done);

            ad.Show();
            Frames(1);
            // The network drops for two frames while an ad is showing. After reconnecting, the
            // next Show and frame leave the handler with false.
            Application.internetReachability = NetworkReachability.NotReachable;
            Frames(2);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            ad.Show();
            Frames(1);
            Assert.False(_done);
            ad.Show();
            Frames(3);
            Assert.True(_done);
        }

        [Fact]
        public void AnInterstitialReportsDoneWhenShownAndWhenOffline()
        {
            // The interstitial is expected to report true both after a normal show and when shown
            // while offline.
            var ad = new GameObject("Interstitial").AddComponent<AdmobWrapper>();
            ad.OnAdDone += completed => _done = completed;
            ad.Show();
            Frames(4);
            Assert.True(_done);

            _done = null;
            Application.internetReachability = NetworkReachability.NotReachable;
            try
            {
                ad.Show();
                Frames(2);
            }
            finally
            {
                // Reachability is restored even if Show throws, so later tests are not left
                // offline.
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }
            Assert.True(_done);
        }
    }
}
