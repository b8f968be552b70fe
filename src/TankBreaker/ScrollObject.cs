/*
 * Scrolls an object vertically: Snap steps the position down by one and wraps it; Move applies it
 * minus GridDataVault.CurrentMovePercentage.
 */
using UnityEngine;
using BallBlaster;

namespace TankBreaker
{
    public class ScrollObject : MonoBehaviour
    {
        [SerializeField]
        private Transform _object;

        public float StartY;
        public float ResetY;
        public float EndY;

        private float _scrollPos;

        public void Init()
        {
            _scrollPos = StartY;

            Move();
        }

        public void Move()
        {
            var pos = _object.position;
            pos.y = (_scrollPos - GridDataVault.CurrentMovePercentage);
            _object.position = pos;
        }

        public void Snap()
        {
            // E.g. StartY 3, EndY 0, ResetY 2: Snap gives 2, 1, then 0 which wraps to 2. Nothing
            // moves until Move is called.
            _scrollPos--;

            if(_scrollPos <= EndY)
            {
                _scrollPos = ResetY;
            }
        }
    }
}
