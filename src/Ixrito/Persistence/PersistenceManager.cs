using System;
using System.IO;
using UnityEngine;

namespace Ixrito.Persistence
{
    /// <summary>
    /// Keeps the save (Data) in a file under Application.persistentDataPath, in SyncDataBase's own
    /// binary form. Changes mark it dirty, and saving dirty data advances SaveTag so the cloud sync
    /// can tell which save is newer.
    /// </summary>
    public class PersistenceManager<T> where T : SyncDataBase, new()
    {
        private const string FileName = "persistent.bin";

        private static bool _dirty;

        public static T Data = new T();

        public static Action<int> OnBlocksChanged;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        /// <summary>
        /// A missing or unreadable file starts a new save that belongs to no account.
        /// </summary>
        public static void Load()
        {
            Data = new T();
            Data.SetToDefault("none");
            _dirty = false;

            if (File.Exists(FilePath))
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath)))
                    {
                        Data.Load(reader);
                    }
                }
                catch (Exception)
                {
                    Data.SetToDefault("none");
                }
            }
        }

        public static void Save()
        {
            if (_dirty)
            {
                _dirty = false;
                Data.SaveTag++;
            }

            Directory.CreateDirectory(Application.persistentDataPath);
            using (BinaryWriter writer = new BinaryWriter(File.Create(FilePath)))
            {
                Data.Save(writer);
            }
        }

        public static void SaveIfDirty()
        {
            SaveIfDirty(false);
        }

        /// <summary>
        /// force writes the file even when nothing has changed.
        /// </summary>
        public static void SaveIfDirty(bool force)
        {
            if (_dirty || force)
            {
                Save();
            }
        }

        public static void SetDirty()
        {
            _dirty = true;
        }

        public static void AddBlocks(int blocks)
        {
            Data.Blocks += blocks;
            SetDirty();

            if (OnBlocksChanged != null)
            {
                OnBlocksChanged(Data.Blocks);
            }
        }

        public static bool ItemIsLocked(ScriptableItemLock item)
        {
            return !item.UnlockedByDefault && Data.Items.IsItemLocked(item.ID);
        }

        /// <summary>
        /// Spends the item's price only when there are enough blocks; false leaves it locked.
        /// </summary>
        public static bool UnlockItemWithBlocks(ScriptableItemLock item)
        {
            bool unlocked = false;

            if (Data.Blocks >= item.BlockPrice)
            {
                Data.Items.Unlock(item.ID);
                AddBlocks(-item.BlockPrice);
                unlocked = true;
            }

            return unlocked;
        }
    }
}
