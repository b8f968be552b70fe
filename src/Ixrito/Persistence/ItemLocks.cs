/*
 * Keeps the unlocked ids in a list that Unlock keeps free of duplicates, so IsItemLocked, Merge
 * and IsEqual can treat it as a set. Save writes an Int32 count followed by each id as a
 * length-prefixed string, and Load reads that layout back through Unlock after clearing.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixrito.Persistence
{
    /// <summary>
    /// The ids of the items that have been unlocked; every other id is locked.
    /// </summary>
    public class ItemLocks
    {
        private List<string> _unlocked = new List<string>();

        public bool IsItemLocked(string id)
        {
            return !_unlocked.Contains(id);
        }

        public void Unlock(string id)
        {
            if (!_unlocked.Contains(id))
            {
                _unlocked.Add(id);
            }
        }

        public void Clear()
        {
            _unlocked.Clear();
        }

        public void Merge(ItemLocks other)
        {
            foreach (string id in other._unlocked)
            {
                Unlock(id);
            }
        }

        public bool IsEqual(ItemLocks other)
        {
            // Equal counts plus every id here being found in other's list means the same set,
            // because neither list holds a duplicate; order does not matter, so [a, b] equals [b,
            // a].
            return _unlocked.Count == other._unlocked.Count && _unlocked.TrueForAll(other._unlocked.Contains);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(_unlocked.Count);
            foreach (string id in _unlocked)
            {
                writer.Write(id);
            }
        }

        public void Load(BinaryReader reader)
        {
            _unlocked.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Unlock(reader.ReadString());
            }
        }
    }
}
