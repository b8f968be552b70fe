/*
 * Pause panel showing money, wave, score and high score, fed by MenuManager, with money also
 * refreshing itself whenever the persisted block count changes. Each time it opens it shows the
 * logout button only if GPGInterface.IsAuthenticated reports a signed-in player.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixrito.Persistence;
using Ixrito.GPG;

namespace TankBreaker
{
	public class PauseMenu : MenuBase
	{
        [SerializeField]
        private Text _money;
        [SerializeField]
        private Text _wave;
        [SerializeField]
        private Text _score;
        [SerializeField]
        private Text _highScore;

        [SerializeField]
        private GameObject _logoutButton;

        /// <summary>
        /// Prevents a double subscription or a removal without a prior subscription.
        /// </summary>
        private bool _hooked;

        private void Hook()
        {
            if (!_hooked)
            {
                PersistenceManager<TankBreakerSyncData>.OnBlocksChanged += BlocksChangedHandler;
                _hooked = true;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                // The event is static, so the handler must come off before this object is
                // destroyed.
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

        /// <summary>
        /// Ignores the passed count and re-reads the stored value.
        /// </summary>
        private void BlocksChangedHandler(int blocks)
        {
            UpdateMoney();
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
            // Unlike the game and retry menus, this label puts a colon after its prefix.
            _wave.text = "波: " + wave.ToString();
        }

        public void SetScore(int score)
        {
            _score.text = string.Empty + score.ToString();

            // Shows the higher of the two without saving it; e.g. stored 200 with score 250 shows
            // 250.
            if(score > PersistenceManager<TankBreakerSyncData>.Data.HighScore)
            {
                _highScore.text = string.Empty + score.ToString();
            }
            else
            {
                _highScore.text = string.Empty + PersistenceManager<TankBreakerSyncData>.Data.HighScore;
            }
        }

        public override void Show (bool show)
        {
            base.Show(show);

            // Hiding leaves the button as it was; its state is only settled on the next show.
            if(show)
            {
                if(GPGInterface.IsAuthenticated())
                {
                    _logoutButton.SetActive(true);
                }
                else
                {
                    _logoutButton.SetActive(false);
                }
            }
        }
    }
}
