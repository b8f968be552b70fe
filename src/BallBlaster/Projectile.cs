/*
 * Physics-driven bullet with a small state machine. Init puts it in READY, Fire launches it with a
 * velocity and turns on its visuals and collider, and StopMoving hides and freezes it. OnStopped
 * is raised only on the change from FIRED to STOPPED, so stopping an idle bullet raises nothing.
 * While fired, collisions relaunch the body when it bounces too often or slows down.
 */
using UnityEngine;

namespace BallBlaster
{
    public class Projectile : MonoBehaviour
    {
        private enum STATE { LIMBO, READY, FIRED, STOPPED }
        public int Damage = 1;
        public int DamageMask = 1;
        public float Speed = 10f;
        [SerializeField] private int _collisions;
        [SerializeField] private Collider2D _collider;
        [SerializeField] private Rigidbody2D _body;
        [SerializeField] private GameObject _graphicsContainer;
        [SerializeField] private SpriteRenderer _sprite;
        /// <summary>
        /// Compared against the squared speed; Fire sets it to twice Speed. Example: Speed 20 gives
        /// 40, so below about 6.3 units per second the bullet counts as stalled.
        /// </summary>
        private float _stillSpeed;

        public System.Action OnStopped;

        private STATE _state;

        public void Init()
        {
            _state = STATE.READY;
        }

        public void StopMoving()
        {
            _graphicsContainer.SetActive(false);
            if (_collider != null)
            {
                _collider.enabled = false;
            }
            // Kinematic with zeroed velocity keeps a pooled bullet still while it is hidden.
            _body.isKinematic = true;
            _body.velocity = Vector2.zero;
            _body.angularVelocity = 0f;
            if (_state == STATE.FIRED)
            {
                _collisions = 0;
                if (OnStopped != null)
                {
                    OnStopped();
                }
                _state = STATE.STOPPED;
            }
        }

        public void Fire(Vector2 direction)
        {
            _collisions = 0;
            _body.isKinematic = false;
            _body.gravityScale = 0.01f;
            _body.velocity = direction * Speed;
            _graphicsContainer.SetActive(true);
            if (_collider != null)
            {
                _collider.enabled = true;
            }
            _stillSpeed = Speed * 2f;
            _state = STATE.FIRED;
        }

        public void Fire(float angle)
        {
            // Angle in radians; 0 points along +x.
            Fire(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)));
        }

        public void SetSprite(Sprite sprite)
        {
            if (_sprite != null)
            {
                _sprite.sprite = sprite;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            _collisions++;
            if (_state == STATE.FIRED)
            {
                // After more than 50 contacts, or once stalled, the body is relaunched at full
                // Speed. Random.value lies between 0 and 1, so the new angle is 0 to about 57
                // degrees.
                if (_collisions > 50 || _body.velocity.sqrMagnitude < _stillSpeed)
                {
                    var angle = Random.value;
                    _body.velocity = new Vector2(Mathf.Cos(angle) * Speed, Mathf.Sin(angle) * Speed);
                    _collisions = 0;
                }
            }
            // Contact with layer 9 plays sound 0 in any state.
            if (collision.gameObject.layer == 9)
            {
                Ixrito.Core.SoundManager.PlaySound(0);
            }
        }
    }
}
