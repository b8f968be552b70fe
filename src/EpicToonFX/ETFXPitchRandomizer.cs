namespace EpicToonFX
{
    using UnityEngine;

    // randomized the pitch for more variation for the audio to avoid repetition
    public class ETFXPitchRandomizer : MonoBehaviour
    {
        public float randomPercent = 10;
        void Start()
        {
            // A randomPercent of 10 scales the existing pitch by 0.9 to 1.1.
            GetComponent<AudioSource>().pitch *= 1 + Random.Range(-randomPercent / 100, randomPercent / 100);
        }
    }
}
