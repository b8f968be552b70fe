/*
 * Tests TankBreakerPersistence's block balance, item unlocking, change event and save/load round
 * trip, along with StarBuyer's purchase handling. Each constructor points persistentDataPath at a
 * new temporary directory and then calls Load, so every test starts from an empty balance.
 * TankBreakerPersistence is static and shared, which is why parallel runs are switched off for the
 * whole assembly.
 */
using System.IO;
using Ixrito.Persistence;
using TankBreaker;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// A shop item with ID "laser" that costs 100 blocks, built fresh for each test.
        /// </summary>
        private readonly ShopBullet _bullet;

        public PersistenceTests()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("device").FullName;
            // Load must come after the path change so that the static data is read from the new,
            // empty directory.
            TankBreakerPersistence.Load();
            _bullet = ScriptableObject.CreateInstance<ShopBullet>();
            _bullet.ID = "laser";
            _bullet.BlockPrice = 100;
        }

        [Fact]
        public void UnlockingSpendsThePriceOnlyWhenThereAreEnoughBlocks()
        {
            TankBreakerPersistence.AddBlocks(99);
            // 99 blocks are fewer than the price of 100, so the unlock fails and leaves both the
            // lock and the balance untouched.
            Assert.False(TankBreakerPersistence.UnlockItemWithBlocks(_bullet));
            Assert.True(TankBreakerPersistence.ItemIsLocked(_bullet));
            Assert.Equal(99, TankBreakerPersistence.Data.Blocks);

            TankBreakerPersistence.AddBlocks(51);
            // 99 + 51 = 150, and the unlock spends 100, leaving 50.
            Assert.True(TankBreakerPersistence.UnlockItemWithBlocks(_bullet));
            Assert.False(TankBreakerPersistence.ItemIsLocked(_bullet));
            Assert.Equal(50, TankBreakerPersistence.Data.Blocks);
        }

        [Fact]
        public void AnItemUnlockedByDefaultIsNeverLocked()
        {
            _bullet.UnlockedByDefault = true;
            Assert.False(TankBreakerPersistence.ItemIsLocked(_bullet));
        }

        [Fact]
        public void ABlockChangeIsReportedWithTheNewBalance()
        {
            // Starting at -1 lets the assertion tell a missing event apart from a reported
            // balance. After +30 and -10, the last report is 20.
            int reported = -1;
            System.Action<int> handler = blocks => reported = blocks;
            TankBreakerPersistence.OnBlocksChanged += handler;
            TankBreakerPersistence.AddBlocks(30);
            TankBreakerPersistence.AddBlocks(-10);
            // The event is static, so the handler is removed to keep it from firing in later
            // tests.
            TankBreakerPersistence.OnBlocksChanged -= handler;
            Assert.Equal(20, reported);
        }

        [Fact]
        public void ASaveOfChangedProgressAdvancesTheTagAndLoadsBack()
        {
            TankBreakerPersistence.AddBlocks(300);
            TankBreakerPersistence.UnlockItemWithBlocks(_bullet);
            TankBreakerPersistence.Data.HighScore = 1234;
            TankBreakerPersistence.SaveIfDirty();
            // The reload below reads back what these two calls wrote: 300 - 100 = 200 blocks, the
            // high score, the unlocked item, and a save tag of 1.
            TankBreakerPersistence.SaveIfDirty(true);

            TankBreakerPersistence.Load();
            var data = TankBreakerPersistence.Data;
            Assert.Equal(1, data.SaveTag);
            Assert.Equal(200, data.Blocks);
            Assert.Equal(1234, data.HighScore);
            Assert.False(data.Items.IsItemLocked("laser"));
            Assert.Equal("none", data.GoogleID);
        }
    }

    public class StarBuyerTests
    {
        private readonly StarBuyer _buyer;
        /// <summary>
        /// Stays null until OnPurchaseDone fires, so Assert.False fails if no result was ever
        /// reported.
        /// </summary>
        private bool? _result;

        public StarBuyerTests()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("device").FullName;
            TankBreakerPersistence.Load();
            _buyer = new GameObject("StarBuyer").AddComponent<StarBuyer>();
            _buyer.InitializePurchasing();
            // OnPurchaseDone is static and assigned rather than added, so each test instance
            // replaces the previous callback.
            StarBuyer.OnPurchaseDone = paid => _result = paid;
        }

        [Fact]
        public void TheStoreDeclinesAPurchaseAndNoBlocksAreAdded()
        {
            Assert.True(_buyer.InitializationDone);
            Assert.Equal("$0.99", _buyer.GetPrice(0));
            _buyer.BuyPack1();
            Assert.False(_result);
            Assert.Equal(0, TankBreakerPersistence.Data.Blocks);
        }

        [Fact]
        public void APaidPackAddsItsBlocks()
        {
            // Makes the store complete purchases. The finally block switches this back off so that
            // later tests see declined purchases again.
            Billing.Store.PaysPurchases = true;
            try
            {
                _buyer.BuyPack2();
            }
            finally
            {
                Billing.Store.PaysPurchases = false;
            }
            Assert.True(_result);
            Assert.Equal(3000, TankBreakerPersistence.Data.Blocks);
        }
    }
}
