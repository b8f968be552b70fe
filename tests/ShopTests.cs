/*
 * These tests play the bullet shop and the star-pack store through typed commands on a session
 * signed in as "alice". Each test checks the printed screen text and the saved preferences. Every
 * test starts at the main menu, because the constructor passes the sign-in choice with LOGIN.
 */
using System.IO;
using BallBlaster;
using TankBreaker;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the bullet shop and the star-pack store, from the start, signed in.
    /// </summary>
    public class ShopTests
    {
        private readonly Session _session = new Session("alice");

        public ShopTests()
        {
            _session.ToMainMenu("LOGIN");
        }

        [Fact]
        public void AnUnlockedBulletIsSavedAndFiredWhenPlayResumesFromPause()
        {
            _session.Play();
            var shop = _session.Type("click PAUSE", "click SHOP", "screen");
            Assert.Contains("item Classic unlocked, selected", shop);
            Assert.Contains("item Heavy locked, 100 blocks", shop);
            Assert.Contains("Price: $4.99", shop);

            // With no money, choosing Heavy at 100 blocks leaves it locked and Classic still
            // selected.
            var tooFew = _session.Type("item 2", "screen");
            Assert.Contains("item Heavy locked, 100 blocks", tooFew);
            Assert.Contains("item Classic unlocked, selected", tooFew);

            // The paid pack gives enough money to unlock Heavy, leaving 400 after the 100-block
            // price. The selection is also stored in PlayerPrefs.
            _session.Paid("buy 0", "wait 0.2");
            var unlocked = _session.Type("item 2", "screen");
            Assert.Contains("item Heavy unlocked, selected", unlocked);
            Assert.Contains("money: 400", unlocked);
            Assert.Equal("Heavy", PlayerPrefs.GetString("SELECTED_BULLET"));

            Assert.Contains("[PAUSE_MENU]", _session.Type("click BACK", "wait 0.5", "screen"));
            // The drag fires a shot, and the test expects a live Heavy ball with its collider
            // enabled.
            _session.Type("click RESUME", "drag 540 1300 540 700");
            Assert.Contains(Engine.Objects, go => go.name == "Heavy Ball(Clone)" && go.GetComponent<Collider2D>().enabled);
        }

        [Fact]
        public void TheStoreDeclinesAPackAndAPaidPackIsSyncedWhenLeavingTheShop()
        {
            // Without Paid the store declines the pack and the money stays at 0.
            var declined = _session.Type("click SHOP", "buy 1", "wait 0.2", "screen");
            Assert.Contains("store: star_pack_2 declined", declined);
            Assert.Contains("money: 0", declined);

            _session.Paid("buy 1", "wait 0.2");
            Assert.Contains("money: 3000", _session.Type("screen"));
            Assert.Contains("[MAIN_MENU]", _session.Type("click BACK", "wait 0.5", "screen"));
            // Leaving the shop is expected to sync, so the cloud file already holds the 3000
            // blocks.
            var cloud = new TankBreakerSyncData();
            cloud.Load(new BinaryReader(File.OpenRead(Path.Combine(_session.Cloud, "alice", "persistent.bin"))));
            Assert.Equal(3000, cloud.Blocks);
        }
    }
}
