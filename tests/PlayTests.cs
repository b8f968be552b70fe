/*
 * Plays whole games through a Session signed in with the LOGIN button. Tests type commands such as
 * "drag", "wait", "stopballs", "hurry" and "click", and assert on the screen text those commands
 * return. LineUp and Place set up units before a turn, and private fields are read or written
 * through SceneBuilder.Get and Set. Split("board")[1] takes only the screen text after the first
 * "board", where each flying ball shows as "o".
 */
using Example;
using System.Collections.Generic;
using System.IO;
using BallBlaster;
using TankBreaker;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of play from the start: a turn, moving the gun, score, power-ups, hurry-up buttons and
    /// game over. The units the game placed at random are set up first where a job needs them.
    /// </summary>
    public class PlayTests
    {
        private readonly Session _session;

        public PlayTests()
        {
            _session = new Session("alice");
            _session.ToMainMenu("LOGIN");
            _session.Play();
        }

        /// <summary>
        /// A long upward drag from near the bottom of the screen, which aims and fires straight up.
        /// </summary>
        private const string FireUp = "drag 540 1300 540 700";

        private BallBlasterMain Board { get { return _session.Host.Scene.Board; } }

        /// <summary>
        /// Reads the board's private _gridManager each time it is used.
        /// </summary>
        private GridManager Grid { get { return SceneBuilder.Get<GridManager>(Board, "_gridManager"); } }

        [Fact]
        public void ATurnFiresAVolleyThatKillsUnitsThenTheRowsMoveDown()
        {
            var units = _session.LineUp("Block", "Block", "Block");
            // A 100-pixel drag and a separate press and release at 1600 must put no balls on the
            // board and leave the wave at 1.
            Assert.DoesNotContain("o", _session.Type("drag 540 1300 540 1200", "screen").Split("board")[1]);
            Input.SetMouse(true, new Vector2(540, 1600));
            Engine.Frame();
            Input.SetMouse(false, new Vector2(540, 1600));
            Assert.DoesNotContain("o", _session.Type("wait 0.1", "screen").Split("board")[1]);
            Assert.Equal(1, Board.GetWave());

            var volley = _session.Type(FireUp, "screen");
            Assert.Contains("o", volley.Split("board")[1]);
            var aimLine = SceneBuilder.Get<LineRenderer>(SceneBuilder.Get<Aimer>(Board, "_aimer"), "_aimLine");
            Assert.Equal(0f, aimLine.GetPosition(1).x, 2);
            // The aim line's second point sits straight above the gun at y = 2.3, and its third
            // point is at y = -2.25.
            Assert.Equal(2.3f, aimLine.GetPosition(1).y, 2);
            Assert.Equal(-2.25f, aimLine.GetPosition(2).y, 2);
            // "stopballs" ends any balls still in play, so the row move runs during the last wait.
            var after = _session.Type("wait 6", "stopballs", "wait 2", "screen");
            Assert.Contains("wave: 波 2", after);
            Assert.All(units, u => Assert.True(u == null || u.Health == 0));
            Assert.Contains(Session.Units(), u => u.GridReference.GridY == 0);
            Assert.Equal(0.125f, _session.Host.Scene.ScrollMaterial.mainTextureOffset.y);
        }

        [Fact]
        public void DraggingNearTheGunMovesIt()
        {
            var gun = Board.GetPlayerPos();
            Vector3 screen = _session.Host.Scene.WorldCamera.WorldToScreenPoint(gun.position);
            _session.Type($"drag {screen.x:0} {screen.y:0} {screen.x + 300:0} {screen.y:0}");
            Assert.True(gun.position.x > 1f, "gun at " + gun.position);
            Assert.Equal(1, Board.GetWave());
        }

        [Fact]
        public void KillsRaiseTheMultiplierAndTheWaveScoreFoldsInWhenTheMoveEnds()
        {
            _session.LineUp("Block", "Block", "Block");
            // Starting at wave 10 makes this move finish wave 10, which reports that wave's
            // achievement to the account's cloud folder.
            Grid.Wave = 10;
            var volley = _session.Type(FireUp, "wait 1.5", "screen");
            // During the volley the score is still 0 while three kills raise the multiplier to x3.
            // The score reaches 9 only after the move ends.
            Assert.Contains("score: 0", volley);
            Assert.Contains("multiplier: x3", volley);
            Assert.Contains("messageText: 酷!", volley);
            Assert.Contains("score: 9", _session.Type("wait 5", "screen"));
            Assert.Contains("ACHIEVEMENT_ID_WAVE_10", File.ReadAllText(Path.Combine(_session.Cloud, "alice", "achievements.txt")));

            // Moving every unit to row 9 makes the next move end the game. That stores 9 as the
            // high score and posts it to the leaderboard file.
            foreach (var unit in Session.Units()) _session.Place(unit, unit.GridReference.GridX, 9);
            var retry = _session.Type(FireUp, "wait 2", "stopballs", "wait 4", "screen");
            Assert.Contains("[RETRY_MENU]", retry);
            Assert.Contains("message: 新高分!", retry);
            Assert.Equal(9, TankBreakerPersistence.Data.HighScore);
            Assert.Contains("YOUR_LEADERBOARD_ID\t9", File.ReadAllText(Path.Combine(_session.Cloud, "alice", "scores.txt")));
        }

        [Fact]
        public void PowerUpsFromKilledUnitsArePickedUpThenActive()
        {
            _session.LineUp("Multiplier", "Drill", "Aim Line", "Bullets", "Blocks", "Damage");
            var picked = _session.Type(FireUp, "wait 2", "screen");
            Assert.Contains("(doubleDamagePickedUp)", picked);
            Assert.Contains("(drillDamagePickedUp)", picked);
            Assert.Contains("(aimLinePickedUp)", picked);
            // The "Blocks" unit adds 10 money. The other units leave pick-up icons that turn into
            // active icons once the move ends.
            Assert.Contains("money: 10", picked);
            var active = _session.Type("wait 5", "screen");
            Assert.Contains("(doubleDamage)", active);
            Assert.Contains("(drillDamage)", active);
            Assert.Contains("(aimLine)", active);
            Assert.DoesNotContain("PickedUp", active);
            Assert.Contains(" 16 ", active.Split("board")[1]);
            Assert.Equal(5, SceneBuilder.Get<Aimer>(Board, "_aimer").AimSteps);
            // Even with damage power-ups active, the gun's own Damage still reads 1.
            Assert.Equal(1, Board.GetPlayerPos().GetComponent<Gun>().Damage);
        }

        [Fact]
        public void HurryUpButtonsAppearFiveSecondsAfterTheLastBallIsFired()
        {
            _session.LineUp();
            foreach (var go in Engine.Objects)
            {
                // With the kill box off, balls never stop on their own, so the hurry-up timing can
                // be measured from the last shot.
                if (go.name == "ProjectileKillBox") go.GetComponent<BoxCollider2D>().enabled = false;
            }
            Assert.Contains("no hurry-up buttons", _session.Type(FireUp, "hurry"));
            Assert.Contains("no hurry-up buttons", _session.Type("wait 4", "hurry"));
            // The buttons appear between 4 and 7 seconds after firing. Pressing one sets timeScale
            // to 2, and the row move brings it back to 1 and hides the button.
            Assert.Contains("[DOUBLE_SPEED]", _session.Type("wait 3", "screen"));
            _session.Type("hurry");
            Assert.Equal(2f, Time.timeScale);
            var moved = _session.Type("stopballs", "wait 2", "screen");
            Assert.Contains("wave: 波 2", moved);
            Assert.DoesNotContain("[DOUBLE_SPEED]", moved);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void GameOverOffersOneContinueByRewardedAdThenAnAdAndTheRetryMenu()
        {
            // Puts 150 into the private score so that the game-over screens have a score to
            // record.
            SceneBuilder.Set(_session.Host.Scene.Main, "_score", 150);
            // Units at row 9 with 1000 health cannot be cleared, so the next move triggers the
            // continue offer.
            foreach (var unit in _session.LineUp()) { _session.Place(unit, unit.GridReference.GridX, 9); unit.Health = 1000; }
            var offer = _session.Type(FireUp, "wait 2", "stopballs", "wait 3", "screen");
            Assert.Contains("[CONTINUE_MENU]", offer);
            var continued = _session.Type("click CONTINUE", "wait 1", "screen");
            Assert.Contains("ad: rewarded video", continued);
            Assert.Contains("[GAME_MENU]", continued);
            // Continuing after the rewarded video pulls every unit back to row 6 or above.
            Assert.DoesNotContain(Session.Units(), u => u.GridReference.GridY > 6);

            // On the second game over, with the continue already used, an interstitial ad plays
            // and the retry menu opens with the score of 150 saved.
            foreach (var unit in Session.Units()) { _session.Place(unit, unit.GridReference.GridX < 3 ? 0 : 5, 9); unit.Health = 1000; }
            var over = _session.Type(FireUp, "wait 2", "stopballs", "wait 3", "screen");
            Assert.Contains("ad: interstitial", over);
            Assert.Contains("[RETRY_MENU]", over);
            Assert.Contains("message: 伟大的成绩!", over);
            Assert.Equal(150, TankBreakerPersistence.Data.HighScore);

            // Retry starts a new game at wave 1 with a score of 0.
            _session.Type("click RETRY", "wait 1");
            Assert.Equal(1, Board.GetWave());
            Assert.Contains("score: 0", _session.Type("screen"));
        }
    }
}
