/*
 * Asset holding the layer numbers for borders, units and the kill box.
 */
using UnityEngine;

namespace BallBlaster
{
    [CreateAssetMenu(fileName = "Layers", menuName = "BallBlaster/LayerSettings", order = 1)]
    public class LayerSettings : ScriptableObject
    {
        public int BorderLayer = 9;
        public int UnitLayer = 10;
        public int KillBoxLayer = 12;
    }
}
