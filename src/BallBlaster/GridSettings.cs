/*
 * Asset with grid dimensions, base prefabs and the pool of unit definitions, plus a helper that
 * picks one definition uniformly at random.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "GridSettings", menuName = "BallBlaster/GridSettings", order = 1)]
    public class GridSettings : ScriptableObject
    {
        public Gun BaseGunPrefab;
        public UnitBase BaseUnitPrefab;
        public UnitDefinition[] Units;

        public int GridWidth = 6;
        public int GridHeight = 11;
        public int GameOverRow = 10;
        public float KillBoxHeight = 2f;
        public int InsertionRow = -1;

        /// <summary>
        /// Draws from the caller's System.Random, so the caller controls the sequence. With an
        /// empty Units array, Next(0, 0) returns 0 and the index then throws.
        /// </summary>
        public UnitDefinition GetRandomUnit(System.Random random)
        {
            UnitDefinition unit = null;
            unit = Units[random.Next(0, Units.Length)];
            return unit;
        }
    }
}
