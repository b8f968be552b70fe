/*
 * Drives one bullet slot in the shop. While the bullet is locked, the slot shows the locked icon
 * and its block price; once unlocked, it shows the bullet's own icon. Unlock tries to buy the
 * bullet with blocks through PersistenceManager. On success it marks the data for sync, logs an
 * analytics event and refreshes the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixrito.Persistence;

namespace TankBreaker
{
    public class BulletShopItem : MonoBehaviour
    {
        [SerializeField]
        private Image     _image;

        [SerializeField]
        private Outline   _outline;

        [SerializeField]
        private Sprite    _lockedIcon;

        [SerializeField]
        private Text      _price;

        public ShopBullet BulletSettings;

        // ===============================================

        public void Select(bool select)
        {
            _outline.enabled = select;
        }

        // ===============================================

        public bool Unlock()
        {
            // Also returns true when the item was already unlocked. It returns false only when the
            // item is locked and buying it with blocks fails.
            bool    unlocked = true;

            if(PersistenceManager<TankBreakerSyncData>.ItemIsLocked(BulletSettings) == true)
            {
                if(PersistenceManager<TankBreakerSyncData>.UnlockItemWithBlocks(BulletSettings) == true)
                {
                    // Flags the changed unlock state for syncing.
                    TankBreakerPersistence.TimeToSync = true;

                    // Any analytics exception is swallowed, so logging cannot stop the slot from
                    // refreshing.
                    try
                    {
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("Bullet" + BulletSettings.ID);
                    }
                    catch(System.Exception)
                    {
                    }

                    UpdateLock();
                }
                else
                {
                    unlocked = false;
                }
            }

            return unlocked;
        }

        // ===============================================

        public void UpdateLock()
        {
            // The whole refresh is skipped without an image, including the price text.
            if(_image != null)
            {
                if(PersistenceManager<TankBreakerSyncData>.ItemIsLocked(BulletSettings) == true)
                {
                    _image.sprite = _lockedIcon;
                    _price.text = BulletSettings.BlockPrice.ToString();
                }
                else
                {
                    _image.sprite = BulletSettings.Icon;
                    _price.text = string.Empty;
                }
            }
        }
    }
}
