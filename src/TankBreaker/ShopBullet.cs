/*
 * Shop entry asset pairing an icon with bullet settings; CreateAssetMenu adds it to the editor's
 * create menu.
 */
using BallBlaster;
using UnityEngine;
using Ixrito.Persistence;

namespace TankBreaker
{
    [CreateAssetMenu(fileName = "ShopBullet1", menuName = "TankBreaker/ShopBullet", order = 1)]
    public class ShopBullet : ScriptableItemLock
    {
        public Sprite Icon;
        public BulletSettings Bullet;
    }
}
