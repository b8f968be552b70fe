using Ixrito.Persistence;

namespace TankBreaker
{
    /// <summary>
    /// The game's save. TimeToSync marks progress changed in the shop (an unlock or a purchase),
    /// which is synced to the cloud when the player leaves the shop signed in.
    /// </summary>
    public class TankBreakerPersistence : PersistenceManager<TankBreakerSyncData>
    {
        public static bool TimeToSync;
    }
}
