namespace EpicToonFX
{
    using UnityEngine;

    //Sometimes simple rotation can be used for simple effects instead of particle systems
    public class ETFXRotation : MonoBehaviour
    {
        //Space to rotate object on
        public enum spaceEnum
        {
            Local,
            World
        };
        // select space
        public spaceEnum rotateSpace;
        //Number of degrees to turn per second
        [Header("Rotate axises by degrees per second")] public Vector3 rotateVector = Vector3.zero;

        void Start()
        {

        }

        void Update()
        {
            // apply rotation
            if (rotateSpace == spaceEnum.Local)
            {
                // Turns by degrees per second scaled by frame time. Local spins about the object's
                // own axes and World about the world's.
                transform.Rotate(rotateVector * Time.deltaTime);
            }
            if (rotateSpace == spaceEnum.World)
            {
                transform.Rotate(rotateVector * Time.deltaTime, Space.World);
            }
        }
    }
}
