/*
 * End-of-run panel showing money, wave, score and the high score, plus a message chosen from how
 * the score compares with the stored high score. MenuManager feeds its values; money also
 * refreshes on its own when the persisted block count changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixrito.Persistence;
using Ixrito.GPG;

namespace TankBreaker
{
	public class RetryMenu : MenuBase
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
        private Text _message;

        private bool _hooked;
        private void Hook()
        {
            if (!_hooked)
            {
                // Subscribed in Start and removed in OnDestroy because the event is static and
                // would otherwise keep calling this menu.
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

        public void SetWave (int wave)
        {
            _wave.text = "波 " + wave.ToString();
        }

        public void SetScore(int score)
        {
            // Strictly greater wins the new-record message and shows the score as the high score,
            // without saving it; e.g. stored 50 and score 80. A tie falls through to the else
            // branch.
            if (score > PersistenceManager<TankBreakerSyncData>.Data.HighScore)
            {
                _message.text = "新高分!";
                _highScore.text = string.Empty + score;
            }
            else
            {
                _highScore.text = string.Empty + PersistenceManager<TankBreakerSyncData>.Data.HighScore;
                // E.g. stored 50: score 30 gets the praise message, score 0 clears it.
                if (score > 0)
                {
                    _message.text = "伟大的成绩!";
                }
                else
                {
                    _message.text = string.Empty;
                }
            }

            _score.text = string.Empty + score.ToString();              
        }
    }
}
