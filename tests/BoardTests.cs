/*
 * Tests the gun, balls, units, grid and board by driving the engine one frame at a time with
 * Engine.Frame and then inspecting Engine.Objects. Most tests build only the objects they check,
 * fire balls, run a fixed number of frames, and assert on counts, damage, health and positions.
 * Two tests instead use a Session that types "wait" and "drag" commands against the full test
 * scene. xUnit creates a new class instance for each test, so the constructor below runs once per
 * test.
 */
using System.Collections.Generic;
using System.IO;
using BallBlaster;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The board's own rules running on the engine stand-in, each with only the objects it needs.
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// Supplies the prefabs and definitions the helpers and tests build from: bullets,
        /// projectile prefabs, unit models, unit guns and waves.
        /// </summary>
        private readonly SceneBuilder _assets = new SceneBuilder();

        public BoardTests()
        {
            // Each test gets a fresh temporary directory, so anything saved under
            // persistentDataPath by one test is not seen by the next.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("device").FullName;
            // Starts the engine with the builder's assets for its scene before the test creates
            // any objects.
            Engine.Start(0, scene => _assets.Assets());
        }

        /// <summary>
        /// Tests advance by a fixed number of frames instead of waiting on real time.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>
        /// A ball counts as flying only if it carries a Projectile, is active in the hierarchy and
        /// has its Collider2D enabled, so stopped or inactive balls are left out.
        /// </summary>
        private static List<Projectile> Flying()
        {
            var flying = new List<Projectile>();
            foreach (var go in Engine.Objects)
            {
                var ball = go.GetComponent<Projectile>();
                var collider = go.GetComponent<Collider2D>();
                if (ball != null && go.activeInHierarchy && collider.enabled) flying.Add(ball);
            }
            return flying;
        }

        [Fact]
        public void AVolleyFiresEveryBulletWithTheModifiedDamageAndCountsEachStopOnce()
        {
            var settings = ScriptableObject.CreateInstance<GunSettings>();
            settings.InitialNumberOfBullets = 3;
            var gun = new GameObject("Gun").AddComponent<Gun>();
            // The bullet's base damage is 2 and its mask is 1. Damage then builds up as (2 base +
            // 1 boost + 3 from AddDamage) × 2 multiplier = 12, and the mask becomes 1 OR DRILL.
            gun.Init(settings, _assets.Bullet("Test", 2, 1));
            // Lets the gun run two frames before damage and the modifier are added.
            Frames(2);
            gun.AddDamage(3);
            var powerUp = ScriptableObject.CreateInstance<PowerUp>();
            powerUp.DamageBoost = 1;
            powerUp.DamageMultiplier = 2;
            powerUp.DamageMask = DAMAGE_MASK.DRILL;
            gun.AddDamageModifier(powerUp);
            gun.Direction = new Vector2(0, 1);
            gun.Fire();
            // Thirty frames give all three bullets of the volley time to leave the gun.
            Frames(30);

            var balls = Flying();
            Assert.Equal(3, balls.Count);
            Assert.All(balls, b => Assert.Equal((2 + 1 + 3) * 2, b.Damage));
            Assert.All(balls, b => Assert.Equal(1 | DAMAGE_MASK.DRILL, b.DamageMask));

            balls[0].StopMoving();
            // Stopping the same ball a second time must count only once, so after three calls on
            // two balls the gun still waits for the third.
            balls[0].StopMoving();
            balls[1].StopMoving();
            Assert.False(gun.AllBulletsStopped());
            balls[2].StopMoving();
            Assert.True(gun.AllBulletsStopped());
        }

        [Fact]
        public void ABallThatEntersTheKillBoxStops()
        {
            var origin = new GameObject("Origin").transform;
            BounceBox.Build(origin, new Vector2(6, 11), 2, 9, 12);
            var ball = Object.Instantiate(_assets.ProjectilePrefab("Test"));
            ball.Init();
            int stops = 0;
            ball.OnStopped += () => stops++;
            // The ball starts at y = -6 and is fired straight down into the kill box built above.
            // It must raise OnStopped exactly once, leave no flying balls and end below y = -8.3.
            ball.transform.position = new Vector3(2.5f, -6, 0);
            ball.Fire(new Vector2(0, -1));
            Frames(30);

            Assert.Equal(1, stops);
            Assert.Empty(Flying());
            Assert.True(ball.transform.position.y < -8.3f);
        }

        /// <summary>
        /// Builds one block unit at grid cell (0, 0) with the given damage mask and health. Every
        /// damage value it reports through OnHit is appended to hits.
        /// </summary>
        private UnitBase Unit(int mask, int health, List<int> hits)
        {
            var definition = _assets.Unit("Block", _assets.UnitModel("Block Model", false, null, false), 1, null, mask, true);
            var unit = new GameObject("Unit").AddComponent<UnitBase>();
            var piece = new GridPiece();
            piece.SetPos(0, 0);
            unit.Init(definition, piece, health, 1);
            unit.OnHit += (u, damage, damageMask, pos) => hits.Add(damage);
            return unit;
        }

        /// <summary>
        /// Fires a test ball toward +x. The tests start it at x = -2 so it runs into the unit at
        /// the origin.
        /// </summary>
        private Projectile Shoot(int damage, Vector3 from)
        {
            var ball = Object.Instantiate(_assets.ProjectilePrefab("Test"));
            ball.Init();
            ball.Damage = damage;
            ball.transform.position = from;
            ball.Fire(new Vector2(1, 0));
            return ball;
        }

        [Fact]
        public void AnOverkillReportsOnlyTheHealthRemovedAndKillsTheUnit()
        {
            var hits = new List<int>();
            var unit = Unit(1, 2, hits);
            bool killed = false;
            unit.OnKilled += u => killed = true;
            // Five damage against two health must report only the 2 actually removed, drop health
            // to 0, raise OnKilled and bounce the ball back toward -x.
            var ball = Shoot(5, new Vector3(-2, 0, 0));
            Frames(10);

            Assert.Equal(new[] { 2 }, hits);
            Assert.Equal(0, unit.Health);
            Assert.True(killed);
            Assert.True(ball.GetComponent<Rigidbody2D>().velocity.x < 0);
        }

        [Fact]
        public void AUnitWhoseMaskDoesNotMatchTakesNoDamage()
        {
            var hits = new List<int>();
            // The unit takes only DRILL damage, while the test ball keeps its prefab mask. The hit
            // is still reported, but with 0 damage, and health stays at 2.
            var unit = Unit(DAMAGE_MASK.DRILL, 2, hits);
            Shoot(5, new Vector3(-2, 0, 0));
            Frames(10);

            Assert.Equal(new[] { 0 }, hits);
            Assert.Equal(2, unit.Health);
        }

        [Fact]
        public void ARowMoveCountsTheWaveAndLandsEveryPieceOnItsNextRow()
        {
            var grid = ScriptableObject.CreateInstance<GridSettings>();
            grid.BaseUnitPrefab = _assets.Prefab("Unit").AddComponent<UnitBase>();
            var origin = new GameObject("Origin").transform;
            // With the origin at (-2.5, 6), a piece in column x and row y lands at world (-2.5 +
            // x, 6 - y), which the loop below checks for every active unit.
            origin.position = new Vector3(-2.5f, 6, 0);
            var manager = new GameObject("Grid").AddComponent<GridManager>();
            manager.Init(ScriptableObject.CreateInstance<LayerSettings>(), grid, _assets.Waves(), origin);
            bool moved = false;
            manager.OnRowMoved += () => moved = true;
            Frames(2);
            manager.StartMoving();
            // Ninety frames is long enough for one full row move, which raises OnRowMoved and
            // advances the wave from 1 to 2.
            Frames(90);

            Assert.True(moved);
            Assert.Equal(2, manager.Wave);
            var rows = new List<int>();
            foreach (var go in Engine.Objects)
            {
                var unit = go.GetComponent<UnitBase>();
                if (unit == null || !go.activeInHierarchy) continue;
                rows.Add(unit.GridReference.GridY);
                Assert.Equal(6 - unit.GridReference.GridY, unit.transform.position.y, 3);
                Assert.Equal(-2.5f + unit.GridReference.GridX, unit.transform.position.x, 3);
            }
            rows.Sort();
            // After sorting, the three highest rows must be 2, 3 and 4. Because the count is
            // between 5 and 7, the 2 to 4 lower entries are the new pieces, all one row below
            // InsertionRow.
            Assert.Equal(new[] { 2, 3, 4 }, rows.GetRange(rows.Count - 3, 3));
            Assert.InRange(rows.Count, 5, 7);
            Assert.All(rows.GetRange(0, rows.Count - 3), row => Assert.Equal(grid.InsertionRow + 1, row));
        }

        [Fact]
        public void AUnitThatReachesTheGameOverRowEndsTheGame()
        {
            var session = new Session(scene: SceneBuilder.TestScene);
            session.Type("wait 0.5");
            bool gameOver = false;
            session.Host.Scene.Board.OnGameOver += () => gameOver = true;
            foreach (var unit in Session.Units())
            {
                // Every unit is moved to row 9 and given 1000 health, so the volley cannot clear
                // them and the next row move pushes them onto the game-over row.
                unit.GridReference.SetPos(unit.GridReference.GridX, 9);
                unit.Health = 1000;
            }
            session.Type("drag 540 1000 560 400", "wait 2");
            // Removing every ball ends the turn, so the rows move during the following wait.
            session.Host.Scene.Board.KillAllBullets();
            session.Type("wait 3");

            Assert.True(gameOver);
        }
    
        [Fact]
        public void AUnitsGunFiresOnItsDeathAndTheUnitIsDeadOnlyWhenItsBallsStop()
        {
            // The unit gets a gun and only 1 health, so the single 1-damage ball below kills it
            // and its gun fires three balls.
            var definition = _assets.Unit("Tank", _assets.UnitModel("Tank Model", false, _assets.UnitGun(), true), 1, null, 1, true);
            var unit = new GameObject("Unit").AddComponent<UnitBase>();
            var piece = new GridPiece();
            piece.SetPos(0, 0);
            unit.Init(definition, piece, 1, 1);
            bool dead = false;
            unit.OnDead += u => dead = true;
            var ball = Shoot(1, new Vector3(-2, 0, 0));
            Frames(60);

            // With the triggering ball stopped, only the unit's own three balls are still flying.
            // The unit is not dead until those stop too and two frames have run.
            ball.StopMoving();
            var shrapnel = Flying();
            Assert.Equal(3, shrapnel.Count);
            Assert.False(dead);
            shrapnel.ForEach(b => b.StopMoving());
            Frames(2);
            Assert.True(dead);
        }

        [Fact]
        public void AHitFlashesTheUnitAndADeathLeavesAFadingEffectThatDestroysItself()
        {
            var hits = new List<int>();
            var unit = Unit(1, 20, hits);
            // Reads the private _renderers of the HitEffect on the unit's first child. The label
            // is the third child of that same child.
            var renderer = SceneBuilder.Get<Renderer[]>(unit.GetComponent<UnitBase>().transform.GetChild(0).gameObject.GetComponent<HitEffect>(), "_renderers")[0];
            var label = unit.transform.GetChild(0).GetChild(2).gameObject;
            Frames(1);
            Assert.Equal("Labels", label.GetComponent<MeshRenderer>().sortingLayerName);
            var original = renderer.sharedMaterial;
            Shoot(10, new Vector3(-2, 0, 0));
            // Polls up to 30 frames for the label to read 10, which is 20 health minus the
            // 10-damage hit.
            for (int i = 0; i < 30 && label.GetComponent<TextMesh>().text != "10"; i++) Frames(1);
            Assert.Equal("Hit", renderer.sharedMaterial.name);
            Assert.Equal("10", label.GetComponent<TextMesh>().text);
            Frames(6);
            // Six frames after the hit, the renderer is back on its original shared material
            // instead of the "Hit" one.
            Assert.Same(original, renderer.sharedMaterial);
            Assert.Equal(0.5f, original.color.r, 2);

            // The second 10-damage ball removes the remaining 10 health, and the death spawns a
            // "Death Effect" clone, which the loop polls for.
            Shoot(10, new Vector3(-2, 0, 0));
            GameObject effect = null;
            for (int i = 0; i < 30 && effect == null; i++)
            {
                Frames(1);
                effect = System.Linq.Enumerable.FirstOrDefault(Engine.Objects, go => go.name == "Death Effect(Clone)");
            }
            Frames(3);
            var light = effect.GetComponent<Light>();
            var pitch = effect.GetComponent<AudioSource>().pitch;
            Assert.InRange(pitch, 0.9f, 1.1f);
            // The effect's pitch is varied within 0.9 to 1.1, so it must not be exactly 1.
            Assert.NotEqual(1f, pitch);
            Assert.InRange(light.intensity, 0.01f, 0.99f);
            Frames(60);
            // A destroyed Unity object compares equal to null, so this checks that the effect
            // removed its Light after 60 frames. The effect itself is gone 30 frames later.
            Assert.True(light == null);
            Assert.NotEqual(0f, effect.transform.eulerAngles.z);
            Frames(30);
            Assert.True(effect == null);
        }
    
        [Fact]
        public void TheBoardAloneStartsPlaysTurnsAndScrollsTheBackground()
        {
            var session = new Session(scene: SceneBuilder.TestScene);
            session.Type("wait 0.5");
            session.LineUp("Blocks");
            session.Type("drag 540 1000 540 400", "wait 8");
            Assert.Equal(2, session.Host.Scene.Board.GetWave());
            // One row move after an 8-second turn leaves the wave at 2 and the scrolling
            // background offset at 0.125.
            Assert.Equal(0.125f, session.Host.Scene.ScrollMaterial.mainTextureOffset.y);
            session.Type("click QUIT");
            Assert.True(Engine.QuitRequested);
        }
    }
}
