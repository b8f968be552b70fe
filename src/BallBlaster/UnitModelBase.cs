/*
 * Extends ModelBase with a unit's guns, hit effect and hit sound. Collisions reported by the base
 * class go out through OnHit, which UnitBase uses to apply damage, and can also fire a chosen gun,
 * play the hit effect and play a sound. UnitBase asks GunsDone before a dying unit is finished and
 * can stop all bullets.
 */
namespace BallBlaster
{
    using System;
    using UnityEngine;

    public class UnitModelBase : ModelBase
    {
        public Action<GameObject> OnHit;

        public GameObject ColissionContainer;

        [SerializeField]
        private Gun[] _guns;

        [SerializeField]
        private HitEffect _hitEffect;

        /// <summary>
        /// An index of -1 turns the sound or gun off; gun indexes outside the array are ignored as
        /// well.
        /// </summary>
        public int HitSoundIndex = -1;

        public int FireGunOnDeath = -1;

        public int FireGunOnHit = -1;

        public override void Init()
        {
            base.Init();

            if (_guns != null)
            {
                int count = _guns.Length;

                for (int i = 0; i < count; i++)
                {
                    _guns[i].Init();
                }
            }
        }

        protected override void CollisionEnterHandler(GameObject other)
        {
            if (OnHit != null)
            {
                OnHit(other);
            }

            if (FireGunOnHit >= 0 &&
                _guns != null &&
                FireGunOnHit < _guns.Length)
            {
                _guns[FireGunOnHit].Fire();
            }

            if (_hitEffect != null)
            {
                _hitEffect.Hit();
            }

            if (HitSoundIndex >= 0)
            {
                Ixrito.Core.SoundManager.PlaySound(HitSoundIndex, false);
            }
        }

        public void EnableCollider(bool enable)
        {
            // _collider comes from ModelBase; UnitBase turns it off when Health reaches zero.
            _collider.enabled = enable;
        }

        public bool GunsDone()
        {
            // True only when each gun either has all bullets stopped or is ready to fire; the loop
            // stops at the first gun that is neither.
            bool result = true;
            int count;

            if (_guns != null)
            {
                count = _guns.Length;

                for (int i = 0; result == true && i < count; i++)
                {
                    if (_guns[i].AllBulletsStopped() == false &&
                        _guns[i].ReadyToFire() == false)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        public override void StartDeathAnimation()
        {
            base.StartDeathAnimation();

            // The on-death gun fires as the death animation starts, and GunsDone keeps UnitBase
            // waiting until its bullets are done.
            if (FireGunOnDeath >= 0 &&
                _guns != null &&
                FireGunOnDeath < _guns.Length)
            {
                _guns[FireGunOnDeath].Fire();
            }
        }

        public void StopAllBullets()
        {
            if (_guns == null || _guns.Length == 0)
            {
                return;
            }

            for (int i = 0; i < _guns.Length; i++)
            {
                _guns[i].StopAllBullets();
            }
        }
    }
}
