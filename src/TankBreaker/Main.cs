/*
 * Drives the whole game session as a per-frame state machine. Update switches on _state. Menu,
 * gameplay, ad, store, sign-in and cloud-sync callbacks never act directly: each one only raises a
 * bool flag or stores a value, and the state that cares about that flag reads and clears it. The
 * flow runs from splash through optional sign-in and save sync, purchase setup, the main menu and
 * the how-to-play screen into the game loop. From there it branches to the pause, shop, exit,
 * continue, ad and retry screens. Scores are collected per wave from hit and kill events and added
 * into the run total when a wave's movement finishes.
 */
using UnityEngine;
using System;
using BallBlaster;
using Ixrito;
using Ixrito.Core;
using Ixrito.Persistence;
using Ixrito.GPG;

namespace TankBreaker
{
    public class Main : MonoBehaviour
    {
        [SerializeField]
        private GPGSyncPersistence _sync;

        [SerializeField]
        private StarBuyer _starBuyer;

        [SerializeField]
        private BallBlasterMain _main;

        [SerializeField]
        private MenuManager _menuManager;

        [SerializeField]
        private Material _scrollMaterial;

        [SerializeField]
        private AdmobRewarded _rewarded;

        [SerializeField]
        private AdmobWrapper _gameOverAd;

        [SerializeField]
        private ParticleSystem _waveCompleteEffect;

        [SerializeField]
        private Transform _left;

        [SerializeField]
        private ScrollObject _left1;
        
        [SerializeField]
        private ScrollObject _left2;

        [SerializeField]
        private ScrollObject _right1;

        [SerializeField]
        private ScrollObject _right2;
        
        /// <summary>
        /// _score is the run total, while _waveScore and _multiplier build up during the current
        /// wave and are reset after it is added into _score.
        /// </summary>
        private int _score;
        private int _waveScore;
        private int _multiplier;
        private BulletSettings _selectedBullet;

        /// <summary>
        /// Allows at most one rewarded continue in a row. Taking a continue clears it, and the next
        /// game over that goes to the plain ad path sets it again.
        /// </summary>
        private bool _canContinue = true;
        private float _gameOverDelayTime = 1f;

        /// <summary>
        /// Deadline for timed states. The splash screen compares it against unscaled time, and the
        /// game-over delay compares it against Time.timeSinceLevelLoad.
        /// </summary>
        private float _timeToContinue;
        /// <summary>
        /// Background texture offset in steps of 0.125 that wraps back to 0 at 1, so eight
        /// completed moves make one full cycle.
        /// </summary>
        private float _scrollPos;
        private float _backgroundScrollPos;

        /// <summary>
        /// Each value is one screen or async wait. Most states poll a flag and move to the next
        /// state, while INITIALIZING, START_SHOWING_* and QUITTING act once and move on in the same
        /// frame.
        /// </summary>
        private enum STATE
        { 
            LIMBO,
            INITIALIZING,
            INITIALIZING_PURCHASES,
            SHOWING_SPLASH,
            SHOWING_LOGIN_MENU,
            AUTHENTICATING,
            SYNCING_SAVE_GAME,
            SHOWING_MAIN_MENU,
            SHOWING_GAME_MENU,
            SHOWING_PAUSE_MENU,
            SHOWING_EXIT_CONFIRM,
            SHOWING_GAME_OVER_MENU,
            SHOWING_CONTINUE_MENU,
            SHOWING_RETRY_MENU,
            SHOWING_BULLET_SHOP,
            RETURNING_FROM_BULLET_SHOP,
            SHOWING_HOW_TO_PLAY,
            START_SHOWING_GAME_OVER_AD,
            SHOWING_GAME_OVER_AD,
            START_SHOWING_REWARDED_CONTINUE_AD,
            SHOWING_REWARDED_CONTINUE_AD,
            QUITTING,
            EXIT_LIMBO,
            PURCHASING,
        }

        private STATE _state;
        /// <summary>
        /// Records where to go after a finished action. _syncReturnState covers a finished save
        /// sync, and _bulletShopReturnState covers leaving the shop, which can be the main, pause
        /// or retry menu.
        /// </summary>
        private STATE _exitConfirmReturnState;
        private STATE _bulletShopReturnState;
        private STATE _syncReturnState;

        /// <summary>
        /// Set by BuyPack. In the shop, 0 buys pack 1 and 1 buys pack 2; any other value starts no
        /// purchase.
        /// </summary>
        private int _buyIndex = -1;

        private bool _hooked;

        //menu events
        private bool _play;
        /// <summary>
        /// Shared by the how-to-play screen and the continue menu, and each of those states clears
        /// it when it acts on it.
        /// </summary>
        private bool _continue;
        private bool _pause;
        private bool _resume;
        private bool _gameOver;
        private bool _no;
        private bool _retry;
        private bool _shop;
        private bool _back;
        private bool _allBulletsFired;
        private bool _allBulletsStopped;
        private bool _movingDone;
        private bool _quit;
        private bool _yes;
        private bool _adDone;
        private bool _rewardCompleted;
        private bool _authenticationDone;
        private bool _login;
        private bool _logout;
        private bool _syncDone;
        private bool _reSave;
        private bool _reloadGame;
        private bool _purchaseDone;
        private bool _buy;
        private bool _moving;

        /// <summary>
        /// Called from the LIMBO state on the first frame. The _hooked guard keeps subscriptions
        /// single, and UnHook in OnDestroy removes them, including those on the static StarBuyer
        /// and GPGInterface events.
        /// </summary>
        private void Hook()
        {
            if (_hooked == false)
            {
                _hooked = true;
                _menuManager.OnBulletSelected += BulletSelectedHandler;
                _menuManager.OnPlay += PlayGameHandler;
                _menuManager.OnContinue += ContinueHandler;
                _menuManager.OnPause += PauseHandler;
                _menuManager.OnResume += ResumeHandler;
                _menuManager.OnRetry += RetryHandler;
                _menuManager.OnShop += ShopHandler;
                _menuManager.OnNo += NoHandler;
                _menuManager.OnYes += YesHandler;
                _menuManager.OnQuit += QuitHandler;
                _menuManager.OnBack += BackHandler;
                _menuManager.OnLogOut += LogOutHandler;
                _menuManager.OnLogin += LoginHandler;

                _main.OnMovingDone += MovingDoneHandler;
                _main.OnReward += RewardHandler;
                _main.OnCurrency += CurrencyHandler;
                _main.OnGameOver += GameOverHandler;
                _main.OnAllBulletsFired += BulletsFiredHandler;
                _main.OnAllBulletsStopped += AllBulletsStoppedHandler;
                _main.OnUnitKilled += UnitKilledHandler;
                _main.OnUnitHit += UnitHitHandler;

                _gameOverAd.OnAdDone += AdDoneHandler;
                _rewarded.OnAdDone += RewardedAdDoneHandler;

                StarBuyer.OnPurchaseDone += PurchaseHandler;

                GPGInterface.OnAuthenticated += AuthHandler;
            }
        }

        private void UnHook()
        {
            if (_hooked)
            {
                _hooked = false;

                _menuManager.OnBulletSelected -= BulletSelectedHandler;
                _menuManager.OnPlay -= PlayGameHandler;
                _menuManager.OnContinue -= ContinueHandler;
                _menuManager.OnPause -= PauseHandler;
                _menuManager.OnResume -= ResumeHandler;
                _menuManager.OnRetry -= RetryHandler;
                _menuManager.OnShop -= ShopHandler;
                _menuManager.OnNo -= NoHandler;
                _menuManager.OnYes -= YesHandler;
                _menuManager.OnQuit -= QuitHandler;
                _menuManager.OnBack -= BackHandler;
                _menuManager.OnLogOut -= LogOutHandler;
                _menuManager.OnLogin -= LoginHandler;

                _main.OnMovingDone -= MovingDoneHandler;
                _main.OnReward -= RewardHandler;
                _main.OnCurrency -= CurrencyHandler;
                _main.OnGameOver -= GameOverHandler;
                _main.OnAllBulletsFired -= BulletsFiredHandler;
                _main.OnAllBulletsStopped -= AllBulletsStoppedHandler;
                _main.OnUnitKilled -= UnitKilledHandler;
                _main.OnUnitHit -= UnitHitHandler;

                _gameOverAd.OnAdDone -= AdDoneHandler;
                _rewarded.OnAdDone -= RewardedAdDoneHandler;

                StarBuyer.OnPurchaseDone -= PurchaseHandler;

                GPGInterface.OnAuthenticated -= AuthHandler;
            }
        }

        /// <summary>
        /// A scene reload destroys this Main; unhooking keeps the static sign-in and store events
        /// from calling into it.
        /// </summary>
        private void OnDestroy()
        {
            UnHook();
        }
        
        /// <summary>
        /// Any flag raised while a state is active that does not read it stays set until a later
        /// state that does read it clears it.
        /// </summary>
        private void Update()
        {
            // The back key is read once per frame and, depending on the state, counts as pause,
            // resume, no, retry or back.
            bool exitPressed = Input.GetKeyDown(KeyCode.Escape);

            switch (_state)
            {
                // Resets the background offset, subscribes handlers, caps the frame rate at 30,
                // loads saved data and initializes menus, then waits four unscaled seconds on the
                // splash screen.
                case STATE.LIMBO:
                    _scrollMaterial.mainTextureOffset = new Vector2(0, 0);
                    Hook();
                    Application.targetFrameRate = 30;
                    TankBreakerPersistence.Load();
                    _menuManager.Init();
                    _timeToContinue = Time.unscaledTime + 4;
                    _state = STATE.SHOWING_SPLASH;
                    break;

                case STATE.SHOWING_SPLASH:
                    if (Time.unscaledTime > _timeToContinue)
                    {
                        // With auto-login the login menu is skipped. _authenticationDone is
                        // cleared before Login so that only a result arriving after this call ends
                        // the wait.
                        if (GPGInterface.AutoLogin)
                        {
                            _authenticationDone = false;
                            GPGInterface.Login();
                            _state = STATE.AUTHENTICATING;
                        }
                        else
                        {
                            _menuManager.Show(MenuManager.MENU.LOGIN_MENU, true);
                            _state = STATE.SHOWING_LOGIN_MENU;
                        }
                    }
                    break;

                case STATE.SHOWING_LOGIN_MENU:
                    if (_login)
                    {
                        _login = false;
                        _authenticationDone = false;
                        _menuManager.Show(MenuManager.MENU.LOGIN_MENU, false);
                        GPGInterface.Login();
                        _state = STATE.AUTHENTICATING;
                    }
                    else if (_no)
                    {
                        _no = false;
                        _menuManager.Show(MenuManager.MENU.LOGIN_MENU, false);
                        _state = STATE.INITIALIZING;
                    }
                    break;

                // AuthHandler sets the flag whatever the outcome, so the outcome is read from
                // IsAuthenticated. A failed sign-in skips the cloud sync and goes straight to
                // purchase setup.
                case STATE.AUTHENTICATING:
                    if (_authenticationDone)
                    {
                        if (GPGInterface.IsAuthenticated())
                        {
                            _syncReturnState = STATE.INITIALIZING;
                            StartSync();
                            _state = STATE.SYNCING_SAVE_GAME;
                        }
                        else
                        {
                            _state = STATE.INITIALIZING;
                        }
                    }
                    break;

                // The handler subscribed in StartSync is removed here after one result. If the
                // sync asked for a save, that save happens before any scene reload, and a reload
                // replaces returning to _syncReturnState.
                case STATE.SYNCING_SAVE_GAME:
                    if (_syncDone)
                    {
                        _syncDone = false;
                        _sync.OnSyncDone -= SyncDoneHandler;
                        if (_reSave)
                        {
                            PersistenceManager<TankBreakerSyncData>.Save();
                        }

                        if (_reloadGame)
                        {
                            ReloadGame();
                        }
                        else
                        {
                            _state = _syncReturnState;
                        }
                    }
                    break;

                // Starts store setup once and then polls InitializationDone in the next state.
                case STATE.INITIALIZING:
                    _starBuyer.InitializePurchasing();
                    _state = STATE.INITIALIZING_PURCHASES;
                    break;

                // The scroll objects, the second menu setup step and the gameplay Init all wait
                // until the store reports that initialization is done.
                case STATE.INITIALIZING_PURCHASES:
                    if (_starBuyer.InitializationDone)
                    {
                        _left1.Init();
                        _left2.Init();
                        _right1.Init();
                        _right2.Init();

                        _menuManager.InitStep2();
                        _main.Init();
                        _menuManager.Show(MenuManager.MENU.SPLASH_MENU, false);
                        _menuManager.Show(MenuManager.MENU.MAIN_MENU, true);
                        _state = STATE.SHOWING_MAIN_MENU;
                    }
                    break;

                case STATE.SHOWING_MAIN_MENU:
                    if (_play)
                    {
                        _play = false;
                        // The chosen bullet is applied and the player position handed to the menus
                        // before the how-to-play screen appears.
                        _main.ReplaceBullets(_selectedBullet);
                        _menuManager.SetPlayerPos(_main.GetPlayerPos());

                        _menuManager.Show(MenuManager.MENU.MAIN_MENU, false);
                        _menuManager.Show(MenuManager.MENU.HOW_TO_PLAY_MENU, true);
                        _state = STATE.SHOWING_HOW_TO_PLAY;
                    }
                    else if (_shop)
                    {
                        _shop = false;
                        _menuManager.Show(MenuManager.MENU.MAIN_MENU, false);
                        _menuManager.Show(MenuManager.MENU.BULLET_SHOP, true);
                        _bulletShopReturnState = STATE.SHOWING_MAIN_MENU;
                        _state = STATE.SHOWING_BULLET_SHOP;
                    }
                    break;

                // The game starts when the player continues past how-to-play. The run scores are
                // reset here.
                case STATE.SHOWING_HOW_TO_PLAY:
                    if (_continue)
                    {
                        _continue = false;
                        _main.Resume();
                        ResetScore();
                        _menuManager.SetWave(_main.GetWave());
                        _menuManager.Show(MenuManager.MENU.HOW_TO_PLAY_MENU, false);
                        _menuManager.Show(MenuManager.MENU.GAME_MENU, true);
                        _state = STATE.SHOWING_GAME_MENU;
                    }
                    break;

                // Runs every frame of play. Game over takes priority over pause, and the wave
                // bookkeeping below only runs when neither happened.
                case STATE.SHOWING_GAME_MENU:
                    _menuManager.SetScore(_score);
                    _menuManager.SetWaveScore(_waveScore);
                    _menuManager.SetMultiplier(_multiplier);

                    if (_gameOver)
                    {
                        _gameOver = false;

                        Ixrito.Core.SoundManager.PlaySound(SoundClips.GAME_OVER);
                        
                        _menuManager.SetWave(_main.GetWave());
                        UpdateHighScore();

                        // Analytics failures are swallowed so that a logging error cannot stop the
                        // game-over transition.
                        try
                        {
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("Wave" + _main.GetWave());
                        }
                        catch (Exception)
                        { 
                        }

                        PersistenceManager<TankBreakerSyncData>.SaveIfDirty();

                        _menuManager.Show(MenuManager.MENU.GAME_MENU, false);
                        _menuManager.Show(MenuManager.MENU.GAME_OVER_MENU, true);
                        // The delay uses level time, so the continue or ad decision comes one
                        // second after the game-over menu appears.
                        _timeToContinue = Time.timeSinceLevelLoad + _gameOverDelayTime;

                        _state = STATE.SHOWING_GAME_OVER_MENU;
                    }
                    else if (_pause || exitPressed)
                    {
                        _pause = false;
                        // Setting timeScale to 0 freezes scaled time during the pause menu.
                        // Resume, and ReloadGame for the logout path, set it back to 1.
                        Time.timeScale = 0;
                        _main.Pause();

                        _menuManager.Show(MenuManager.MENU.GAME_MENU, false);
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, true);
                        _state = STATE.SHOWING_PAUSE_MENU;
                    }
                    else
                    {
                        PersistenceManager<TankBreakerSyncData>.SaveIfDirty();

                        if (_allBulletsFired == true)
                        {
                            _allBulletsFired = false;
                            _menuManager.ShowHurryUpButtons(true);
                        }


                        // The two gameplay events lead to separate steps. A finished move adds the
                        // wave into the score, while all bullets stopping starts the background
                        // scroll. Either one hides the hurry-up buttons and refreshes the wave
                        // display.
                        if (_movingDone || _allBulletsStopped)
                        {
                            if (_movingDone == true)
                            {
                                _movingDone = false;
                                _moving = false;

                                if (_waveScore > 0)
                                {
                                    _waveCompleteEffect.Clear();
                                    _waveCompleteEffect.Play();

                                    SoundManager.PlaySound(SoundClips.WAVE_COMPLETE);
                                }

                                // With no kills the wave score counts once. For example, a wave
                                // score of 40 with 3 kills adds 120, and with 0 kills it adds 40.
                                if (_multiplier == 0)
                                {
                                    _score += _waveScore;
                                }
                                else
                                {
                                    _score += _waveScore * _multiplier;
                                }

                                // Achievements are reported for the wave number minus one and only
                                // fire on exact matches.
                                UpdateAchievements(_main.GetWave() - 1);

                                _waveScore = 0;
                                _multiplier = 0;
                            }

                            if (_allBulletsStopped == true)
                            {
                                _moving = true;   
                            }

                            _allBulletsStopped = false;
                            _menuManager.ShowHurryUpButtons(false);
                            _menuManager.SetWave(_main.GetWave());
                        }

                        _menuManager.UpdatePowerUpUI(_main.ActivePowerUps, _main.PowerUpTurns);

                        if (_moving)
                        {
                            _left1.Move();
                            _left2.Move();
                            _right1.Move();
                            _right2.Move();

                            // The offset moves within one 0.125 step as the grid move progresses.
                            // For example, with _scrollPos at 0.25 and a move half done, the
                            // offset is 0.25 + 0.5 × 0.125 = 0.3125.
                            _scrollMaterial.mainTextureOffset = new Vector2(0, _scrollPos + (GridDataVault.CurrentMovePercentage * 0.125f));
                        }
                    }
                    break;

                case STATE.SHOWING_PAUSE_MENU:
                    if (_resume || exitPressed)
                    {
                        _resume = false;
                        Time.timeScale = 1;
                        _main.Resume();
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, false);
                        _menuManager.Show(MenuManager.MENU.GAME_MENU, true);
                        _state = STATE.SHOWING_GAME_MENU;
                    }
                    else if (_shop)
                    {
                        _shop = false;
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, false);
                        _menuManager.Show(MenuManager.MENU.BULLET_SHOP, true);
                        _bulletShopReturnState = STATE.SHOWING_PAUSE_MENU;
                        _state = STATE.SHOWING_BULLET_SHOP;
                    }
                    else if (_logout)
                    {
                        // Logging out reloads the whole scene, which destroys this object and
                        // starts again from LIMBO.
                        _logout = false;
                        GPGInterface.LogOut();
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, false);
                        _menuManager.Show(MenuManager.MENU.SPLASH_MENU, true);

                        ReloadGame();
                    }
                    else if (_quit)
                    {
                        _quit = false;
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, false);
                        _menuManager.Show(MenuManager.MENU.EXIT_CONFIRM, true);
                        _state = STATE.SHOWING_EXIT_CONFIRM;
                    }
                    break;

                case STATE.SHOWING_EXIT_CONFIRM:
                    if (_yes)
                    {
                        _yes = false;
                        _menuManager.Show(MenuManager.MENU.EXIT_CONFIRM, false);
                        _menuManager.SetLoadingText("BYE!");
                        _menuManager.Show(MenuManager.MENU.LOADING_MENU, true);
                        _state = STATE.QUITTING;
                    }
                    else if (_no || exitPressed)
                    {
                        _no = false;
                        _menuManager.Show(MenuManager.MENU.EXIT_CONFIRM, false);
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, true);
                        _state = STATE.SHOWING_PAUSE_MENU;
                    }
                    break;

                // Application.Quit is called once, and EXIT_LIMBO has no case, so Update does
                // nothing afterwards.
                case STATE.QUITTING:
                    Application.Quit();
                    _state = STATE.EXIT_LIMBO;
                    break;

                case STATE.SHOWING_GAME_OVER_MENU:
                    if (Time.timeSinceLevelLoad >= _timeToContinue)
                    {
                        // A rewarded continue is offered only when one is still allowed, an ad is
                        // loaded and the run scored more than 100. Otherwise the flow goes to the
                        // interstitial ad.
                        if (_canContinue && _rewarded.IsAdReady() && _score > 100)
                        {
                            _menuManager.Show(MenuManager.MENU.CONTINUE_MENU, true);
                            _state = STATE.SHOWING_CONTINUE_MENU;
                        }
                        else
                        {
                            _canContinue = true;
                            _state = STATE.START_SHOWING_GAME_OVER_AD;
                        }
                    }
                    break;

                // Accepting uses up the continue, and declining goes to the normal game-over ad.
                case STATE.SHOWING_CONTINUE_MENU:
                    if (_continue)
                    {
                        _continue = false;
                        _canContinue = false;
                        _menuManager.Show(MenuManager.MENU.CONTINUE_MENU, false);
                        _state = STATE.START_SHOWING_REWARDED_CONTINUE_AD;
                    }
                    else if (_no)
                    {
                        _no = false;
                        _menuManager.Show(MenuManager.MENU.CONTINUE_MENU, false);
                        _state = STATE.START_SHOWING_GAME_OVER_AD;
                    }
                    break;

                // Both ad flags are cleared just before Show so that an ad result arriving now can
                // only come from this ad.
                case STATE.START_SHOWING_REWARDED_CONTINUE_AD:
                    _adDone = false;
                    _rewardCompleted = false;
                    _rewarded.Show();
                    _state = STATE.SHOWING_REWARDED_CONTINUE_AD;
                    break;

                // If the reward was earned, the run resumes through _main.Continue with the score
                // kept. If the ad closed without a reward, the retry menu is shown instead.
                case STATE.SHOWING_REWARDED_CONTINUE_AD:
                    if (_adDone)
                    {
                        if (_rewardCompleted)
                        {
                            _main.Continue();
                            _menuManager.Show(MenuManager.MENU.GAME_OVER_MENU, false);
                            _menuManager.Show(MenuManager.MENU.GAME_MENU, true);
                            _state = STATE.SHOWING_GAME_MENU;
                        }
                        else
                        {
                            _menuManager.Show(MenuManager.MENU.GAME_OVER_MENU, false);
                            _menuManager.Show(MenuManager.MENU.RETRY_MENU, true);
                            _state = STATE.SHOWING_RETRY_MENU;
                        }
                    }
                    break;

                // RETRY_MENU is reached after this ad whether the ad completed or not, because
                // AdDoneHandler ignores its argument.
                case STATE.START_SHOWING_GAME_OVER_AD:
                    _adDone = false;
                    _gameOverAd.Show();
                    _state = STATE.SHOWING_GAME_OVER_AD;
                    break;

                case STATE.SHOWING_GAME_OVER_AD:
                    if (_adDone)
                    {
                        _menuManager.Show(MenuManager.MENU.GAME_OVER_MENU, false);
                        _menuManager.Show(MenuManager.MENU.RETRY_MENU, true);
                        _state = STATE.SHOWING_RETRY_MENU;
                    }
                    break;

                // Retry resets the scores before restarting the game through _main.Retry.
                case STATE.SHOWING_RETRY_MENU:
                    if (_retry || exitPressed)
                    {
                        _retry = false;
                        ResetScore();
                        _main.Retry();
                        _menuManager.Show(MenuManager.MENU.RETRY_MENU, false);
                        _menuManager.Show(MenuManager.MENU.GAME_MENU, true);
                        _state = STATE.SHOWING_GAME_MENU;
                    }
                    else if (_shop)
                    {
                        _shop = false;
                        _menuManager.Show(MenuManager.MENU.RETRY_MENU, false);
                        _menuManager.Show(MenuManager.MENU.BULLET_SHOP, true);
                        _bulletShopReturnState = STATE.SHOWING_RETRY_MENU;
                        _state = STATE.SHOWING_BULLET_SHOP;
                    }
                    break;

                // Leaving the shop forces a save, reapplies the chosen bullet, and syncs with the
                // cloud only when a purchase asked for it and the player is signed in. Otherwise
                // it returns through RETURNING_FROM_BULLET_SHOP.
                case STATE.SHOWING_BULLET_SHOP:
                    if (_back || exitPressed)
                    {
                        _back = false;
                        PersistenceManager<TankBreakerSyncData>.SaveIfDirty(true);
                        _menuManager.Show(MenuManager.MENU.BULLET_SHOP, false);

                        _main.ReplaceBullets(_selectedBullet);

                        if (TankBreakerPersistence.TimeToSync && GPGInterface.IsAuthenticated())
                        {
                            TankBreakerPersistence.TimeToSync = false;
                            _menuManager.Show(MenuManager.MENU.LOADING_MENU, true);
                            _syncReturnState = STATE.RETURNING_FROM_BULLET_SHOP;
                            StartSync();
                            _state = STATE.SYNCING_SAVE_GAME;
                        }
                        else
                        {
                            _state = STATE.RETURNING_FROM_BULLET_SHOP;
                        }
                    }
                    else if (_buy)
                    {
                        _buy = false;
                        _purchaseDone = false;

                        // Buying moves to PURCHASING, where the state waits for the store
                        // callback.
                        if (_buyIndex == 0)
                        {
                            _starBuyer.BuyPack1();
                            _state = STATE.PURCHASING;
                        }
                        else if (_buyIndex == 1)
                        {
                            _starBuyer.BuyPack2();
                            _state = STATE.PURCHASING;
                        }
                    }
                    break;

                // Any result, success or failure, returns to the shop and marks the save data as
                // needing a cloud sync.
                case STATE.PURCHASING:
                    if (_purchaseDone)
                    {
                        _purchaseDone = false;
                        _back = false; //no need to respond to this if we have started a purchase
                        _buy = false; //same here
                        TankBreakerPersistence.TimeToSync = true;
                        _state = STATE.SHOWING_BULLET_SHOP;
                    }
                    break;

                // Reopens whichever menu the shop was entered from and hides the loading overlay
                // that a sync may have shown.
                case STATE.RETURNING_FROM_BULLET_SHOP:
                if (_bulletShopReturnState == STATE.SHOWING_MAIN_MENU)
                    {
                        _menuManager.Show(MenuManager.MENU.MAIN_MENU, true);
                    }
                    else if (_bulletShopReturnState == STATE.SHOWING_PAUSE_MENU)
                    {
                        _menuManager.Show(MenuManager.MENU.PAUSE_MENU, true);
                    }
                    else if (_bulletShopReturnState == STATE.SHOWING_RETRY_MENU)
                    {
                        _menuManager.Show(MenuManager.MENU.RETRY_MENU, true);
                    }

                    _menuManager.Show(MenuManager.MENU.LOADING_MENU, false);
                    _state = _bulletShopReturnState;
                    break;

            }
        }

        /// <summary>
        /// The local high score is only raised, never lowered. The run score is reported to the
        /// leaderboard every time, even when it is lower.
        /// </summary>
        private void UpdateHighScore()
        {
            if (_score > PersistenceManager<TankBreakerSyncData>.Data.HighScore)
            {
                PersistenceManager<TankBreakerSyncData>.Data.HighScore = _score;
                PersistenceManager<TankBreakerSyncData>.SetDirty();
            }

            GPGInterface.ReportScore(_score);
        }

        /// <summary>
        /// Only waves 10, 25, 50 and 100 report anything.
        /// </summary>
        private void UpdateAchievements(int wave)
        {
            #region ACHIEVEMENTS

            if (wave == 10)
            {
                GPGInterface.ReportAchievement("ACHIEVEMENT_ID_WAVE_10");
            }
            else if (wave == 25)
            {
                GPGInterface.ReportAchievement("ACHIEVEMENT_ID_WAVE_25");
            }
            else if (wave == 50)
            {
                GPGInterface.ReportAchievement("ACHIEVEMENT_ID_WAVE_50");
            }
            else if (wave == 100)
            {
                GPGInterface.ReportAchievement("ACHIEVEMENT_ID_WAVE_100");
            }

            #endregion
        }

        private void ResetScore()
        {
            _score = 0;
            _waveScore = 0;
            _multiplier = 0;
        }

        /// <summary>
        /// Clears the previous result flags before subscribing, so the state machine only reacts to
        /// this sync's callback. The handler is removed again by SYNCING_SAVE_GAME.
        /// </summary>
        private void StartSync()
        {
            _syncDone = false;
            _reSave = false;
            _reloadGame = false;
            _sync.OnSyncDone += SyncDoneHandler;
            _sync.Sync(TankBreakerPersistence.Data);
        }

        /// <summary>
        /// timeScale is reset to 1 because Time.timeScale is not reset by loading a scene.
        /// Reloading the active scene then rebuilds everything from LIMBO.
        /// </summary>
        private void ReloadGame()
        {
            Time.timeScale = 1;
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Advances the background one step, wrapping 0.875 + 0.125 back to 0, and snaps the scroll
        /// objects to their end positions.
        /// </summary>
        private void MovingDoneHandler()
        {
            _movingDone = true;

            _scrollPos += 0.125f;
            if (_scrollPos >= 1)
            {
                _scrollPos = 0;
            }

            _left1.Snap();
            _left2.Snap();
            _right1.Snap();
            _right2.Snap();
        }

        private void RewardHandler(int actionID)
        {
        }

        /// <summary>
        /// Currency earned in play goes straight into the saved block balance.
        /// </summary>
        private void CurrencyHandler(int amount)
        {
            TankBreakerPersistence.AddBlocks(amount);
        }

        private void BulletSelectedHandler(BulletSettings bullet)
        {
            _selectedBullet = bullet;
        }

        private void PlayGameHandler()
        {
            _play = true;
        }

        private void ContinueHandler()
        {
            _continue = true;
        }

        private void PauseHandler()
        {
            _pause = true;
        }

        private void ResumeHandler()
        {
            _resume = true;
        }

        private void GameOverHandler()
        {
            _gameOver = true;
        }

        private void RetryHandler()
        {
            _retry = true;
        }

        private void ShopHandler()
        {
            _shop = true;
        }

        private void QuitHandler()
        {
            _quit = true;
        }

        private void YesHandler()
        {
            _yes = true;
        }

        private void NoHandler()
        {
            _no = true;
        }

        private void BackHandler()
        {
            _back = true;
        }

        private void BulletsFiredHandler()
        {
            _allBulletsFired = true;
        }

        private void AllBulletsStoppedHandler()
        {
            _allBulletsStopped = true;
        }
        
        /// <summary>
        /// Only units whose ScoreMode is 1 add score, by the damage dealt, but the wave score
        /// display is refreshed on every hit.
        /// </summary>
        private void UnitHitHandler(UnitBase unit, int damage, int damageMask, Vector3 pos)
        {
            if (damage > 0)
            {
                if (unit.Settings.ScoreMode == 1)
                {
                    _waveScore += damage;
                }
            }

            _menuManager.SetWaveScore(_waveScore);
        }

        /// <summary>
        /// Each kill of a unit with ScoreMode 1 adds one to the multiplier applied when the wave is
        /// added into the score.
        /// </summary>
        private void UnitKilledHandler(UnitBase unit)
        {
            if (unit.Settings.ScoreMode == 1)
            {
                _multiplier++;
            }
            _menuManager.SetMultiplier(_multiplier);
        }

        private void AdDoneHandler(bool completed)
        {
            _adDone = true;
        }

        /// <summary>
        /// The rewarded result is stored alongside the done flag so the continue state can choose
        /// between resuming and retrying.
        /// </summary>
        private void RewardedAdDoneHandler(bool rewarded)
        {
            _adDone = true;
            _rewardCompleted = rewarded;
        }

        /// <summary>
        /// Raised on success or failure. AUTHENTICATING reads the real outcome from
        /// IsAuthenticated.
        /// </summary>
        private void AuthHandler(bool success)
        {
            _authenticationDone = true;
        }

        private void PurchaseHandler(bool success)
        {
            _purchaseDone = true;
        }

        private void LoginHandler()
        {
            _login = true;
        }

        private void LogOutHandler()
        {
            _logout = true;
        }

        /// <summary>
        /// reset asks for a scene reload and save asks for a local save after the sync.
        /// cloudSaveIsFromNewerBuild is not used here.
        /// </summary>
        private void SyncDoneHandler(bool reset, bool save, bool cloudSaveIsFromNewerBuild)
        {
            _syncDone = true;
            _reSave = save;
            _reloadGame = reset;
        }

        #endregion

        #region BUTTON CALLS

        /// <summary>
        /// Called by the shop's buy buttons. The request is acted on only while the shop state is
        /// active.
        /// </summary>
        public void BuyPack(int index)
        {
            _buy = true;
            _buyIndex = index;
        }
        
        #endregion
    }
}
