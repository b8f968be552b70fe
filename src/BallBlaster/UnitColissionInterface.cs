/*
 * Holds a link from a model's collision object back to the UnitBase that owns it.
 */
namespace BallBlaster
{
    using UnityEngine;

    public class UnitColissionInterface : MonoBehaviour
    {
        public UnitBase Unit;
    }
}
