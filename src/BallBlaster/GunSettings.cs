/*
 * Asset with a gun's model prefab, starting bullet count and seconds between shots.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "Gun1", menuName = "BallBlaster/Gun", order = 1)]
    public class GunSettings : ScriptableObject
    {
        public GunModel ModelPrefab;
        public int InitialNumberOfBullets = 15;
        public float FireInterval = 0.05f;
    }
}
