/*
 * Decides how many units a wave gets and which units they are. Init sizes two per-category
 * counters from WaveSettings: units spawned in the current wave, and the last wave each category
 * appeared in, with -1 for never. ResetForNewGame clears both, while ResetForNextWave clears only
 * the per-wave counts. GetUnit asks the settings for each category's weight from these counters
 * and draws one category in proportion to those weights.
 */
namespace BallBlaster
{
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// This class is responsible for returning units for a specific wave
    /// </summary>
    public class WaveManager
    {
        private WaveSettings _settings;
        private int[] _spawnedThisWave;
        private int[] _lastWaveSpawned;
        private System.Random _random;
        private System.Random _maxUnitRandom;

        public WaveManager()
        {

        }

        public void Init(WaveSettings settings)
        {
            _random = new System.Random();
            _maxUnitRandom = new System.Random();

            _settings = settings;

            int max = _settings.Categories.Length;

            _spawnedThisWave = new int[max];
            _lastWaveSpawned = new int[max];

            ResetForNewGame();
        }

        public void ResetForNewGame()
        {
            int max = _lastWaveSpawned.Length;

            for (int i = 0; i < max; i++)
            {
                _lastWaveSpawned[i] = -1;
            }

            ResetForNextWave();
        }

        public void ResetForNextWave()
        {
            int max = _spawnedThisWave.Length;

            for (int i = 0; i < max; i++)
            {
                _spawnedThisWave[i] = 0;
            }
        }

        /// <summary>
        /// Returns the number of units that are allowed to be spawned this wave
        /// </summary>
        /// <param name="wave"></param>
        /// <returns></returns>
        public int MaxUnits(int wave)
        {
            // Progress through the waves, capped at 1 once wave reaches MaxWave.
            float lerp = wave * 1f / _settings.MaxWave;

            if (lerp > 1f)
            {
                lerp = 1f;
            }

            // The +1 makes the maximum reachable, since Random.Next excludes its upper bound:
            // curves giving 2 and 4 yield 2, 3 or 4.
            return _maxUnitRandom.Next((int)_settings.MinUnitsPerWave.Evaluate(lerp), (int)_settings.MaxUnitsPerWave.Evaluate(lerp) + 1);
        }

        /// <summary>
        /// returns a unit package based on weights configured in the wave settings and  based on how long it's been since the unit category has been spawned
        /// </summary>
        /// <returns></returns>
        public bool GetUnit(int wave, ref WaveSettings.UnitSettings unit)
        {
            int length;
            int i;
            float weight;

            int lastWaveSpawned;

            List<WaveSettings.Category> weightedChances = new List<WaveSettings.Category>();
            List<int> weights = new List<int>();
            List<int> indexList = new List<int>();

            int totalWeight = 0;

            length = _settings.Categories.Length;

            // first determine the list of available categories based on weights
            for (i = 0; i < length; i++)
            {
                lastWaveSpawned = _lastWaveSpawned[i];

                if (lastWaveSpawned != -1)
                {
                    // Turns the stored wave into the number of waves skipped since: last seen in
                    // wave 3 and now wave 6 gives 2; -1 still means never.
                    lastWaveSpawned = wave - lastWaveSpawned - 1;
                }

                weight = _settings.GetWeight(i, wave, _spawnedThisWave[i], lastWaveSpawned);

                if (weight > 0)
                {
                    indexList.Add(i);
                    weightedChances.Add(_settings.Categories[i]);
                    // Weights are scaled by 100, truncated and summed, so weights 0.5 and 1.2 give
                    // cumulative bounds 50 and 170.
                    totalWeight += (int)(weight * 100);

                    weights.Add(totalWeight);
                }
            }

            length = weightedChances.Count;

            // With those bounds the draw is 0 to 169; up to 50 picks the first category, anything
            // higher the second. With no weighted category, Next(0, 0) returns 0, the loop does
            // not run and GetUnit returns false.
            float rand = _random.Next(0, totalWeight);
            bool found = false;
            int selected = 0;

            for (i = 0; found == false && i < length; i++)
            {
                if (rand <= weights[i])
                {
                    found = true;
                    selected = i;
                }
            }

            if (found == true)
            {
                // indexList maps the chosen entry back to its category index, so the counters
                // passed to GetWeight next time include this spawn.
                _spawnedThisWave[indexList[selected]]++;
                _lastWaveSpawned[indexList[selected]] = wave;
                weightedChances[selected].GetUnit(ref unit, wave);
            }

            return found;
        }
    }
}
