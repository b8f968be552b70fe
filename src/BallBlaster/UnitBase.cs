/*
 * Drives one grid unit from setup to removal. Init stores the settings, grid piece, health and
 * speed, spawns one of the model prefabs at random, and wires the model's hit callback to
 * HitHandler. Hits lower Health at once but are queued; Update, while IDLE, drains the queue once
 * per frame, reports the combined hit, and starts dying when Health reaches zero. DYING waits out
 * the death delay and the guns, and DEAD then waits for CleanUp before the GameObject is
 * destroyed. A unit that moves past SelfDestructY asks for clean-up and skips dying.
 */
namespace BallBlaster
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;

    public class UnitBase : MonoBehaviour
    {
        public UnitDefinition Settings;
        public GridPiece GridReference;

        public int Health;
        public bool Invincible;

        protected UnitModelBase _model;

        /// <summary>
        /// OnDead fires when dying has finished; OnKilled, with the same signature, fires as soon
        /// as Health reaches zero.
        /// </summary>
        public UnitBase.DeadDelegate OnDead;

        public Action<UnitBase> OnCleanUpRequest;

        public UnitBase.HitDelegate OnHit;

        public UnitBase.DeadDelegate OnKilled;

        // state
        private enum STATE
        {
            /// <summary>
            /// LIMBO is the default before Init; Update has no case for it, so a unit that was
            /// never initialised does nothing.
            /// </summary>
            LIMBO,
            IDLE,
            DEAD,
            DYING,
            DESTROYED,
        }

        private STATE _state;

        /// <summary>
        /// Grid row past which an idle unit is removed without dying.
        /// </summary>
        public int SelfDestructY = 7;

        private bool _cleanUp;

        private float _timeToCleanUp;

        /// <summary>
        /// Filled by HitHandler from collision callbacks and emptied by HitQueueHandler in Update.
        /// </summary>
        protected List<HitEvent> _hitQueue = new List<HitEvent>();

        public void Init(UnitDefinition settings, GridPiece gridRef, int health, int speed)
        {
            GridReference = gridRef;
            Settings = settings;
            Invincible = false;

            GridReference.MoveSpeed = speed;
            this.Health = health;

            if (settings.ModelPrefab != null &&
                settings.ModelPrefab.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so this picks any
                // index of the prefab array.
                _model = Instantiate(Settings.ModelPrefab[UnityEngine.Random.Range(0, settings.ModelPrefab.Length)], Vector3.zero, Quaternion.identity, transform);
                _model.OnHit += HitHandler;
                _model.SetHealth(this.Health);

                // Lets other colliders find this unit from the model's collision object.
                UnitColissionInterface ci = _model.ColissionContainer.AddComponent<UnitColissionInterface>();
                ci.Unit = this;

                _model.Init();
            }

            _state = STATE.IDLE;
        }

        public void CleanUp()
        {
            _cleanUp = true;
        }

        public void UpdatePosition(Vector3 gridOrigin)
        {
            if (GridReference != null)
            {
                // Rows go downward: y is the origin minus PosY, while x adds PosX.
                transform.position = new Vector3(gridOrigin.x + GridReference.PosX, gridOrigin.y - GridReference.PosY, gridOrigin.z);
            }
        }

        public bool OnOrOverGameOverRow(int row)
        {
            // Only units whose settings allow it can end the game, and only once they reach or
            // pass the given row.
            if (Settings.GameOverOnCrossingBorder == true &&
                GridReference.GridY >= row)
            {
                return true;
            }

            return false;
        }

        public bool ReadyForNextWave()
        {
            // A unit that is dying, or dead but not yet destroyed, holds back the next wave.
            return (_state == STATE.IDLE || _state == STATE.DESTROYED);
        }

        private void Update()
        {
            switch (_state)
            {
                case STATE.IDLE:

                    // this causes a problem on the last row before game over, but the settings should be setup such that it never gets into this state after the game over state
                    if (GridReference.GridY > SelfDestructY)
                    {
                        if (OnCleanUpRequest != null)
                        {
                            OnCleanUpRequest(this);
                        }

                        _state = STATE.DEAD;
                        break;
                    }

                    HitQueueHandler();

                    // HitHandler clamps Health to zero, so equality is enough here.
                    if (Health == 0)
                    {
                        if (OnKilled != null)
                        {
                            OnKilled(this);
                        }

                        // Clean-up time is now plus the model's death delay; without a model the
                        // unit can leave DYING on the next frame.
                        _timeToCleanUp = Time.timeSinceLevelLoad;

                        if (_model != null)
                        {
                            _model.StartDeathAnimation();

                            _timeToCleanUp += _model.DeathAnimationDelay;
                        }

                        _state = STATE.DYING;
                    }

                    break;
                case STATE.DYING:

                    if (Time.timeSinceLevelLoad > _timeToCleanUp)
                    {
                        // Also waits for the model's guns, so bullets fired on death can finish
                        // first.
                        if (_model == null || _model.GunsDone())
                        {
                            if (OnDead != null)
                            {
                                OnDead(this);
                            }

                            _state = STATE.DEAD;  // have to wait until the timer is up to switch to dead so the death animation can play
                        }
                    }

                    break;

                case STATE.DEAD:

                    // Destruction happens only after CleanUp is called; the unit then stays
                    // DESTROYED.
                    if (_cleanUp == true)
                    {
                        _state = STATE.DESTROYED;
                        Destroy(gameObject);
                    }
                    break;

                case STATE.DESTROYED:
                    break;

            }
        }

        /// <summary>
        /// One hit as recorded by HitHandler: the damage actually taken, the damage mask and where
        /// the other object was.
        /// </summary>
        public struct HitEvent
        {
            public int Damage;

            public int DamageMask;

            public Vector3 OtherPos;

            public HitEvent(int damage, int damageMask, Vector3 otherPos)
            {
                Damage = damage;
                DamageMask = damageMask;
                OtherPos = otherPos;
            }
        }

        private void HitQueueHandler()
        {
            HitEvent evt = new HitEvent();
            int totalDamage = 0;
            int damageMask = 0;
            evt.OtherPos = Vector3.zero;

            // All hits from one frame become a single report: damage summed, masks OR'ed together,
            // and the position of the last hit used.
            if (_hitQueue.Count > 0)
            {
                do
                {
                    evt = _hitQueue[0];

                    totalDamage += evt.Damage;
                    damageMask |= evt.DamageMask;
                    evt.OtherPos = evt.OtherPos;

                    _hitQueue.RemoveAt(0);
                }
                while (_hitQueue.Count > 0);

                _model.StartHitAnimation(evt.OtherPos);
                // Health was already lowered in HitHandler; this only passes the new value to the
                // model.
                _model.SetHealth(this.Health);

                if (OnHit != null)
                {
                    OnHit(this, totalDamage, damageMask, evt.OtherPos);
                }
            }
        }

        private void HitHandler(GameObject other)
        {
            int damage = 0;
            int damageMask = Settings.DamageMask;

            // Hits after death are ignored, and only objects with a Projectile count.
            if (Health > 0)
            {
                Projectile projectile = other.GetComponent<Projectile>();

                if (projectile != null)
                {
                    // A blocked hit (invincible, or no shared mask bit) still queues an event with
                    // zero damage and the unit's own mask, so the hit is still shown.
                    if (Invincible == false &&
                        (projectile.DamageMask & Settings.DamageMask) != 0)
                    {
                        Health -= projectile.Damage;
                        damage = projectile.Damage;
                        damageMask = projectile.DamageMask;

                        if (Health <= 0)
                        {
                            // Reports only the health that was left: 3 health hit for 5 gives
                            // Health -2 and damage 5 + (-2) = 3, then Health becomes 0.
                            damage += Health;
                            Health = 0;

                            // The collider is turned off so no further hits arrive while the unit
                            // dies.
                            _model.EnableCollider(false);
                        }
                    }

                    _hitQueue.Add(new HitEvent(damage, damageMask, other.transform.position));
                }
            }
        }

        /// <summary>
        /// Stop any bullets that might be in flight
        /// </summary>
        public void StopAllBullets()
        {
            if (_model != null)
            {
                _model.StopAllBullets();
            }
        }

        public delegate void DeadDelegate(UnitBase unit);

        public delegate void HitDelegate(UnitBase unit, int damage, int damageMask, Vector3 hitPos);
    }
}
