/*
 * Keeps the in-game HUD in step with play: the menu manager pushes wave, score, wave score,
 * multiplier and power-up state into its labels, and money refreshes itself whenever the persisted
 * block count changes. Hurry-up buttons use a small state machine where activating only records a
 * due time and Update reveals them once it arrives. Score labels compare against the stored high
 * score without writing it.
 */
using System.Collections.Generic;
using UnityEngine;
using BallBlaster;
using UnityEngine.UI;
using Ixrito.Persistence;

namespace TankBreaker
{
    public class GameMenu : MenuBase
    {
        [SerializeField]
        private Text _money;
        [SerializeField]
        private Text _wave;
        [SerializeField]
        private Text _score;
        [SerializeField]
        private Text _waveScore;       
        [SerializeField]
        private Text _multiplier;
        [SerializeField]
        private Text _highScore;
        [SerializeField]
        private PowerUpUI _powerUpUI;
        [SerializeField]
        private ComboUI _comboUI;

        [SerializeField]
        private GameObject _hurryUpButtons;

        [SerializeField]
        private GameObject _gameOverLine;
        [SerializeField]
        private GameObject _2dButton;
        [SerializeField]
        private GameObject _3dButton;

        /// <summary>
        /// Seconds of level time between ActivateHurryUpButtons and the buttons appearing.
        /// </summary>
        private float _delayTime = 5f;

        private HURRY_UP_BUTTONS_STATE _state;
        private float _timeToActivate;

        private bool _hooked;
        private void Hook()
        {
            if (!_hooked)
            {
                // The event is reached through the type, so it outlives this component; OnDestroy
                // removes the handler so a destroyed HUD is no longer called.
                PersistenceManager<TankBreakerSyncData>.OnBlocksChanged += BlocksChangedHandler;
                _hooked = true;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                PersistenceManager<TankBreakerSyncData>.OnBlocksChanged -= BlocksChangedHandler;
                _hooked = false;
            }
        }

        private void Start()
        {
            Hook();
        }

        private void OnDestroy()
        {
            UnHook();
        }

        public void ShowGameOverLine(bool show)
        {
            _gameOverLine.SetActive(show);
        }

        /// <summary>
        /// The passed count is ignored; UpdateMoney reads the current value from the persisted data
        /// instead.
        /// </summary>
        private void BlocksChangedHandler(int blocks)
        {
            UpdateMoney();
        }

        void Update ()
        {
            switch (_state)
            {
                case HURRY_UP_BUTTONS_STATE.HIDDEN:
                    break;
                case HURRY_UP_BUTTONS_STATE.DELAYING_ACTIVATION:
                    // E.g. activated 30 seconds into the level, the buttons appear on the first
                    // frame at or after 35; ACTIVATED then stops further checks.
                    if (Time.timeSinceLevelLoad >= _timeToActivate)
                    {
                        _hurryUpButtons.SetActive(true);
                        _state = HURRY_UP_BUTTONS_STATE.ACTIVATED;
                    }
                    break;
            }
        }

        public void UpdateMoney()
        {
            _money.text = PersistenceManager<TankBreakerSyncData>.Data.Blocks.ToString();
        }

        public void UpdateHighScore()
        {
            _highScore.text = string.Empty + PersistenceManager<TankBreakerSyncData>.Data.HighScore;
        }

        public void SetWave(int wave)
        {
            _wave.text = "波 " + wave.ToString();
        }

        public void UpdatePowerUpUI(List<PowerUp> powerUps, List<int> turnsLeft)
        {
            _powerUpUI.UpdatePowerUps(powerUps, turnsLeft);
        }

        public void HideHurryUpButtons()
        {
            // Hiding also resets the state, cancelling any pending activation so a delayed reveal
            // cannot fire later.
            _hurryUpButtons.SetActive(false);
            _state = HURRY_UP_BUTTONS_STATE.HIDDEN;
        }

        public void ActivateHurryUpButtons()
        {
            // Calling again while a delay is pending restarts the five-second wait from now.
            _timeToActivate = Time.timeSinceLevelLoad + _delayTime;
            _state = HURRY_UP_BUTTONS_STATE.DELAYING_ACTIVATION;
        }

        public void SetScore(int score)
        {
            _score.text = string.Empty + score.ToString();

            // Shows whichever is larger without saving it; e.g. score 120 against a stored 100
            // shows 120, score 80 shows 100. A tie shows the stored value.
            if (score > PersistenceManager<TankBreakerSyncData>.Data.HighScore)
            {
                _highScore.text = string.Empty + score.ToString();
            }
            else
            {
                _highScore.text = string.Empty + PersistenceManager<TankBreakerSyncData>.Data.HighScore;
            }
        }

        public void SetWaveScore(int waveScore)
        {
            // Zero or a negative value clears the label instead of showing a number.
            if(waveScore > 0)
            {
                _waveScore.text = string.Empty + waveScore;
            }
            else
            {
                _waveScore.text = string.Empty;
            }
        }

        public void SetMultiplier(int multiplier)
        {
            // A multiplier of 1 or less means no bonus, so the label is blank; 3 shows as x3. The
            // combo UI still receives every value.
            if (multiplier > 1) {
                _multiplier.text = "x" + multiplier;
            } else {
                _multiplier.text = string.Empty;
            }

            _comboUI.SetMultiplier (multiplier);
        }

        public void UpdateCameraButtons(bool ortho)
        {
            // Only the button for the other projection is shown: orthographic shows the 3D button,
            // perspective the 2D one.
            _2dButton.SetActive(!ortho);
            _3dButton.SetActive(ortho);
        }

        private enum HURRY_UP_BUTTONS_STATE
        {
            HIDDEN,
            DELAYING_ACTIVATION,
            ACTIVATED
        }
    }
}
