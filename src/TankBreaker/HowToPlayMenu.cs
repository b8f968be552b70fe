/*
 * Draws the tutorial's drag line in world space between two UI-placed transforms and puts a hand
 * image over the player. While shown, Update re-converts both endpoints each frame and resets the
 * line width when the world camera switches projection.
 */
using UnityEngine;

namespace TankBreaker
{
    public class HowToPlayMenu : MenuBase
    {
        [SerializeField]
        private LineRenderer _line = null;
        [SerializeField]
        private Transform _dragStart = null;
        [SerializeField]
        private Transform _pos = null;
        [SerializeField]
        private Camera _uiCam = null;
        [SerializeField]
        private Camera _worldCam = null;

        [SerializeField]
        private Transform _moveHandImage = null;

        private Transform _player;

        public bool _on;

        /// <summary>
        /// Projection the line width was last set for, compared each frame to spot a switch.
        /// </summary>
        private bool _ortho;

        public void SetPlayerPos(Transform player)
        {
            _player = player;

            // World camera to screen, then UI camera back to world, places the hand over the
            // player.
            if (_player != null)
                _moveHandImage.position = _uiCam.ScreenToWorldPoint(_worldCam.WorldToScreenPoint(_player.position));

            SetLineWidth();
        }

        private void Update()
        {
            if (!_on)
                return;

            if (_ortho != _worldCam.orthographic)
            {
                SetLineWidth();
            }

            SetPos(_dragStart.position, 0);
            SetPos(_pos.position, 1);
        }

        private void SetLineWidth()
        {
            _ortho = _worldCam.orthographic;
            if (_ortho)
            {
                _line.widthMultiplier = .1f;
            }
            else
            {
                _line.widthMultiplier = .01f;
            }
        }

        private void SetPos(Vector3 pos, int linePosIndex)
        {
            // Screen position at depth 1 makes the endpoint one unit in front of the world camera.
            pos = _uiCam.WorldToScreenPoint(pos);
            pos.z = 1;
            _line.SetPosition(linePosIndex, _worldCam.ScreenToWorldPoint(pos));
        }

        public void Show(bool show)
        {
            base.Show(show);

            _on = show;
        }
    }
}
