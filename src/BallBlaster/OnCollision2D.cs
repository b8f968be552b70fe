/*
 * Forwards every 2D collision and trigger entry to OnEnter with the other GameObject, and does
 * nothing when no callback is set.
 */
namespace BallBlaster
{
    using System;
    using UnityEngine;

    public class OnCollision2D : MonoBehaviour
    {
        public Action<GameObject> OnEnter;

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (OnEnter != null)
            {
                OnEnter(collision.gameObject);
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (OnEnter != null)
            {
                OnEnter(collision.gameObject);
            }
        }
    }
}
