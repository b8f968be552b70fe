/*
 * Fixed-size pool of Projectile instances handed out in round-robin order. Init creates every
 * projectile up front and subscribes to each one's stop event, which is relayed through OnStopped.
 * ReplaceBullets destroys and recreates the whole pool for a new prefab, and CleanUp destroys it.
 * GetBullet never allocates; it recycles the next slot and stops it first.
 */
using UnityEngine;

namespace BallBlaster
{
    public class Magazine
    {
        private Projectile[] _bullets;
        private Projectile _prefab;
        /// <summary>
        /// Slot count set by Init; GetBullet, ReplaceBullets and StopAllBullets loop over this
        /// many.
        /// </summary>
        private int _maxBullets = 100;
        private int _currentBullet;

        public System.Action OnStopped;

        public void Init(Projectile prefab, int clipSize)
        {
            _maxBullets = clipSize;
            _prefab = prefab;
            _bullets = new Projectile[_maxBullets];
            for (int i = 0; i < _maxBullets; i++)
            {
                _bullets[i] = CreateBullet(prefab);
            }
            _currentBullet = 0;
        }

        /// <summary>
        /// The same prefab is a no-op. Otherwise each old bullet is unsubscribed before it is
        /// destroyed, so its stop event no longer reaches this magazine.
        /// </summary>
        public void ReplaceBullets(Projectile prefab)
        {
            if (_prefab == prefab)
            {
                return;
            }
            _prefab = prefab;
            for (int i = 0; i < _maxBullets; i++)
            {
                var bullet = _bullets[i];
                if (bullet != null)
                {
                    bullet.OnStopped -= ProjectileStoppedHandler;
                    if (bullet.gameObject != null)
                    {
                        GameObject.Destroy(bullet.gameObject);
                    }
                }
                _bullets[i] = CreateBullet(prefab);
            }
        }

        /// <summary>
        /// Init puts the projectile in READY, so its first StopMoving raises no stop event.
        /// </summary>
        private Projectile CreateBullet(Projectile prefab)
        {
            var bullet = GameObject.Instantiate(prefab);
            bullet.Init();
            bullet.OnStopped += ProjectileStoppedHandler;
            return bullet;
        }

        private void ProjectileStoppedHandler()
        {
            if (OnStopped != null)
            {
                OnStopped();
            }
        }

        public Projectile GetBullet()
        {
            // Example with 100 slots: the 101st call returns slot 0 again and stops it, which
            // raises a stop event if it was still flying.
            var b = _bullets[_currentBullet];
            b.StopMoving();
            _currentBullet++;
            if (_currentBullet >= _maxBullets)
            {
                _currentBullet = 0;
            }
            return b;
        }

        public void StopAllBullets()
        {
            for (int i = 0; i < _maxBullets; i++)
            {
                _bullets[i].StopMoving();
            }
        }

        /// <summary>
        /// After this the pool is gone, and Init must run again before GetBullet.
        /// </summary>
        public void CleanUp()
        {
            if (_bullets != null && _bullets.Length > 0)
            {
                for (int i = 0; i < _bullets.Length; i++)
                {
                    var bullet = _bullets[i];
                    if (bullet != null && bullet.gameObject != null)
                    {
                        GameObject.Destroy(bullet.gameObject);
                    }
                }
                _bullets = null;
            }
        }
    }
}
