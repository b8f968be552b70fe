namespace EpicToonFX
{
    using UnityEngine;

    //Fades out light on the first particle system in its childeren
    //This was used instead of parent because each explosion only had one light and it needed to materialize with it's associated particle system.
    public class ETFXLightFade : MonoBehaviour
    {
        Light li;
        private float initIntensity;
        //Number of seconds to dim the light
        [Header("Seconds to dim the light")]
        public float life = 0.2f;

        // destroy script after life is 0
        public bool killAfterLife = true;

        /// <summary>
        /// Caches the starting intensity, which the fade reduces in equal steps over life seconds.
        /// </summary>
        void Start()
        {
            //Check for light
            if (gameObject.GetComponent<Light>())
            {
                li = gameObject.GetComponent<Light>();
                initIntensity = li.intensity;
            }
            else
            {
                print("No light object found on " + gameObject.name);
            }
        }

        void Update()
        {
            // fade out light
            if (gameObject.GetComponent<Light>())
            {
                // With life 0.2 at 60 fps, each frame removes about 8.3% of the start, reaching
                // zero after about 12 frames.
                li.intensity -= initIntensity * (Time.deltaTime / life);
                //Destroying light component after it is not needed is good for performance
                if (killAfterLife)
                {
                    if (li.intensity <= 0)
                    {
                        // Removing the light ends the fade, because the check above then fails.
                        Destroy(gameObject.GetComponent<Light>());
                    }
                }
            }
        }
    }
}
