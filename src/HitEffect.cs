/*
 * Flashes renderers with a hit material for a short time and replays a particle system when Hit is
 * called. Update runs a state machine: the first frame caches each renderer's own material, IDLE
 * waits for the hit flag, and HIT swaps in the shared hit material, then restores the cached
 * materials once _hitDelay has passed.
 */
using UnityEngine;

public class HitEffect : MonoBehaviour
{
    private enum STATE { LIMBO, IDLE, HIT }

    [SerializeField] private Material _hitMaterial;
    [SerializeField] private Renderer[] _renderers;
    private Material[] _originalMaterials;

    [SerializeField] private ParticleSystem _particles;

    private float _hitDelay = 0.05f;
    private float _timeToContinue;

    private STATE _state;

    /// <summary>
    /// Set by Hit but consumed only in IDLE, so a hit during a flash is kept and starts a new flash
    /// right after.
    /// </summary>
    private bool _hit;

    private void Update()
    {
        switch (_state)
        {
            case STATE.LIMBO:
                GetMaterials();
                _state = STATE.IDLE;
                break;

            case STATE.IDLE:
                if (_hit)
                {
                    _hit = false;
                    if (_particles != null)
                    {
                        // Clear before Play restarts the burst even if the previous one is still
                        // playing.
                        _particles.Clear();
                        _particles.Play();
                    }
                    SetHitMaterial();
                    _timeToContinue = Time.timeSinceLevelLoad + _hitDelay;
                    _state = STATE.HIT;
                }
                break;

            case STATE.HIT:
                if (Time.timeSinceLevelLoad >= _timeToContinue)
                {
                    SetOriginalMaterials();
                    _state = STATE.IDLE;
                }
                break;
        }
    }

    private void GetMaterials()
    {
        if (_renderers == null)
        {
            return;
        }
        var count = _renderers.Length;
        if (count > 0)
        {
            _originalMaterials = new Material[count];
            for (int i = 0; i < count; i++)
            {
                // Renderer.material returns a per-renderer instance, so restoring later puts that
                // instance back rather than the shared asset.
                _originalMaterials[i] = _renderers[i].material;
            }
        }
    }

    private void SetHitMaterial()
    {
        if (_renderers == null)
        {
            return;
        }
        var count = _renderers.Length;
        for (int i = 0; i < count; i++)
        {
            // Assigning sharedMaterial lets every renderer use the one hit material asset without
            // cloning it.
            _renderers[i].sharedMaterial = _hitMaterial;
        }
    }

    private void SetOriginalMaterials()
    {
        if (_renderers == null)
        {
            return;
        }
        var count = _renderers.Length;
        for (int i = 0; i < count; i++)
        {
            _renderers[i].material = _originalMaterials[i];
        }
    }

    public void Hit()
    {
        _hit = true;
    }
}
