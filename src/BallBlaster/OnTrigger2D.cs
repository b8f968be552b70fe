/*
 * Forwards each 2D trigger entry to OnEnter with the other Collider2D, and does nothing when no
 * callback is set.
 */
namespace BallBlaster
{
    using System;
    using UnityEngine;

    public class OnTrigger2D : MonoBehaviour
    {
        public Action<Collider2D> OnEnter;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (OnEnter != null)
            {
                OnEnter(collision);
            }
        }
    }
}
