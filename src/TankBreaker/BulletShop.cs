/*
 * Builds the bullet shop list from every ShopBullet asset under the BulletShopItems resources
 * folder and keeps one item selected. Init must run first. It fills the list, restores the saved
 * selection from PlayerPrefs and starts tracking the block balance. Button clicks only record the
 * clicked item, and the next Update applies the selection. That step unselects the other items,
 * stores the chosen ID and raises OnBulletSelected with the bullet's settings. The money label
 * follows the persistence layer's static block-change event until the shop is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using BallBlaster;
using Ixrito.Persistence;

namespace TankBreaker
{
    public class BulletShop : MenuBase
    {
        [SerializeField]
        private BulletShopItem _itemPrefab;

        [SerializeField]
        private ShopBullet[] _shopBullets;

        [SerializeField]
        private Text _money;

        [SerializeField]
        private StarBuyer _starBuyer;

        [SerializeField]
        private Transform _scrollContent;

        [SerializeField]
        private Text _price1;

        [SerializeField]
        private Text _price2;
        
        /// <summary>
        /// Set by a button click and consumed by the next Update, so selection always runs from the
        /// frame loop rather than inside the UI click callback.
        /// </summary>
        private BulletShopItem _itemToSelect;
        private List<BulletShopItem> _items = new List<BulletShopItem>();
        private BulletShopItem _selectedItem;

        public Action<BulletSettings> OnBulletSelected;

        /// <summary>
        /// PlayerPrefs key under which the selected bullet's ID is stored, so the choice survives
        /// restarts.
        /// </summary>
        private string SelectedBulletKey = "SELECTED_BULLET";
        /// <summary>
        /// Filled by SetupItems from the ShopBullet marked UnlockedByDefault, and used whenever the
        /// saved ID is locked or was never stored.
        /// </summary>
        private string _defaultBulletID = string.Empty;
        private bool _hooked;

        /// <summary>
        /// SetupItems must come before SelectItem, because it fills _items and sets
        /// _defaultBulletID, which the string lookup reads.
        /// </summary>
        public void Init()
        {
            SetupItems();
            SelectItem(PlayerPrefs.GetString(SelectedBulletKey, _defaultBulletID));
            Hook();
            _money.text = PersistenceManager<TankBreakerSyncData>.Data.Blocks.ToString();
        }

        private void Hook()
        {
            // The guard keeps repeated Init calls from adding BlocksChangedHandler to the static
            // event more than once.
            if (_hooked == false)
            {
                PersistenceManager<TankBreakerSyncData>.OnBlocksChanged += BlocksChangedHandler;
                _hooked = true;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                PersistenceManager<TankBreakerSyncData>.OnBlocksChanged -= BlocksChangedHandler;
                _hooked = false;
            }
        }

        /// <summary>
        /// If several clicks land within one frame, only the last one recorded is applied.
        /// </summary>
        private void Update()
        {
            if (_itemToSelect != null)
            {
                SelectItem(_itemToSelect);
                _itemToSelect = null;
            }
        }

        private void OnDestroy()
        {
            UnHook();
        }

        private void BlocksChangedHandler(int blocks)
        {
            _money.text = PersistenceManager<TankBreakerSyncData>.Data.Blocks.ToString();
        }

        /// <summary>
        /// A locked ID falls back to the default ID, and the first item whose settings ID matches
        /// is selected. If nothing matches, for example when no asset is unlocked by default and
        /// the fallback is empty, nothing is selected and the stored preference is left unchanged.
        /// </summary>
        private void SelectItem(string ID)
        {
            int i;
            int count = _items.Count;
            bool done = false;

            if (PersistenceManager<TankBreakerSyncData>.Data.Items.IsItemLocked(ID))
            {
                ID = _defaultBulletID;
            }

            for (i = 0; done == false && i < count; i++)
            {
                if (_items[i].BulletSettings.ID.Equals(ID))
                {
                    BulletShopItem item = _items[i];
                    SelectItem(item);
                    done = true;
                }
            }
        }

        private void SelectItem(BulletShopItem item)
        {
            if (item != null)
            {
                // Selection, persistence and the OnBulletSelected callback all happen only when
                // item.Unlock() returns true. Otherwise the previous selection stays in place.
                if (item.Unlock())
                {
                    int i;
                    int count = _items.Count;
                    for (i = 0; i < count; i++)
                    {
                        _items[i].Select(false);
                    }

                    item.Select(true);

                    PlayerPrefs.SetString(SelectedBulletKey, item.BulletSettings.ID);

                    if (OnBulletSelected != null)
                    {
                        OnBulletSelected(item.BulletSettings.Bullet);
                    }
                }
            }
        }

        /// <summary>
        /// Editor context-menu helper that adds 300 blocks through the persistence manager, which
        /// in turn raises the block-change event that refreshes the label.
        /// </summary>
        [ContextMenu("Add coins")]
        private void Addcoins()
        {
            PersistenceManager<TankBreakerSyncData>.AddBlocks(300);
        }

        private void SetupItems()
        {
            // The loaded assets replace whatever array was assigned in the inspector, and _items
            // is cleared so that a repeated call does not keep stale entries.
            _shopBullets = Resources.LoadAll<ShopBullet>("BulletShopItems");
            _items.Clear();
            int shopBulletsCount = _shopBullets.Length;
            for (int i = 0; i < shopBulletsCount; i++)
            {
                ShopBullet shopBullet = _shopBullets[i];
                // The loop overwrites this ID each time, so if several assets are unlocked by
                // default, the last one loaded wins.
                if (shopBullet.UnlockedByDefault)
                {
                    _defaultBulletID = shopBullet.ID;
                }
                AddItemButton(Instantiate(_itemPrefab, _scrollContent), shopBullet);
            }
        }

        private void AddItemButton(BulletShopItem item, ShopBullet bullet)
        {
            item.BulletSettings = bullet;
            item.UpdateLock();

            Button button = item.GetComponent<Button>();
            // The lambda captures this specific item, so each button reports its own entry to
            // ItemClickedHandler.
            button.onClick.AddListener(() => ItemClickedHandler(item));

            _items.Add(item);
        }
        
        private void ItemClickedHandler(BulletShopItem item)
        {
            _itemToSelect = item;
        }

        /// <summary>
        /// The two price labels are refreshed from the star buyer's products 0 and 1 every time the
        /// shop is shown.
        /// </summary>
        public override void Show(bool show)
        {
            base.Show(show);

            if (show)
            {
                _price1.text = _starBuyer.GetPrice(0);
                _price2.text = _starBuyer.GetPrice(1);
            }
        }
    }
}
