/*
 * Tests settings and progress that outlive a game. Sound and view toggles are checked again after
 * Session.Restart. The leaderboard and review buttons are checked through screen text and through
 * files in the session's Cloud folder. Shop purchases and scores are checked after a restart and
 * on a second Session that shares the same Cloud. Sound playback is read from SoundManager's
 * private _sources.
 */
using Example;
using System.IO;
using Ixrito.Core;
using TankBreaker;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs around the game: sound, view, leaderboard and review, and progress that outlives a
    /// start or moves to a new device through the cloud.
    /// </summary>
    public class ProgressTests
    {
        /// <summary>
        /// Returns the _sources of the first SoundManager found, or null if there is none.
        /// </summary>
        private static AudioSource[] Sources()
        {
            foreach (var go in Engine.Objects)
            {
                var sound = go.GetComponent<SoundManager>();
                if (sound != null) return SceneBuilder.Get<AudioSource[]>(sound, "_sources");
            }
            return null;
        }

        private static bool Playing(SOUND sound)
        {
            // Indexes the sources by the SOUND value, so the array order must match the enum.
            return Sources()[(int)sound].isPlaying;
        }

        [Fact]
        public void SoundIsToggledOnBothIconsKeptAcrossStartsAndPlaysOnlyWhileOn()
        {
            var session = new Session();
            session.ToMainMenu();
            var off = session.Type("click SOUND_TOGGLE", "screen");
            Assert.Contains("(Sound Off)", off);
            Assert.DoesNotContain("(Sound On)", off);
            session.Play();
            session.Type("drag 540 1300 600 700", "wait 3");
            // With sound toggled off, a full shot leaves every source silent.
            Assert.All(Sources(), source => Assert.False(source.isPlaying));

            var again = session.Restart();
            Assert.Contains("(Sound Off)", again.ToMainMenu() + again.Type("screen"));
            again.Play();
            // The toggle also works from the pause menu, and the restarted session must still
            // start with sound off.
            var on = again.Type("click PAUSE", "click SOUND_TOGGLE", "screen");
            Assert.Contains("(Sound On)", on);
            again.LineUp("Block", "Block", "Block");
            again.Type("click RESUME", "drag 540 1300 540 700", "wait 7", "stopballs", "wait 2");
            Assert.True(Playing(SOUND.SWOOSH));
            Assert.True(Playing(SOUND.FIRE));
            Assert.True(Playing(SOUND.BOUNCE));
            Assert.True(Playing(SOUND.HIT));
            Assert.True(Playing(SOUND.WAVE_COMPLETE));
        }

        [Fact]
        public void TheViewToggleSwitchesTheProjectionAndIsKept()
        {
            var session = new Session();
            session.ToMainMenu();
            session.Play();
            var camera = session.Host.Scene.WorldCamera;
            Assert.Equal(75f, camera.fieldOfView, 3);
            var flat = session.Type("click _2D", "wait 0.2", "screen");
            Assert.Contains("board (2D", flat);
            Assert.Contains("[_3D]", flat);
            Assert.DoesNotContain("[_2D]", flat);
            // In 2D view the orthographic size follows the screen height: 7 at 1080×1920 and 9 at
            // 1080×2520. The resolution is set back afterward.
            Assert.Equal(7f, camera.orthographicSize, 3);
            Screen.SetResolution(1080, 2520, true);
            session.Type("wait 0.2");
            Assert.Equal(9f, camera.orthographicSize, 3);
            Screen.SetResolution(1080, 1920, true);

            var again = session.Restart();
            again.ToMainMenu();
            again.Play();
            var restored = again.Type("screen");
            Assert.True(again.Host.Scene.WorldCamera.orthographic);
            Assert.Contains("[_3D]", restored);
            Assert.DoesNotContain("[_2D]", restored);
            again.Type("click _3D");
            Assert.False(again.Host.Scene.WorldCamera.orthographic);
            var line = SceneBuilder.Get<LineRenderer>(SceneBuilder.Get<HowToPlayMenu>(again.Host.Scene.Menus, "_howToPlayMenu"), "_line");
            Assert.Equal(0.1f, line.widthMultiplier);
        }

        [Fact]
        public void TheHighScoreButtonShowsTheLeaderboardAndReviewOpensTheStorePage()
        {
            var session = new Session("alice");
            Directory.CreateDirectory(Path.Combine(session.Cloud, "alice"));
            // Seeds the account's cloud scores file with 70 before signing in, so the leaderboard
            // shows that entry.
            File.WriteAllText(Path.Combine(session.Cloud, "alice", "scores.txt"), "YOUR_LEADERBOARD_ID\t70\n");
            session.ToMainMenu("LOGIN");
            Assert.Contains("YOUR_LEADERBOARD_ID 70", session.Type("click HIGHSCORE"));
            var review = session.Type("click REVIEW");
            Assert.Contains("firebase: Review", review);
            Assert.Contains("open url: https://play.google.com/store/apps/details?id=", review);

            var signedOut = new Session();
            signedOut.ToMainMenu();
            // Without a signed-in account, the high-score button shows no leaderboard.
            Assert.DoesNotContain("leaderboard", signedOut.Type("click HIGHSCORE"));
        }

        /// <summary>
        /// Runs the shop steps through Session.Paid so that the purchase of pack 0 completes, then
        /// takes item 2.
        /// </summary>
        private static void Buy(Session session)
        {
            session.Paid("click SHOP", "buy 0", "wait 0.2", "item 2", "click BACK", "wait 0.5");
        }

        [Fact]
        public void ProgressSurvivesARestart()
        {
            var session = new Session("alice");
            session.ToMainMenu("LOGIN");
            Buy(session);
            session.Play();
            SceneBuilder.Set(session.Host.Scene.Main, "_score", 50);
            // Score 50 with every unit moved to row 9, so this turn ends the game and stores 50 as
            // the high score.
            foreach (var unit in Session.Units()) session.Place(unit, unit.GridReference.GridX < 3 ? 0 : 5, 9);
            session.Type("drag 540 1300 540 700", "wait 2", "stopballs", "wait 3");

            var again = session.Restart("alice");
            var start = again.Type("wait 5", "screen", "wait 1", "click SHOP", "screen");
            // After the restart the signed-in account skips the login menu, and the shop still
            // shows the bought item and 400 money.
            Assert.DoesNotContain("[LOGIN_MENU]", start);
            Assert.Contains("item Heavy unlocked, selected", start);
            Assert.Contains("money: 400", start);
            var data = TankBreakerPersistence.Data;
            Assert.Equal(("alice", 400, 50), (data.GoogleID, data.Blocks, data.HighScore));
            Assert.True(data.SaveTag >= 2);
        }

        [Fact]
        public void ANewDeviceAdoptsTheCloudSave()
        {
            var first = new Session("alice");
            first.ToMainMenu("LOGIN");
            Buy(first);

            // A second Session that shares only the first one's Cloud folder, standing for a new
            // device signing in to the same account.
            var device = new Session("alice", null, first.Cloud);
            var adopted = device.ToMainMenu("LOGIN") + device.Type("wait 6", "screen");
            // On sign-in the device replaces its local data with the cloud save, taking over the
            // 400 blocks and the unlocked item.
            Assert.Contains("Local replaced with online data", adopted);
            Assert.Contains("[MAIN_MENU]", adopted);
            Assert.Equal(400, TankBreakerPersistence.Data.Blocks);
            Assert.Contains("item Heavy unlocked", device.Type("click SHOP", "screen"));
        }
    }
}
