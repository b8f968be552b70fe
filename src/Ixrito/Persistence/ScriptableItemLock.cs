using UnityEngine;

namespace Ixrito.Persistence
{
    /// <summary>
    /// An item that stays locked until it is unlocked with blocks, unless it is unlocked by
    /// default.
    /// </summary>
    public class ScriptableItemLock : ScriptableObject
    {
        public string ID;
        public bool UnlockedByDefault;
        public int BlockPrice;
    }
}
