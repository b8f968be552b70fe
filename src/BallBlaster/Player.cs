/*
 * Empty MonoBehaviour whose Start and Update contain no code.
 */
using UnityEngine;

namespace BallBlaster
{
    public class Player : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
