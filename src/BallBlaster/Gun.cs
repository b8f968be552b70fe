/*
 * Fires bursts of projectiles from a pooled Magazine, run by a state machine that is stepped in
 * FixedUpdate. Init needs Settings and BulletConfig; it builds the magazine and an optional
 * GunModel, and the next fixed step resets the bullet count and enters READY. Fire() and Reload()
 * only raise flags that the state machine consumes: READY, optionally DELAYING_FIRE, then FIRING
 * and FILLING_CHAMBER alternating per bullet, then EMPTY, and Reload returns EMPTY to READY. A
 * pending bullet swap is applied only in READY or on reload. Projectile stop events are counted so
 * callers can poll AllBulletsStopped.
 */
using UnityEngine;

namespace BallBlaster
{
    public class Gun : MonoBehaviour
    {
        /// <summary>
        /// LIMBO lasts until Init succeeds, and INITIALIZING lasts a single fixed step. FIRING and
        /// FILLING_CHAMBER alternate once per bullet.
        /// </summary>
        private enum STATE { LIMBO, INITIALIZING, READY, FIRING, DELAYING_FIRE, FILLING_CHAMBER, EMPTY }

        public GunSettings Settings;
        public BulletSettings BulletConfig;
        /// <summary>
        /// Set by ReplaceBullets and held until UpdateBulletCount swaps it in, so the magazine is
        /// not rebuilt during a burst.
        /// </summary>
        private BulletSettings _newBulletConfig;
        /// <summary>
        /// Power-up multipliers are summed here. Any value below 1 is treated as 1 when damage is
        /// computed, so the default 0 means no scaling.
        /// </summary>
        private int _damageMultiplier;
        private int _damageIncrease;
        /// <summary>
        /// OR-ed into each bullet's DamageMask on top of BulletConfig.DamageMask.
        /// </summary>
        private int _damageMask;
        /// <summary>
        /// Pool size passed to Magazine.Init. A burst longer than this reuses slots, and GetBullet
        /// stops a reused projectile that is still flying.
        /// </summary>
        public int MagazineClipSize = 100;
        /// <summary>
        /// Overwritten with Settings.InitialNumberOfBullets by ResetBullets on the INITIALIZING
        /// step.
        /// </summary>
        public int TotalBullets = 15;
        /// <summary>
        /// Flat bonus added to every bullet's damage; ResetBullets sets it back to 0.
        /// </summary>
        public int Damage = 1;

        public Vector2 Direction = Vector2.zero;
        public float MoveSpeed = 10f;

        private GunModel _model;
        private Magazine _magazine = new Magazine();

        /// <summary>
        /// Copy of TotalBullets taken when a burst starts, so AddBulletCount during a burst only
        /// affects the next one.
        /// </summary>
        private int _bulletsToFire;
        private float _fireInterval = 0.1f;

        public float FireDelay;
        public bool RandomDirection;

        private Vector3 _moveTarget;

        [SerializeField] private Rigidbody2D _body;
        public bool Moving;

        [SerializeField] private STATE _state = STATE.LIMBO;

        private bool _fire;
        private bool _reload;

        private float _timeForNextBullet;
        private int _currentBullet;
        /// <summary>
        /// Stop events received since the burst began; AllBulletsStopped compares this with
        /// _bulletsToFire.
        /// </summary>
        private int _bulletsStopped;

        /// <summary>
        /// A negative value turns off the fire sound.
        /// </summary>
        public int FireSoundIndex = -1;

        public System.Action<GameObject> OnHit;
        public System.Action OnEmpty;

        public void Init(GunSettings settings, BulletSettings bulletSettings)
        {
            Settings = settings;
            BulletConfig = bulletSettings;
            Init();
        }

        /// <summary>
        /// Only stores the new config; UpdateBulletCount performs the swap later.
        /// </summary>
        public void ReplaceBullets(BulletSettings settings)
        {
            _newBulletConfig = settings;
        }

        public void Init()
        {
            // Without both assets the gun stays in LIMBO and FixedUpdate does nothing.
            if (Settings == null || BulletConfig == null)
            {
                return;
            }

            _magazine.OnStopped += ProjectileStoppedHandler;
            _magazine.Init(BulletConfig.ProjectilePrefab, MagazineClipSize);
            if (Settings.ModelPrefab != null)
            {
                _model = Instantiate(Settings.ModelPrefab, transform.position, Quaternion.identity, transform);
                _model.Init();
                // Collisions on the model reach OnHit through HitHandler.
                _model.OnEnter += HitHandler;
            }
            // Work that needs Settings values, such as the bullet count and fire interval, is
            // deferred to the next FixedUpdate.
            _state = STATE.INITIALIZING;
        }

        private void OnDestroy()
        {
            if (_magazine != null)
            {
                _magazine.CleanUp();
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            // Caps the step so the Lerp factor dt * MoveSpeed stays bounded. With a 0.02 step and
            // MoveSpeed 10 the factor is 0.2, so each step covers 20% of the remaining distance.
            if (dt > 0.1f)
            {
                dt = 0.1f;
            }
            float t = Time.fixedTime;
            switch (_state)
            {
                case STATE.LIMBO:
                    break;

                case STATE.INITIALIZING:
                    ResetBullets();
                    _fireInterval = Settings.FireInterval;
                    UpdateBulletCount();
                    // The target starts at the current position, so nothing moves until
                    // SetMoveTarget is called.
                    _moveTarget = transform.position;
                    _state = STATE.READY;
                    break;

                case STATE.READY:
                    // A pending swap wins over firing. _fire stays set, so the burst starts on the
                    // following step with the new bullets.
                    if (_newBulletConfig != null)
                    {
                        //do this before you can fire again to prevent trouble
                        UpdateBulletCount();
                    }
                    else
                    if (_fire)
                    {
                        _fire = false;
                        _currentBullet = 0;
                        _bulletsStopped = 0;
                        _bulletsToFire = TotalBullets;
                        if (_body != null)
                        {
                            // Cancels residual velocity so the gun holds still while it fires.
                            _body.velocity = Vector2.zero;
                        }
                        // With no delay, DELAYING_FIRE is skipped and the first bullet leaves on
                        // the next step.
                        if (FireDelay == 0f)
                        {
                            if (_model != null)
                            {
                                _model.Fire();
                            }
                            _state = STATE.FIRING;
                        }
                        else
                        {
                            _timeForNextBullet = t + FireDelay;
                            _state = STATE.DELAYING_FIRE;
                        }
                    }
                    else
                    if (_body != null && Moving)
                    {
                        //NOT too fast so you can see it move:
                        var t2 = dt * MoveSpeed;
                        _body.MovePosition(Vector2.Lerp(_body.position, _moveTarget, t2));
                    }

                    break;

                case STATE.DELAYING_FIRE:
                    if (t > _timeForNextBullet)
                    {
                        if (_model != null)
                        {
                            _model.Fire();
                        }
                        _state = STATE.FIRING;
                    }
                    break;

                case STATE.FIRING:
                    // Each FIRING step spends exactly one bullet, then FILLING_CHAMBER waits
                    // _fireInterval.
                    var bullet = _magazine.GetBullet();
                    bullet.transform.position = transform.position;
                    // Example: bullet damage 1, increase 2 and Damage 3 with multiplier 0 give
                    // (1+2+3)*1 = 6. With multiplier 2 the result is 12.
                    bullet.Damage = (BulletConfig.Damage + _damageIncrease + Damage) * ((_damageMultiplier < 1) ? 1 : _damageMultiplier);
                    bullet.DamageMask = (BulletConfig.DamageMask | _damageMask);
                    bullet.Speed = BulletConfig.Speed;
                    if (RandomDirection)
                    {
                        // Random angle in radians over a full circle; Projectile turns it into a
                        // direction with cos and sin.
                        bullet.Fire(Random.Range(0f, 2 * Mathf.PI));
                    }
                    else
                    {
                        bullet.Fire(Direction);
                    }
                    _timeForNextBullet = t + _fireInterval;
                    if (_model != null)
                    {
                        // Shows the bullets left after this one. With 15 to fire, the first shot
                        // shows 14 and the last shows 0.
                        _model.SetBulletCount(_bulletsToFire - (_currentBullet + 1));
                    }
                    if (FireSoundIndex >= 0)
                    {
                        Ixrito.Core.SoundManager.PlaySound(FireSoundIndex);
                    }
                    _state = STATE.FILLING_CHAMBER;
                    break;

                case STATE.FILLING_CHAMBER:
                    // _currentBullet only advances here, after the interval, so OnEmpty fires one
                    // interval after the last bullet leaves.
                    if (t >= _timeForNextBullet)
                    {
                        _currentBullet++;
                        if (_currentBullet >= _bulletsToFire)
                        {
                            if (OnEmpty != null)
                            {
                                OnEmpty();
                            }
                            // Stays EMPTY until Reload, while projectiles may still be moving,
                            // which AllBulletsStopped checks.
                            _state = STATE.EMPTY;
                        }
                        else
                        {
                            if (_model != null)
                            {
                                _model.Fire();
                            }
                            _state = STATE.FIRING;
                        }
                    }
                    break;

                case STATE.EMPTY:
                    if (_reload)
                    {
                        _reload = false;
                        // Applies any pending swap and shows the current TotalBullets before
                        // firing is allowed again.
                        UpdateBulletCount();
                        _state = STATE.READY;
                    }
                    break;
            }
        }

        public void AddBulletCount(int bullets)
        {
            // Takes effect at the next burst, because _bulletsToFire is only copied when firing
            // starts.
            TotalBullets += bullets;
        }

        public void AddDamage(int damage)
        {
            Damage += damage;
        }

        /// <summary>
        /// Also swaps in a pending BulletConfig and rebuilds the pool with its prefab.
        /// Magazine.ReplaceBullets returns early if the prefab has not changed.
        /// </summary>
        private void UpdateBulletCount()
        {
            if (_newBulletConfig != null)
            {
                BulletConfig = _newBulletConfig;
                _newBulletConfig = null;
                _magazine.ReplaceBullets(BulletConfig.ProjectilePrefab);
            }
            if (_model != null)
            {
                _model.SetBulletCount(TotalBullets);
            }
        }

        /// <summary>
        /// Counts any projectile of this magazine that goes from FIRED to STOPPED, including those
        /// stopped by StopAllBullets or by slot reuse.
        /// </summary>
        private void ProjectileStoppedHandler()
        {
            _bulletsStopped++;
        }

        private void HitHandler(GameObject other)
        {
            if (OnHit != null)
            {
                OnHit(other);
            }
        }

        [ContextMenu("FIRE")]
        public void Fire()
        {
            _fire = true;
        }

        public void Reload()
        {
            _reload = true;
        }

        #region interface for Battle Bail

        public void ResetBullets()
        {
            // Runs on the INITIALIZING step and also clears the damage bonus.
            TotalBullets = Settings.InitialNumberOfBullets;
            Damage = 0;
        }

        public bool AllBulletsStopped()
        {
            // True only once the burst has finished and at least as many stop events as bullets
            // fired have arrived.
            return (_state == STATE.EMPTY && _bulletsStopped >= _bulletsToFire);
        }

        public bool ReadyToFire()
        {
            // False while a fire request is queued but not yet consumed.
            return (_state == STATE.READY && !_fire);
        }

        public void StartDeathEffect()
        {
            if (_model != null)
            {
                _model.StartDeathAnimation();
            }
        }

        public void ShowModel(bool show)
        {
            if (_model != null)
            {
                _model.Show(show);
            }
        }

        public void SetMoveTarget(Vector3 moveTargetPos)
        {
            // Keeps the current y and z, so the gun only slides horizontally.
            _moveTarget = new Vector3(moveTargetPos.x, transform.position.y, transform.position.z);
        }

        public void SetColliderToTrigger(bool trigger)
        {
            if (_model != null)
            {
                _model.SetColliderToTrigger(trigger);
            }
        }

        public void StopAllBullets()
        {
            _magazine.StopAllBullets();
        }

        public void EnableAnimator(bool enable)
        {
            if (_model != null)
            {
                _model.EnableAnimator(enable);
            }
        }

        public void AlignTurret(Vector3 direction)
        {
            if (_model != null)
            {
                _model.AlignTurret(direction);
            }
        }

        public void AddDamageModifier(PowerUp powerUp)
        {
            _damageIncrease += powerUp.DamageBoost;
            // Multipliers add rather than multiply: two power-ups with multiplier 2 give 4.
            _damageMultiplier += powerUp.DamageMultiplier;
            // Masks combine by bitwise OR; ResetDamageModifier clears all three values.
            _damageMask |= powerUp.DamageMask;
        }

        public void ResetDamageModifier()
        {
            _damageIncrease = 0;
            _damageMultiplier = 0;
            _damageMask = 0;
        }

        #endregion

    }
}
