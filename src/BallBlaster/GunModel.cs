/*
 * Visual part of a gun: it plays the muzzle flash, shows the remaining bullet count as text,
 * rotates the turret, and forwards collisions from ModelBase's catcher through OnEnter. Each
 * method checks its reference for null before using it.
 */
using UnityEngine;

namespace BallBlaster
{
    public class GunModel : ModelBase
    {
        [SerializeField] private TextMesh _bulletCountText;
        [SerializeField] private Transform _turret;
        public Vector3 TurretAimOffset = Vector3.zero;
        [SerializeField] private ParticleSystem _muzzelFlash;

        public System.Action<GameObject> OnEnter;

        public void Fire()
        {
            if (_muzzelFlash != null)
            {
                _muzzelFlash.Play();
            }
        }

        /// <summary>
        /// Overrides the empty base hook; Gun subscribes to OnEnter to pass hits on.
        /// </summary>
        protected override void CollisionEnterHandler(GameObject other)
        {
            if (OnEnter != null)
            {
                OnEnter(other);
            }
        }

        public void SetColliderToTrigger(bool trigger)
        {
            if (_collider != null)
            {
                _collider.isTrigger = trigger;
            }
        }

        public void SetBulletCount(int bulletCount)
        {
            if (_bulletCountText != null)
            {
                _bulletCountText.text = bulletCount.ToString();
            }
        }

        public void AlignTurret(Vector3 direction)
        {
            if (_turret != null)
            {
                // Writes Euler angles in degrees, so direction is an angle triple rather than an
                // aim vector, and TurretAimOffset is added per axis.
                _turret.localEulerAngles = direction + TurretAimOffset;
            }
        }
    }
}
