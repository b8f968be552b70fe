/*
 * Shows the continue panel with its cancel button hidden, then reveals the button once a fixed
 * delay has passed, checking each frame.
 */
using BallBlaster;
using UnityEngine;
using UnityEngine.UI;

namespace TankBreaker
{
	public class ContinueMenu : MenuBase
	{
        [SerializeField]
        private GameObject _cancelButton;
        /// <summary>
        /// Seconds, in unscaled time, between showing the panel and revealing the cancel button.
        /// </summary>
        private float _cancelButtonDelay = 2f;
        private float _timeToShowCancelButton;

        private STATE _state;

		void Update ()
        {
            switch (_state)
            {
                case STATE.IDLE:
                    break;
                case STATE.WAITING:
                    // Unscaled time keeps counting even when Time.timeScale is zero; e.g. shown at
                    // 10.0, the button appears on the first frame after 12.0.
                    if (Time.unscaledTime > _timeToShowCancelButton)
                    {
                        _cancelButton.SetActive(true);
                        _state = STATE.IDLE;
                    }
                    break;
            }
        }

        public override void Show(bool show)
        {
            base.Show(show);
            if (show)
            {
                _cancelButton.SetActive(false);
                _state = STATE.WAITING;
                _timeToShowCancelButton = Time.unscaledTime + _cancelButtonDelay;
            }
        }

        private enum STATE
        {
            IDLE,
            WAITING
        }
    }
}
