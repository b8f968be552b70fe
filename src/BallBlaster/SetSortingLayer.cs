/*
 * Applies the configured sorting layer name and order to the MeshRenderer on the same GameObject
 * in Awake, and again whenever Set is run from the context menu.
 */
namespace BallBlaster
{
    using UnityEngine;

    public class SetSortingLayer : MonoBehaviour
    {
        public int SortingOrder = 0;

        public string SortingLayerName = "Default";

        private void Awake()
        {
            Set();
        }

        [ContextMenu("Set")]
        public void Set()
        {
            gameObject.GetComponent<MeshRenderer>().sortingLayerName = SortingLayerName;
            gameObject.GetComponent<MeshRenderer>().sortingOrder = SortingOrder;
        }

    }
}
