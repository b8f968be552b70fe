/*
 * Destroys its GameObject SelfDestructTime seconds after the component starts.
 */
namespace BallBlaster
{
    using UnityEngine;

    public class SelfDestruct : MonoBehaviour
    {
        public float SelfDestructTime = 1f;

        private void Start()
        {
            Destroy(gameObject, SelfDestructTime);
        }
    }
}
