/*
 * Central hub for the UI: it holds every menu panel, shows or hides them by MENU value, and fans
 * score, wave, money and high-score updates out to the game, retry and pause menus. Panel button
 * presses all arrive in ButtonHandler, which plays a sound and then either acts directly (sound
 * toggle, leaderboards, camera projection, review) or raises one of its public events for game
 * code to handle. Init subscribes to the panels; InitStep2 then fills the shop and brings sound,
 * money, high score and camera mode up to date.
 */
using System;
using System.Collections.Generic;
using BallBlaster;
using Firebase.Analytics;
using TankBreaker;
using Ixrito.Core;
using Ixrito.GPG;
using Ixrito.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace TankBreaker
{
    public class MenuManager : MonoBehaviour
    {
        /// <summary>
        /// Values are matched by position to the integers that MenuBase.ClickButton receives, so
        /// their order must stay fixed.
        /// </summary>
        public enum BUTTON
        {
            PLAY,
            SHOP,
            SOUND_TOGGLE,
            HIGHSCORE,
            PAUSE,
            RESUME,
            QUIT,
            YES,
            NO,
            CONTINUE,
            RETRY,
            REVIEW,
            BACK,
            LOGOUT,
            LOGIN,
            _2D,
            _3D
        }

        /// <summary>
        /// Selects which panel Show toggles; every value has a case there.
        /// </summary>
        public enum MENU
        {
            SPLASH_MENU,
            LOGIN_MENU,
            MAIN_MENU,
            GAME_MENU,
            PAUSE_MENU,
            EXIT_CONFIRM,
            GAME_OVER_MENU,
            CONTINUE_MENU,
            RETRY_MENU,
            BULLET_SHOP,
            HOW_TO_PLAY_MENU,
            LOADING_MENU
        }

        [SerializeField]
        private Camera _worldCamera;
        [SerializeField]
        private SplashMenu _splashMenu;
        [SerializeField]
        private LoginMenu _loginMenu;
        [SerializeField]
        private MainMenu _mainMenu;
        [SerializeField]
        private GameMenu _gameMenu;
        [SerializeField]
        private PauseMenu _pauseMenu;
        [SerializeField]
        private GameOverMenu _gameOverMenu;
        [SerializeField]
        private BulletShop _bulletShop;
        [SerializeField]
        private RetryMenu _retryMenu;
        [SerializeField]
        private ContinueMenu _continueMenu;
        [SerializeField]
        private QuitConfirmMenu _quitMenu;
        [SerializeField]
        private HowToPlayMenu _howToPlayMenu;
        [SerializeField]
        private LoadingMenu _loadingMenu;
        /// <summary>
        /// _soundOn is indexed in step with _soundOff in UpdateSoundUI, so it needs at least as
        /// many entries.
        /// </summary>
        [SerializeField]
        private Image[] _soundOff;
        [SerializeField]
        private Image[] _soundOn;

        /// <summary>
        /// Stops Hook from subscribing twice and UnHook from removing handlers that were never
        /// added.
        /// </summary>
        private bool _hooked;

        /// <summary>
        /// Raised with the bullet the shop reports as selected; each Action below is raised by the
        /// matching button in ButtonHandler, and nothing happens when none is subscribed.
        /// </summary>
        public Action<BulletSettings> OnBulletSelected;
        public Action OnPlay;
        public Action OnShop;
        public Action OnContinue;
        public Action OnPause;
        public Action OnResume;
        public Action OnRetry;
        public Action OnNo;
        public Action OnBack;
        public Action OnQuit;
        public Action OnYes;
        public Action OnLogin;
        public Action OnLogOut;
        private void Hook()
        {
            if (!_hooked)
            {
                // Ten panels route their buttons here; the splash and loading menus are not
                // subscribed here.
                _bulletShop.OnBulletSelected += BulletSelectedHandler;
                _mainMenu.OnButton += ButtonHandler;
                _gameMenu.OnButton += ButtonHandler;
                _pauseMenu.OnButton += ButtonHandler;
                _gameOverMenu.OnButton += ButtonHandler;
                _bulletShop.OnButton += ButtonHandler;
                _retryMenu.OnButton += ButtonHandler;
                _continueMenu.OnButton += ButtonHandler;
                _quitMenu.OnButton += ButtonHandler;
                _howToPlayMenu.OnButton += ButtonHandler;
                _loginMenu.OnButton += ButtonHandler;
                _hooked = true;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                _bulletShop.OnBulletSelected -= BulletSelectedHandler;
                _mainMenu.OnButton -= ButtonHandler;
                _gameMenu.OnButton -= ButtonHandler;
                _pauseMenu.OnButton -= ButtonHandler;
                _gameOverMenu.OnButton -= ButtonHandler;
                _bulletShop.OnButton -= ButtonHandler;
                _retryMenu.OnButton -= ButtonHandler;
                _continueMenu.OnButton -= ButtonHandler;
                _quitMenu.OnButton -= ButtonHandler;
                _howToPlayMenu.OnButton -= ButtonHandler;
                _loginMenu.OnButton -= ButtonHandler;
                _hooked = false;
            }
        }

        /// <summary>
        /// Removing the subscriptions keeps the panels from calling into this destroyed manager.
        /// </summary>
        private void OnDestroy()
        {
            UnHook();
        }

        public void Init()
        {
            // Hook is guarded, so calling Init more than once adds no extra subscriptions.
            Hook();
        }

        public void InitStep2()
        {
            _bulletShop.Init();

            UpdateSoundUI();
            UpdateMoney();
            UpdateHighScore();

            // No saved value gives 1, which means perspective; only a stored 0 selects
            // orthographic. The HUD then shows the button for the other mode.
            _worldCamera.orthographic = PlayerPrefs.GetInt("ViewMode3D", 1) == 0;
            _gameMenu.UpdateCameraButtons(_worldCamera.orthographic);
        }

        /// <summary>
        /// Each call affects one panel; switching screens means hiding the old one and showing the
        /// new one in separate calls.
        /// </summary>
        public void Show(MENU menu, bool show)
        {
            switch (menu)
            {
                case MENU.SPLASH_MENU:
                    _splashMenu.Show(show);
                    break;
                case MENU.LOGIN_MENU:
                    _loginMenu.Show(show);
                    break;
                case MENU.MAIN_MENU:
                    _mainMenu.Show(show);
                    break;
                case MENU.GAME_MENU:
                    _gameMenu.Show(show);
                    // The game-over line follows the HUD, shown and hidden with it.
                    _gameMenu.ShowGameOverLine(show);
                    break;
                case MENU.PAUSE_MENU:
                    _pauseMenu.Show(show);
                    break;
                case MENU.EXIT_CONFIRM:
                    _quitMenu.Show(show);
                    break;
                case MENU.GAME_OVER_MENU:
                    _gameOverMenu.Show(show);
                    break;
                case MENU.CONTINUE_MENU:
                    _continueMenu.Show(show);
                    break;
                case MENU.RETRY_MENU:
                    _retryMenu.Show(show);
                    break;
                case MENU.BULLET_SHOP:
                    _bulletShop.Show(show);
                    break;
                case MENU.HOW_TO_PLAY_MENU:
                    _howToPlayMenu.Show(show);
                    break;
                case MENU.LOADING_MENU:
                    _loadingMenu.Show(show);
                    break;
            }
        }

        public void ShowHurryUpButtons(bool show)
        {
            // Showing only starts the game menu's delayed reveal; hiding takes effect at once and
            // cancels it.
            if(show)
            {
                _gameMenu.ActivateHurryUpButtons();
            }
            else
            {
                _gameMenu.HideHurryUpButtons();
            }
        }

        public void UpdatePowerUpUI(List<PowerUp> powerUps, List<int> turnsLeft)
        {
            _gameMenu.UpdatePowerUpUI(powerUps, turnsLeft);
        }

        public void SetWave(int wave)
        {
            _gameMenu.SetWave(wave);
            // Mirrored into the retry and pause menus, which carry their own wave labels.
            _retryMenu.SetWave(wave);
            _pauseMenu.SetWave(wave);
        }

        public void SetScore(int score)
        {
            _gameMenu.SetScore(score);
            // Each menu compares against the stored high score itself; none of them saves a new
            // one.
            _retryMenu.SetScore(score);
            _pauseMenu.SetScore(score);
        }

        public void SetWaveScore(int waveScore)
        {
            _gameMenu.SetWaveScore(waveScore);
        }

        public void SetMultiplier(int multiplier)
        {
            _gameMenu.SetMultiplier(multiplier);
        }

        public void UpdateMoney()
        {
            _gameMenu.UpdateMoney();
            // Refreshes from persisted data; the three menus also refresh themselves when the
            // block count changes.
            _retryMenu.UpdateMoney();
            _pauseMenu.UpdateMoney();
        }

        public void UpdateHighScore()
        {
            _gameMenu.UpdateHighScore();
            _retryMenu.UpdateHighScore();
            _pauseMenu.UpdateHighScore();
        }

        private void BulletSelectedHandler(BulletSettings bullet)
        {
            // Passes the shop's selection on unchanged; without a subscriber it is dropped.
            if (OnBulletSelected != null)
            {
                OnBulletSelected(bullet);
            }
        }

        public void UpdateSoundUI()
        {
            int i;
            bool sound = SoundManager.IsSoundOn;

            // Each pair shows the off image when sound is off and the on image when it is on, so
            // exactly one of each pair is visible.
            for (i = 0; i < _soundOff.Length; i++)
            {
                _soundOff[i].enabled = !sound;
                _soundOn[i].enabled = sound;
            }
        }

        public void SetPlayerPos(Transform pos)
        {
            // Places the tutorial hand over the given transform; null leaves the hand where it is.
            _howToPlayMenu.SetPlayerPos(pos);
        }

        public void SetLoadingText(string text)
        {
            // Only sets the label; showing the loading panel is a separate Show call with
            // LOADING_MENU.
            _loadingMenu.SetText(text);
        }

        private void ButtonHandler(BUTTON button)
        {
            // The swoosh plays for every button before dispatch, including ones that only raise an
            // event.
            SoundManager.PlaySound((int)SOUND.SWOOSH, false);
            switch (button)
            {
                case BUTTON.HIGHSCORE:

                    // Hands off to the leaderboard display; no event is raised for this button.
                    GPGInterface.ShowLeaderboards();

                    break;

                case BUTTON.SOUND_TOGGLE:
                    // Toggles first, then redraws from SoundManager.IsSoundOn so the icons match
                    // the new setting.
                    SoundManager.ToggleSound();
                    UpdateSoundUI();
                    break;

                case BUTTON.PLAY:

                    // Every event case checks for null first; with no subscriber the press does
                    // nothing beyond the sound.
                    if(OnPlay != null)
                    {
                        OnPlay();
                    }

                    break;
                case BUTTON.CONTINUE:

                    if(OnContinue != null)
                    {
                        OnContinue();
                    }

                    break;

                case BUTTON.PAUSE:

                    if(OnPause != null)
                    {
                        OnPause();
                    }

                    break;

                case BUTTON.RESUME:

                    if(OnResume != null)
                    {
                        OnResume();
                    }

                    break;

                case BUTTON.RETRY:

                    if(OnRetry != null)
                    {
                        OnRetry();
                    }

                    break;

                case BUTTON.SHOP:

                    if(OnShop != null)
                    {
                        OnShop();
                    }

                    break;

                case BUTTON.QUIT:

                    if(OnQuit != null)
                    {
                        OnQuit();
                    }

                    break;

                case BUTTON.YES:

                    if(OnYes != null)
                    {
                        OnYes();
                    }

                    break;

                case BUTTON.NO:
                    
                    if(OnNo != null)
                    {
                        OnNo();
                    }

                    break;

                case BUTTON.BACK:

                    if(OnBack != null)
                    {
                        OnBack();
                    }

                    break;
                case BUTTON.LOGIN:

                    if(OnLogin!= null)
                    {
                        OnLogin();
                    }

                    break;

                case BUTTON.LOGOUT:
                    
                    if(OnLogOut != null)
                    {
                        OnLogOut();
                    }

                    break;

                case BUTTON._2D:
                    // Applies the projection at once, swaps the HUD button and saves 0 so
                    // InitStep2 restores orthographic next time.
                    _worldCamera.orthographic = true;
                    _gameMenu.UpdateCameraButtons(true);
                    PlayerPrefs.SetInt("ViewMode3D", 0);
                    break;
                
                case BUTTON._3D:
                    // Saves 1, the same value InitStep2 treats as the default perspective view.
                    _worldCamera.orthographic = false;
                    _gameMenu.UpdateCameraButtons(false);
                    PlayerPrefs.SetInt("ViewMode3D", 1);
                    break;

                case BUTTON.REVIEW:
                    // Logging failures are swallowed so the URL still opens even if analytics
                    // throws.
                    try
                    {
                        FirebaseAnalytics.LogEvent("Review");
                    }
                    catch (Exception) { }
                    Application.OpenURL("https://play.google.com/store/apps/details?id=com.torlera.brick.blast.tank");
                    break;
            }
        }
    }
}
