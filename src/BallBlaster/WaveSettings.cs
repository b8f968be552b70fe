/*
 * Asset that tunes unit spawning per wave. Each Category turns wave progress into a spawn weight
 * through two curves and its limits, and fills a UnitSettings with a random unit, its move speed
 * and stepped hit points. The outer GetWeight turns a wave number into progress by dividing by
 * MaxWave, and Category.GetWeight caps that at 1. The curves therefore stop changing after
 * MaxWave, while HitPoints, which take the raw wave, keep growing.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "WaveSettings", menuName = "BallBlaster/WaveSettings", order = 1)]
    public class WaveSettings : ScriptableObject
    {
        [Header("After this wave the statistics will remain static. Wave/BallCount/HitPoints will still increase")]
        public int MaxWave = 200;
        [System.Serializable]
        public class Category
        {
            [Space]
            [Tooltip("Name is not used, for your reference only")]
            public string Name;

            [Space]
            public UnitDefinition[] Units;

            [Space]
            [Tooltip("This is, for example, to avoid a breakable object beeing enclosed by unbreakable objects:")]
            public int MinimumWavesBetweenEachSpawn;

            [Space]
            public AnimationCurve SpawnChanceDistribution;
            public AnimationCurve WeightDistribution;

            public HitPoints MinHitPoints;
            public HitPoints MaxHitPoints;
            public int MaxPerWave = 1;
            public int WeightFactor = 1;
            public int MoveSpeed = 1;

            public float GetWeight(float wave, int spawnedThisWave, int wavesAfterLastSpawn)
            {
                //returns 0 to show: NOT in this wave
                if (wave > 1f) { wave = 1f; }
                // A wavesAfterLastSpawn of -1 bypasses the spacing check.
                if (spawnedThisWave < MaxPerWave && (wavesAfterLastSpawn == -1 || wavesAfterLastSpawn >= MinimumWavesBetweenEachSpawn))
                {
                    var chance = SpawnChanceDistribution.Evaluate(wave);
                    var weight = WeightDistribution.Evaluate(wave);
                    // Example: chance 0.5, weight 0.8 and WeightFactor 2 give 0.8. A 0 from either
                    // curve leaves the category out.
                    return chance * weight * WeightFactor;
                }
                return 0f;
            }

            public void GetUnit(ref UnitSettings unit, int wave)
            {
                // Unity's int Range excludes its max, so every entry can be picked. The max + 1
                // below makes the hit-point range inclusive.
                unit.Unit = Units[UnityEngine.Random.Range(0, Units.Length)];
                unit.MoveSpeed = MoveSpeed;
                var min = MinHitPoints.GetValue(wave);
                var max = MaxHitPoints.GetValue(wave);
                if (min < max)
                {
                    unit.HitPoints = UnityEngine.Random.Range(min, max + 1);
                }
                else
                {
                    // When min is not below max, max is used, so equal or reversed bounds give
                    // max.
                    unit.HitPoints = max;
                }
            }
        }

        [System.Serializable]
        public class HitPoints
        {
            public int Start = 1;
            public int PerWaves = 1;
            public int Increment = 1;

            public int GetValue(int wave)
            {
                int collisions = Start;
                if (PerWaves != 0 && wave > 0)
                {
                    // Integer division makes the steps. Example: Start 1, PerWaves 3, Increment 2
                    // give 1 for waves 1 to 3, 3 for waves 4 to 6, and 5 at wave 7.
                    collisions += (int)((wave - 1) / PerWaves) * Increment;
                }
                return collisions;
            }
        }

        /// <summary>
        /// Filled by Category.GetUnit, which writes its fields, so the caller must pass an existing
        /// instance.
        /// </summary>
        public class UnitSettings
        {
            public UnitDefinition Unit;
            public int HitPoints;
            public int MoveSpeed;
        }

        public AnimationCurve MinUnitsPerWave;
        public AnimationCurve MaxUnitsPerWave;
        public Category[] Categories;

        public float GetWeight(int catergory, int wave, int spawnedThisWave, int wavesAfterLastSpawn)
        {
            // The wave * 1f forces float division: wave 50 with MaxWave 200 gives progress 0.25.
            var weight = Categories[catergory].GetWeight(wave * 1f / MaxWave, spawnedThisWave, wavesAfterLastSpawn);
            return weight;
        }
    }
}
