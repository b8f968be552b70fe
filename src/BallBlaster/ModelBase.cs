/*
 * Base for visual models. Init hashes the configured animator parameter names, Start hooks the
 * collision catcher and OnDestroy unhooks it, and the methods drive bool parameters for idle,
 * directional hit and death animations. Subclasses override CollisionEnterHandler to react to
 * collisions. Init should run before Show, StartDeathAnimation or StartHitAnimation; until then
 * every ID is 0, and zero IDs are skipped.
 */
using UnityEngine;

namespace BallBlaster
{
    public class ModelBase : MonoBehaviour
    {
        [SerializeField] protected Animator _animator;
        [SerializeField] protected GameObject _graphicsContainer;
        [SerializeField] protected Health _health;
        [SerializeField] protected Collider2D _collider;
        [SerializeField] protected OnCollision2D _collisionCatcher;

        public string IdleAnimation;
        public string HitLeftAnimation;
        public string HitRightAnimation;
        public string HitTopAnimation;
        public string HitBottomAnimation;
        public string[] DeathAnimation;
        /// <summary>
        /// Hashes of the names above, filled by Init. Each is compared to 0 before use.
        /// </summary>
        protected int _idleAnimationID;
        protected int _hitLeftAnimationID;
        protected int _hitRightAnimationID;
        protected int _hitTopAnimationID;
        protected int _hitBottomAnimationID;
        /// <summary>
        /// Stays null when DeathAnimation is null or empty, which turns off all death-animation
        /// handling.
        /// </summary>
        protected int[] _deathAnimationID;

        [SerializeField] protected GameObject _deathEffectPrefab;
        public float DeathAnimationDelay = 2f;
        public bool HideInstantOnDeath;

        /// <summary>
        /// Keeps UnHook from removing a handler that Hook never added.
        /// </summary>
        private bool _hooked;

        private void Hook()
        {
            if (_collisionCatcher != null)
            {
                _collisionCatcher.OnEnter += CollisionEnterHandler;
                _hooked = true;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                if (_collisionCatcher != null)
                {
                    _collisionCatcher.OnEnter -= CollisionEnterHandler;
                }
                _hooked = false;
            }
        }

        protected virtual void Start()
        {
            Hook();
        }

        protected virtual void OnDestroy()
        {
            UnHook();
        }

        public virtual void Init()
        {
            // Hashing once here lets the animator calls use ints instead of strings.
            _idleAnimationID = Animator.StringToHash(IdleAnimation);
            _hitLeftAnimationID = Animator.StringToHash(HitLeftAnimation);
            _hitRightAnimationID = Animator.StringToHash(HitRightAnimation);
            _hitTopAnimationID = Animator.StringToHash(HitTopAnimation);
            _hitBottomAnimationID = Animator.StringToHash(HitBottomAnimation);
            if (DeathAnimation != null && DeathAnimation.Length > 0)
            {
                _deathAnimationID = new int[DeathAnimation.Length];
                for (int i = 0; i < DeathAnimation.Length; i++)
                {
                    _deathAnimationID[i] = Animator.StringToHash(DeathAnimation[i]);
                }
            }
        }

        public void SetHealth(int health)
        {
            if (_health != null)
            {
                _health.SetHealth(health);
            }
        }

        public void Show(bool show)
        {
            _graphicsContainer.SetActive(show);
            // When showing, every death bool is cleared and idle is set, so a model reused after
            // dying returns to idle.
            if (show && _animator != null)
            {
                if (_deathAnimationID != null)
                {
                    for (int i = 0; i < _deathAnimationID.Length; i++)
                    {
                        _animator.SetBool(_deathAnimationID[i], false);
                    }
                }
                if (_idleAnimationID != 0)
                {
                    _animator.SetBool(_idleAnimationID, true);
                }
            }
        }

        public void EnableAnimator(bool enable)
        {
            if (_animator != null)
            {
                _animator.enabled = enable;
            }
        }

        public virtual void StartDeathAnimation()
        {
            if (_health != null)
            {
                _health.gameObject.SetActive(false);
            }
            if (_deathEffectPrefab != null)
            {
                Instantiate(_deathEffectPrefab, transform.position, Quaternion.identity);
            }
            // HideInstantOnDeath skips all animator work. Otherwise the idle and hit bools are
            // cleared before one death bool is set.
            if (HideInstantOnDeath)
            {
                _graphicsContainer.SetActive(false);
            }
            else if (_animator != null)
            {
                if (_idleAnimationID != 0)
                {
                    _animator.SetBool(_idleAnimationID, false);
                }
                if (_hitLeftAnimationID != 0)
                {
                    _animator.SetBool(_hitLeftAnimationID, false);
                }
                if (_hitRightAnimationID != 0)
                {
                    _animator.SetBool(_hitRightAnimationID, false);
                }
                if (_hitBottomAnimationID != 0)
                {
                    _animator.SetBool(_hitBottomAnimationID, false);
                }
                if (_hitTopAnimationID != 0)
                {
                    _animator.SetBool(_hitTopAnimationID, false);
                }
                if (_deathAnimationID != null && _deathAnimationID.Length > 0)
                {
                    // Re-enables the animator in case EnableAnimator(false) turned it off. The int
                    // Random.Range excludes its upper bound, so any death entry can be picked.
                    _animator.enabled = true;
                    _animator.SetBool(_deathAnimationID[Random.Range(0, _deathAnimationID.Length)], true);
                }
            }
        }

        public void StartHitAnimation(Vector3 otherPos)
        {
            if (_animator != null)
            {
                // Picks one direction by priority: left, right, bottom, then top as the fallback.
                // Example: delta (-0.7, -0.9) counts as left, and (0.2, -0.3) falls through to top
                // because neither test reaches ±0.5.
                var delta = otherPos - transform.position;
                if (delta.x <= -0.5f && _hitLeftAnimationID != 0)
                {
                    _animator.SetBool(_hitLeftAnimationID, true);
                }
                else
                if (delta.x >= 0.5f && _hitRightAnimationID != 0)
                {
                    _animator.SetBool(_hitRightAnimationID, true);
                }
                else
                if (delta.y <= -0.5f && _hitBottomAnimationID != 0)
                {
                    _animator.SetBool(_hitBottomAnimationID, true);
                }
                else
                if (_hitTopAnimationID != 0)
                {
                    _animator.SetBool(_hitTopAnimationID, true);
                }
            }
        }

        /// <summary>
        /// Empty by default. Hook subscribes this virtual method, so overrides receive the
        /// catcher's enter events.
        /// </summary>
        protected virtual void CollisionEnterHandler(GameObject other)
        {

        }
    }
}
