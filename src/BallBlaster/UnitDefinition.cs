/*
 * Asset grouping one unit type's model prefab choices, score mode, reward power-up, damage mask
 * and two behaviour flags.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "Unit1", menuName = "BallBlaster/Unit", order = 1)]
    public class UnitDefinition : ScriptableObject
    {
        public UnitModelBase[] ModelPrefab;
        public int ScoreMode;
        public PowerUp Reward;
        public int DamageMask = 1;
        public bool GameOverOnCrossingBorder = true;
        public bool CanSquashPlayer = true;
    }
}
