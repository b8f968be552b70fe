/*
 * Closes the generic cloud save sync over TankBreaker's sync data so it can be attached as a
 * component.
 */
using Ixrito.GPG;

public class GPGSyncPersistence : GPGSync<TankBreaker.TankBreakerSyncData>
{
}
