/*
 * Runs one game's turn loop. Init creates the grid manager, the next frame spawns the gun and
 * wires up the aimer and grid events, and then the game cycles through aiming, shooting and moving
 * rows, either returning to aiming or entering game over. Handlers on the aimer, gun and grid only
 * set flags such as _fire, _doneMoving and IsSquashed, which Update reads on a later frame to
 * change state. Rewards from dead units are kept in two parallel lists and are reapplied and
 * counted down once per finished turn. Retry and Continue take effect only in the game-over state,
 * and DoubleSpeed changes Time.timeScale only while shooting or moving.
 */
using System.Collections.Generic ;
using UnityEngine ;

namespace BallBlaster
{
    /// <summary>
    /// This is the main component for the BallBlaster minigame
    /// </summary>
    public class BallBlasterMain : MonoBehaviour
    {
        public LayerSettings        Layers ;
        public GridSettings         Settings ;
        public GunSettings          GunConfig ;
        public BulletSettings       BulletConfig ;
        public WaveSettings         WavesConfig ;

        // Internal References
        [SerializeField] private Transform _gridOrigin ;
        private GridManager         _gridManager ;
        [SerializeField] private Aimer _aimer ;
        private Gun                 _playerGun ;
        
        // Data        
        public bool                 IsSquashed ;
        private bool                _pauseGame = false ;
        private bool                _resumeGame = false ;
        private STATE               _state = STATE.LIMBO ;
        private bool                _fire ;
        private bool                _doneMoving ;
        private bool                _retry = false ;
        private bool                _continue = false ;
        /// <summary>
        /// _doubleSpeed is the requested speed, and _speedIsDouble records what timeScale was last
        /// set to, so the scale is written only when the two differ.
        /// </summary>
        private bool                _doubleSpeed = false ;
        private bool                _speedIsDouble = false ;

        // Events
        public System.Action OnMovingDone ;
        public System.Action OnAllBulletsStopped ;
        public System.Action<int> OnReward ;
        public System.Action<int> OnCurrency ;
        public System.Action OnGameOver ;
        public System.Action OnAllBulletsFired ;
        public UnitBase.DeadDelegate OnUnitKilled ;
        public UnitBase.HitDelegate OnUnitHit ;

        /// <summary>
        /// Parallel lists: PowerUpTurns[i] holds the turns left for ActivePowerUps[i]. Both are
        /// added to, removed from and cleared together.
        /// </summary>
        public List<PowerUp>    ActivePowerUps = new List<PowerUp>() ;
        public List<int>        PowerUpTurns = new List<int>() ;

        /// <summary>
        /// Until this runs, Update stays in LIMBO and does nothing. The grid manager gets a
        /// GameObject of its own, and the gun is spawned on the next Update.
        /// </summary>
        public void Init()
        {
            var obj = new GameObject( "GridManager" ) ;
            _gridManager = obj.AddComponent<GridManager>() ;
            _gridManager.OnUnitKilled += UnitKilledHandler ;
            _gridManager.OnUnitHit += UnitHitHandler ;
            _gridManager.Init( Layers, Settings, WavesConfig, _gridOrigin ) ;

            _state = STATE.INITIALIZING ;
        }

        private void Update()
        {
            switch( _state )
            {
                case STATE.LIMBO:
                {
                    // Do Nothing
                }
                break ;

                case STATE.INITIALIZING:
                {
                    // The gun is placed relative to the grid origin at x = GridWidth / 2 - 0.5 and
                    // y = -GridHeight + KillBoxHeight + 1. With width 8, height 12 and a kill box
                    // of 2, that is (3.5, -9).
                    _playerGun = Instantiate<Gun>( Settings.BaseGunPrefab, 
                        _gridOrigin.position + new Vector3(Settings.GridWidth / 2 - 0.5f, -Settings.GridHeight + Settings.KillBoxHeight + 1, 0), 
                        Quaternion.identity ) ;
                    
                    _playerGun.Init( GunConfig, BulletConfig ) ;
                    _playerGun.OnHit += PlayerHitHandler ;
                    // Only handlers already on OnAllBulletsFired at this point are copied to the
                    // gun; handlers added later never reach it.
                    if( OnAllBulletsFired != null )
                    {
                        _playerGun.OnEmpty += OnAllBulletsFired ;
                    }
                    _aimer.SetGun( _playerGun ) ;
                    _aimer.OnFire += FireHandler ;
                    _gridManager.OnRowMoved += RowMovedHandler ;
                    _gridManager.OnUnitReward += UnitRewardHandler ;

                    IsSquashed = false ;

                    // The gun's collider is solid while aiming and shooting, and becomes a trigger
                    // while the rows move.
                    _playerGun.SetColliderToTrigger( false ) ;
                    _state = STATE.AIMING ;
                }
                break ;

                case STATE.AIMING:
                {                 
                    // While no shot is pending, the gun copies the aimer's move state and target
                    // on every frame.
                    if( _fire )
                    {
                        _fire = false ;
                        IsSquashed = false ;
                        _doubleSpeed = false ;
                        // FireHandler has already given the gun its direction.
                        _playerGun.Fire() ;
                        _state = STATE.SHOOTING ;
                    }
                    else
                    {                    
                        _playerGun.Moving = _aimer.Moving ;
                        _playerGun.SetMoveTarget( _aimer.DownWorldPos ) ;
                    }
                }
                break ;

                case STATE.SHOOTING:
                {
                    // Rows start moving only after every bullet has stopped; until then,
                    // double-speed requests are applied.
                    if( _playerGun.AllBulletsStopped() )
                    {
                        if( OnAllBulletsStopped != null )
                        {
                            OnAllBulletsStopped() ;
                        }
                        _playerGun.SetColliderToTrigger( true ) ;
                        _gridManager.StartMoving() ;
                        _state = STATE.MOVING ;
                    }
                    else
                    {
                        HandleDoubleSpeed() ;
                    }
                }
                break ;

                case STATE.MOVING:
                {
                    if( _doneMoving )
                    {
                        _doneMoving = false ;
                        // Normal speed is restored for aiming; if double speed is still requested,
                        // HandleDoubleSpeed applies it again in the next shooting phase.
                        Time.timeScale = 1 ;
                        _speedIsDouble = false ;
                        if( OnMovingDone != null )
                        {
                            OnMovingDone() ;
                        }
                        // Game over follows when a unit is on or past the game-over row, or when a
                        // squash was flagged during this turn.
                        if( _gridManager.IsGameOver() || IsSquashed )
                        {
                            _playerGun.StartDeathEffect() ;
                            _retry = false ;
                            _continue = false ;
                            if( OnGameOver != null )
                            {
                                OnGameOver() ;
                            }
                            _state = STATE.GAME_OVER ;
                        }
                        else
                        {
                            // Lets the aimer, which has been disabled since it fired, take input
                            // again.
                            _aimer.Restart() ;
                            _playerGun.Reload() ;
                            _playerGun.SetColliderToTrigger( false ) ;
                            ApplyPowerUps() ;
                            _state = STATE.AIMING ;
                        }
                    }
                    else
                    {
                        HandleDoubleSpeed() ;
                    }
                }
                break ;

                case STATE.GAME_OVER:
                {
                    if( _retry )
                    {
                        _retry = false ;

                        _aimer.Restart() ;
                        _playerGun.ShowModel( true ) ;
                        // Retry resets bullets and damage and clears all power-ups. Continue keeps
                        // them and has the grid manager remove the units below GameOverRow - 4.
                        _playerGun.ResetBullets() ;
                        _playerGun.Reload() ;
                        _gridManager.Restart() ;
                        _playerGun.SetColliderToTrigger( false ) ;
                        _playerGun.ResetDamageModifier() ;
                        ActivePowerUps.Clear() ;
                        PowerUpTurns.Clear() ;
                        _state = STATE.AIMING ;
                    }
                    else if( _continue )
                    {
                        _continue = false ;

                        _gridManager.ContinueFromGameOver() ;
                        _aimer.Restart() ;
                        _playerGun.ShowModel( true ) ;
                        _playerGun.Reload() ;
                        _playerGun.SetColliderToTrigger( false ) ;
                        _playerGun.ResetDamageModifier() ;
                        _state = STATE.AIMING ;
                    }
                }
                break ;
            }
        }

        private enum STATE
        {
            LIMBO,
            INITIALIZING,
            AIMING,
            SHOOTING,
            MOVING,
            GAME_OVER,
        }

        // Handlers
        private void RowMovedHandler()
        {
            _doneMoving = true ;
        }

        /// <summary>
        /// Writes Time.timeScale only when the requested speed differs from the speed last applied.
        /// </summary>
        private void HandleDoubleSpeed()
        {
            if( _doubleSpeed )
            {
                if( !_speedIsDouble )
                {
                    Time.timeScale = 2 ;
                    _speedIsDouble = true ;
                }
            }
            else if( _speedIsDouble )
            {
                Time.timeScale = 1 ;
                _speedIsDouble = false ;
            }
        }

        /// <summary>
        /// Rebuilds the per-turn modifiers from scratch: damage is reset and AimSteps set to 2,
        /// then the lists are walked backwards so that RemoveAt never shifts entries not yet
        /// visited. An entry with 0 turns left is removed; any other entry adds its damage
        /// modifier, may raise AimSteps, and loses one turn, so a TurnDuration of 2 applies on two
        /// turns and is removed on the third. When several entries raise AimSteps, the one at the
        /// lowest index wins because it is visited last.
        /// </summary>
        private void ApplyPowerUps()
        {
            var turns = ActivePowerUps.Count ;
            _playerGun.ResetDamageModifier() ;
            _aimer.AimSteps = 2 ;
            for( int i=turns-1; i>=0; --i )
            {
                var p = ActivePowerUps[i] ;
                if( PowerUpTurns[i] <= 0 )
                {
                    PowerUpTurns.RemoveAt( i ) ;
                    ActivePowerUps.RemoveAt( i ) ;
                }
                else
                {
                    _playerGun.AddDamageModifier(  p ) ;
                    if( p.AimLineSegmentsIncrease > 0 )
                    {
                        _aimer.AimSteps = 2 + p.AimLineSegmentsIncrease ;
                    }
                    PowerUpTurns[i]-- ;
                }
            }
        }

        /// <summary>
        /// The bullet and damage increases are applied at once, and the reward is also queued for
        /// per-turn modifiers. Currency is reported only when positive, while OnReward receives
        /// CustomActionID whenever it has listeners.
        /// </summary>
        private void UnitRewardHandler( PowerUp reward )
        {
            _playerGun.AddBulletCount( reward.BulletIncrease ) ;
            _playerGun.AddDamage( reward.DamageIncrease ) ;
            ActivePowerUps.Add( reward ) ;
            PowerUpTurns.Add( reward.TurnDuration ) ;
            if( reward.CurrencyIncrease > 0 && OnCurrency != null )
            {
                OnCurrency( reward.CurrencyIncrease ) ;
            }
            if( OnReward != null )
            {
                OnReward.Invoke( reward.CustomActionID ) ;
            }
        }

        /// <summary>
        /// The shot itself starts on the next Update in AIMING.
        /// </summary>
        private void FireHandler( Vector2 vector2 )
        {
            _fire = true ;
            _playerGun.Direction = vector2 ;
        }
        
        /// <summary>
        /// Only hits from objects whose UnitColissionInterface names a unit able to squash the
        /// player count.
        /// </summary>
        private void PlayerHitHandler( GameObject other )
        {
            var col = other.GetComponent<UnitColissionInterface>() ;
            if( col != null && col.Unit.Settings.CanSquashPlayer )
            {
                IsSquashed = true ;
            }
        }

        /// <summary>
        /// These context-menu entries can trigger the methods from the Inspector; each one only
        /// sets a flag that is read in GAME_OVER.
        /// </summary>
        [ContextMenu("CONTINUE")] 
        public void Continue()
        {
            _continue = true ;
        }

        [ContextMenu("RETRY")]
        public void Retry()
        {
            _retry = true ;
        }

        [ContextMenu("Stop All Bullets")]
        public void KillAllBullets()
        {
            _playerGun.StopAllBullets() ;
            _gridManager.StopAllBullets() ;
        }

        public void DoubleSpeed( bool on )
        {
            _doubleSpeed = on ;
        }

        /// <summary>
        /// Returns 0 before Init has created the grid manager.
        /// </summary>
        public int GetWave()
        { 
            if( _gridManager == null )
            {
                return 0 ;
            }
            return _gridManager.Wave ; 
        }

        /// <summary>
        /// Only blocks aimer input; Time.timeScale and this class's state are left unchanged.
        /// </summary>
        public void Pause()
        {
            _aimer.Paused = true ;
        }

        public void Resume()
        {
            _aimer.Paused = false ;
        }

        public Transform GetPlayerPos()
        {
            return _playerGun.transform ;
        }

        public void ReplaceBullets( BulletSettings settings )
        {
            _playerGun.ReplaceBullets( settings ) ;
        }

        /// <summary>
        /// Forwards unit hits from the grid manager to this class's listeners.
        /// </summary>
        private void UnitHitHandler( UnitBase unit, int damage, int damageMask, Vector3 pos )
        {
            if( OnUnitHit != null )
            {
                OnUnitHit( unit, damage, damageMask, pos ) ;
            }
        }

        private void UnitKilledHandler( UnitBase unit )
        {
            if( this.OnUnitKilled != null )
            {
                OnUnitKilled( unit ) ;
            }
        }
    }
}
