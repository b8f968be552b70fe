/*
 * Editor-created asset with a bullet's prefab, damage, damage mask and speed, which Gun reads on
 * every shot.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "Bullet1", menuName = "BallBlaster/Bullet", order = 1)]
    public class BulletSettings : ScriptableObject
    {
        public Projectile ProjectilePrefab;
        public int Damage = 1;
        public int DamageMask = 1;
        public float Speed = 20f;
    }
}
