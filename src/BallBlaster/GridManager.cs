/*
 * Owns the units on the grid and moves the board down once per turn. Init builds the grid walls,
 * the wave data and three starting rows. After that, once StartMoving is called and every unit
 * reports ready, Update adds a row at InsertionRow and sets all pieces moving. While they move, it
 * advances the shared move percentage and repositions the units, and it raises OnRowMoved when all
 * pieces arrive. Units are created through the grid's OnNewPiece event and removed when they die
 * or request clean-up; their hit, kill and reward events are forwarded to this class's listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BallBlaster
{
    public class GridManager : MonoBehaviour
    {
        private GridSettings        _settings ;
        private LayerSettings       _layers ;
        private Transform           _gridOrigin ;
        private BlastGrid           _grid ;
        
        private WaveManager         _waveManager = new WaveManager() ;
        
        private List<UnitBase>      _units = new List<UnitBase>() ;
        
        public float CurrentMovePercentage = 0 ;
        private STATE               _state = STATE.LIMBO ;
        private bool                _startMoving ;
        /// <summary>
        /// Starts at 1 and rises by one for each row added after the starting rows.
        /// </summary>
        public int                  Wave = 1 ;
        public Action               OnRowMoved ;
        public Action<PowerUp>      OnUnitReward ;
        public UnitBase.DeadDelegate OnUnitKilled ;
        public UnitBase.HitDelegate OnUnitHit ;

        public void Init( LayerSettings layers, GridSettings settings, WaveSettings waves, Transform gridOrigin )
        {
            // Clears the shared progress so that the first move starts from zero.
            GridDataVault.CurrentMovePercentage = 0;
            _settings = settings ;
            _layers = layers ;
            _gridOrigin = gridOrigin ;
            _grid = new BlastGrid() ;
            // Hooked before SetupInitialWave so that the starting rows get units.
            _grid.OnNewPiece += NewPieceHandler ;
            _grid.Width = this._settings.GridWidth ;
            _grid.Height = this._settings.GridHeight ;
            BounceBox.Build( _gridOrigin, 
                new Vector2(_grid.Width, _grid.Height), 
                this._settings.KillBoxHeight, 
                 this._layers.BorderLayer, this._layers.KillBoxLayer ) ;
            _grid.Init() ;
            _waveManager.Init( waves ) ;
            SetupInitialWave() ;

            _state = STATE.INITIALIZING ;
        }

        private void Update()
        {
            switch ( _state )
            {
                case STATE.LIMBO:
                {
                    // Do nothing
                }
                break ;

                case STATE.INITIALIZING:
                {
                    _state = STATE.IDLE ;
                }
                break ;

                case STATE.IDLE:
                {
                    // A start request waits in IDLE until every unit reports ReadyForNextWave.
                    if( _startMoving && ReadyForNextRow() )
                    {
                        _startMoving = false ;
                        _waveManager.ResetForNextWave();
                        // The wave number rises before MaxUnits is asked, so the new row uses the
                        // next wave's limit.
                        Wave++ ;
                        _grid.AddRow( _settings.InsertionRow, _waveManager.MaxUnits(Wave) ) ;
                        _grid.SetPiecesTargetsToNextRow( 1 ) ;
                        _state = STATE.MOVING_ROW ;
                    }
                }
                break ;

                case STATE.MOVING_ROW:
                {
                    // Move board down one row
                    if( _grid.MovePieces() )
                    {
                        // Progress is cleared once all pieces arrive, so the next move starts at
                        // 0.
                        GridDataVault.CurrentMovePercentage = 0f ;
                        if( OnRowMoved != null )
                        {
                            OnRowMoved() ;
                        }
                        _state = STATE.IDLE ;
                    }
                    else
                    {
                        // Progress grows by scaled frame time, so a move takes about one second at
                        // timeScale 1 and half that at double speed.
                        GridDataVault.IncreasePercentage( Time.deltaTime );
                    }
                    
                    int i ;
                    var worldPos = _gridOrigin.position ;
                    // Units follow their pieces on every frame of the move, including the final
                    // one.
                    for( i=0; i<_units.Count; ++i )
                    {
                        _units[i].UpdatePosition( worldPos );
                    }                    
                }
                break ;
            }
        }

        /// <summary>
        /// Stops at the first unit that isn't ready; an empty list counts as ready.
        /// </summary>
        private bool ReadyForNextRow()
        {
            bool isRdy = true ;
            int count = _units.Count ;
            for( int i=0; isRdy && i<count; ++i )
            {
                if( !_units[i].ReadyForNextWave() )
                {
                    isRdy = false ;
                }
            }
            return isRdy ;
        }
        
        /// <summary>
        /// The piece is removed from the grid and unlinked before the unit cleans itself up.
        /// </summary>
        private void RemoveUnit( UnitBase unit )
        {
            _grid.RemovePiece( unit.GridReference );
            unit.GridReference = null ;
            _units.Remove( unit ) ;
            unit.CleanUp();
        }

        /// <summary>
        /// Destroys each unit's GameObject directly; Restart clears the grid pieces separately,
        /// beforehand.
        /// </summary>
        private void RemoveAllUnits()
        {
            UnitBase u ;
            int count = _units.Count ;
            for( int i=0; i<count; ++i )
            {
                u = _units[i] ;
                u.GridReference = null ;
                Destroy( u.gameObject ) ;
                _units[i] = null ;
            }
            _units.Clear() ;
        }

        /// <summary>
        /// Resets the wave number and requests one piece in each of rows 1, 2 and 3.
        /// </summary>
        private void SetupInitialWave()
        {
            this.Wave = 1 ;
            _grid.AddRow(1, 1);
            _grid.AddRow(2, 1);
            _grid.AddRow(3, 1);
        }

        /// <summary>
        /// A unit is created only when the wave manager supplies settings for the current wave;
        /// otherwise the piece stays in the grid with no unit.
        /// </summary>
        private void NewPieceHandler( GridPiece piece )
        {
            var us = new WaveSettings.UnitSettings() ;
            if( _waveManager.GetUnit( Wave, ref us ) )
            {
                var unit = UnityEngine.Object.Instantiate<UnitBase>( _settings.BaseUnitPrefab ) ;
                unit.SelfDestructY = _settings.GridHeight + 2 ; // move past bottom border
                unit.Init( us.Unit, piece, us.HitPoints, us.MoveSpeed ) ;
                unit.OnHit += UnitHitHandler ;
                unit.OnDead += UnitDeadHandler ;
                unit.OnKilled += UnitKilledHandler ;
                unit.OnCleanUpRequest += UnitCleanUpRequestHandler ;
                unit.UpdatePosition( _gridOrigin.position ) ;
                _units.Add( unit ) ;
            } 
        }

        private void UnitCleanUpRequestHandler( UnitBase unit )
        {
            RemoveUnit( unit ) ;
        }

        private void UnitHitHandler( UnitBase unit, int damage, int damageMask, Vector3 point )
        {
            if( OnUnitHit != null )
            {
                OnUnitHit( unit, damage, damageMask, point ) ;
            }
        }

        private void UnitKilledHandler( UnitBase unit )
        {
            if( OnUnitKilled != null )
            {
                OnUnitKilled( unit ) ;
            }
        }

        private void UnitDeadHandler( UnitBase unit )
        {
            if( OnUnitReward != null && unit.Settings != null && unit.Settings.Reward != null )
            {
                OnUnitReward( unit.Settings.Reward ) ;
            }
            RemoveUnit( unit ) ;
        }
        
        public void StartMoving()
        {
            _startMoving = true ;
        }

        /// <summary>
        /// Clears the pieces, resets the waves and destroys the units, then builds the starting
        /// rows again with Wave back at 1.
        /// </summary>
        public void Restart()
        {
            _grid.RemoveAllPieces();
            _waveManager.ResetForNewGame();
            RemoveAllUnits();
            SetupInitialWave() ;
        }

        /// <summary>
        /// Walks backwards because RemoveUnit shrinks _units. Removes units in rows greater than
        /// GameOverRow - 4, so a game-over row of 10 clears rows 7 and below, and destroys their
        /// GameObjects.
        /// </summary>
        public void ContinueFromGameOver()
        {
            var count = _units.Count ;
            var row = _settings.GameOverRow - 4 ;
            for( int i=count-1; i>=0; --i )
            {
                var u = _units[i] ;
                if( u.GridReference.GridY > row )
                {
                    RemoveUnit( u ) ;
                    Destroy( u.gameObject ) ;
                }
            }   
        }
        
        /// <summary>
        /// Stops at the first unit on or past the game-over row.
        /// </summary>
        public bool IsGameOver()
        {
            bool isGameOver = false ;
            int count = _units.Count ;
            int gameOverRow = _settings.GameOverRow ;
            for( int i=0; !isGameOver && i<count; ++i )
            {
                if( _units[i].OnOrOverGameOverRow( gameOverRow ) )
                {
                    isGameOver = true ;
                }
            }

            return isGameOver ;
        }

        public void StopAllBullets()
        {
            var count = _units.Count ;
            for( int i=0; i < count; i++ )
            {
                _units[i].StopAllBullets() ;
            }
        }

        private enum STATE
        {
            LIMBO,
            INITIALIZING,
            IDLE,
            MOVING_ROW,
        }
    }
}
