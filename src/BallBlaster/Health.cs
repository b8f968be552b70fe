/*
 * Shows a hit-point number and tints renderers by evaluating the Colors gradient at health divided
 * by MaxHealth. Materials are fetched once, on the first call, and reused afterwards.
 */
using UnityEngine;

namespace BallBlaster
{
    public class Health : MonoBehaviour
    {
        public Gradient Colors;
        public int MaxHealth = 100;
        [SerializeField] protected TextMesh _health;
        [SerializeField] private Renderer[] _renderers;
        /// <summary>
        /// Renderer.material gives each renderer its own instance, so tinting one does not recolour
        /// others that share the asset.
        /// </summary>
        private Material[] _materials;

        public void SetHealth(int health)
        {
            if (_health != null)
            {
                _health.text = health.ToString();
            }
            if (_renderers != null)
            {
                var count = _renderers.Length;
                if (_materials == null)
                {
                    _materials = new Material[count];
                    for (int i = 0; i < count; i++)
                    {
                        _materials[i] = _renderers[i].material;
                        // Example: health 25 with MaxHealth 100 evaluates the gradient at 0.25.
                        // The multiply by 1f forces float division, since integer 25/100 is 0.
                        _materials[i].color = Colors.Evaluate((health *1f) / MaxHealth);
                    }
                }
                else
                if (_materials != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        _materials[i].color = Colors.Evaluate((health *1f) / MaxHealth);
                    }
                }
            }
        }
    }
}
