/*
 * Asset describing a power-up. Gun.AddDamageModifier reads DamageBoost and DamageMultiplier,
 * adding them up, and DamageMask, combining it by OR.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "PowerUp1", menuName = "BallBlaster/PowerUp", order = 1)]
    public class PowerUp : ScriptableObject
    {
        [Header("These are instant and ignore TurnDuration:")]
        public int BulletIncrease;
        public int CurrencyIncrease;
        public int DamageIncrease;

        public int DamageBoost;
        public int DamageMultiplier;
        /// <summary>
        /// Bit flags OR-ed into the gun's damage mask.
        /// </summary>
        public int DamageMask = 1;
        public int AimLineSegmentsIncrease;

        public int CustomActionID;
        public int TurnDuration;
    }
}
