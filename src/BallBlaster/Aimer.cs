/*
 * Turns a mouse press, or the first touch, into either gun movement or an aimed shot, using a
 * four-state machine polled in Update. A press in a band around the gun's height enters moving:
 * DownWorldPos follows the pointer and Moving stays true while the press is held. A press higher
 * up enters aiming: a drag line is shown, and a bounce preview built from 2D circle casts appears
 * once the drag is long enough. Releasing after a long enough drag raises OnFire, and the aimer
 * then stays disabled until Restart is called. SetGun must be called first, because handling a
 * press reads the gun and its transform.
 */
using UnityEngine ;

namespace BallBlaster
{
    public class Aimer : MonoBehaviour
    {
        // Inspector
        public int AimSteps = 4 ;
        /// <summary>
        /// Lowest firing elevation, in degrees above horizontal; CalcDirection raises any flatter
        /// direction to this angle.
        /// </summary>
        public float MinAngle = 10 ;           
        /// <summary>
        /// Radius of the circle the preview casts sweep, so the preview bounces where a ball of
        /// this size would first touch.
        /// </summary>
        public float ProjectileRadius = 0.25f ;
        /// <summary>
        /// World point the gun is steered toward; it is set back to the gun's own position when a
        /// move press ends.
        /// </summary>
        public Vector3 DownWorldPos = Vector3.zero ;
        
        // Internal
        [SerializeField] private LayerSettings _layers ;
        [SerializeField] private Camera _cam ;
        [SerializeField] private LineRenderer _line ;
        [SerializeField] private LineRenderer _aimLine ;

        private Transform   _gunTransform ;
        private Gun         _playerGun ;
        /// <summary>
        /// True only while a move press is held; cleared when the press ends or input is paused.
        /// </summary>
        public bool         Moving ;
        /// <summary>
        /// StartPos and EndPos are the drag ends projected 2 units in front of the camera, and they
        /// are used only for the drag line.
        /// </summary>
        public Vector3      StartPos ;
        public Vector3      EndPos ;
        /// <summary>
        /// _start and _end are screen pixels, used to measure the drag length against the screen
        /// height and to derive the direction.
        /// </summary>
        private Vector2     _start ; 
        private Vector2     _end ; 
        private Vector2     _direction ;
        private float       _sinAngle ;
        /// <summary>
        /// Room for two hits, so that a bounce can take the second hit when the first one is the
        /// object the ball just bounced off.
        /// </summary>
        private RaycastHit2D[] _hits = new RaycastHit2D[ 2 ] ;

        private STATE       _state = STATE.UP ;
        /// <summary>
        /// Set by Restart and read only in the DISABLED state.
        /// </summary>
        private bool        _reset ;
        public bool         Paused ;

        public System.Action<Vector2> OnFire ;

        private void Update()
        {
            // Mouse button 0 takes priority; touch 0 is read only when the mouse button is not
            // held.
            bool        pressed = false ;
            Vector2     pos = Vector2.zero ;
            Vector3     v3 = Vector3.zero ;

            if( Input.GetMouseButton(0) )
            {
                pos = Input.mousePosition ;                
                pressed = true ;
            }
            else if( Input.touchCount > 0 )
            {
                pos = Input.GetTouch(0).position ;                              
                pressed = true ;
            }

            switch( _state )
            {
                case STATE.UP:
                {
                    
                    if( !Paused )
                    {
                        if( pressed )
                        {
                            _start = pos ;
                            _end = pos ;
                            StartPos = _cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 2)) ;
                            // Projects the press to the gun's distance from the camera, so its
                            // world height can be compared with the gun's.
                            v3 = _cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, Vector3.Distance(_gunTransform.position, _cam.transform.position))) ;                
                            // Press bands: from 0.5 below the gun up to 1 above it starts moving,
                            // higher starts aiming, and lower is ignored, leaving the state UP.
                            // With the gun at y = -3, a press at -2.2 moves the gun, one at 0
                            // aims, and one at -4 does nothing.
                            if( v3.y < _gunTransform.position.y + 1 )
                            {
                                if( v3.y > _gunTransform.position.y - 0.5f )
                                {
                                    DownWorldPos = v3 ;
                                    _state = STATE.DOWN_MOVING ;
                                }
                            }
                            else
                            {
                                // The gun's animator stays off while aiming; every path out of
                                // aiming turns it back on, either directly or, after a shot,
                                // through Restart.
                                _playerGun.EnableAnimator( false ) ;
                                SetLineWidth() ;
                                // Both ends start at the press point; after this, only index 1
                                // follows the drag.
                                _line.SetPosition( 0, StartPos ) ;
                                _line.SetPosition( 1, StartPos ) ;
                                _line.enabled = true ;
                            
                                _state = STATE.DOWN_AIMING ;
                            }
                        }
                    }
                }
                break;

                case STATE.DOWN_MOVING:
                {
                    if( !Paused && pressed )
                    {
                        DownWorldPos = _cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, Vector3.Distance(_gunTransform.position, _cam.transform.position))) ;                
                        Moving = true ;
                    }
                    else
                    {
                        // When the press ends or input is paused, the move target snaps back to
                        // the gun so that it stops where it is.
                        DownWorldPos = _gunTransform.position ;
                        Moving = false ;
                        _state = STATE.UP ;
                    }
                }
                break ;

                case STATE.DOWN_AIMING:
                {
                    // Pausing during an aim cancels it without firing.
                    if( Paused )
                    {
                        _playerGun.EnableAnimator( true ) ;
                        _aimLine.enabled = false ;
                        _line.enabled = false ;
                        
                        _state = STATE.UP ;
                    }
                    else if( pressed )
                    {
                        _end = pos ; 
                        EndPos = _cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 2)) ;
                        // The turret follows the drag on every frame, even when the drag is too
                        // short to fire.
                        CalcDirection() ;
                        
                        // The threshold is one eighth of the screen height, using integer
                        // division; on a 1080-pixel-tall screen that is 135 pixels. A shorter drag
                        // hides the preview, and releasing it cancels the shot.
                        if( Vector2.Distance(_start, _end) > Screen.height / 8 )
                        {
                            if( !_aimLine.enabled )
                            {
                                _aimLine.enabled = true ;
                            }
                            DrawAimLine() ;
                        }
                        else
                        {
                            _aimLine.enabled = false ;
                        }
                        _line.SetPosition( 1, EndPos ) ;
                    }
                    else
                    {
                        _aimLine.enabled = false ;
                        _line.enabled = false ;

                        // Uses _end from the last pressed frame, because the pointer position is
                        // not read on the release frame.
                        if( Vector2.Distance(_start, _end) > Screen.height / 8 )
                        {
                            CalcDirection() ;
                            OnFire?.Invoke( _direction ) ;
                            _reset = false ;
                            // No presses are handled from here until Restart sets _reset.
                            _state = STATE.DISABLED ;
                        }
                        else
                        {
                            _playerGun.EnableAnimator( true ) ;
                            _state = STATE.UP ;
                        }
                    }
                }
                break ;

                case STATE.DISABLED:
                {
                    if( _reset )
                    {
                        _reset = false ;

                        _playerGun.EnableAnimator( true ) ;
                        _state = STATE.UP ;
                    }
                }
                break ;
            }
        }

        private enum STATE
        {
            UP,
            DOWN_AIMING,
            DOWN_MOVING,
            DISABLED,
        }

        /// <summary>
        /// Chooses a much thinner line for a perspective camera, where the line sits 2 units from
        /// the camera, than for an orthographic one.
        /// </summary>
        private void SetLineWidth()
        {
            if( _cam.orthographic )
            {
                _line.widthMultiplier = 0.1f ;
            }
            else
            {
                _line.widthMultiplier = 0.01f ;
            }
        }

        /// <summary>
        /// The direction runs from the drag start to the drag end. It is negated when it points
        /// downward, so a pull down and to the left fires up and to the right.
        /// </summary>
        private void CalcDirection()
        {
            _direction = (_end - _start).normalized ;
            if( _direction.y < 0 )
            {
                _direction.y = -_direction.y ;
                _direction.x = -_direction.x ;
            }
            // Clamp direction
            _sinAngle = Mathf.Sin( MinAngle * Mathf.Deg2Rad ) ;
            // Example: MinAngle 10 gives a sine of about 0.174, so (0.995, 0.1) becomes (0.995,
            // 0.174), which normalizes to about (0.985, 0.172), or 10 degrees.
            if( _direction.y < _sinAngle)
            {
                _direction.y = _sinAngle ;
                _direction = _direction.normalized ;
            }
            // Because y is never negative here, acos(x) gives the angle from +x in the range 0 to
            // 180; the angle is negated for the turret's z rotation, so straight up (x = 0) gives
            // -90.
            float angle = -Mathf.Acos(_direction.x) * Mathf.Rad2Deg ;
            _playerGun.AlignTurret( new Vector3(0, 0, angle) );
        }

        /// <summary>
        /// Starting at the gun, each step casts a circle along the current direction, places the
        /// next point at the contact centroid and reflects the direction there; after the kill box
        /// is hit, the position no longer advances.
        /// </summary>
        private void DrawAimLine()
        {
            Vector2     posV2 = new Vector2( _gunTransform.position.x, _gunTransform.position.y ) ;
            Vector2     currDir = _direction ;

            int     maxLineSteps, count = 0 ;
            GameObject obj = null ;
            bool    killBox = false ;

            _aimLine.SetPosition( 0, new Vector3(posV2.x, posV2.y, _gunTransform.position.z) );

            // The number of points used is min(AimSteps, positionCount).
            if( AimSteps >= _aimLine.positionCount )
            {
                maxLineSteps = _aimLine.positionCount ;
            }
            else
            {
                maxLineSteps = AimSteps ;
            }

            for( int i = 1 ; i < maxLineSteps ; ++i )
            {
                if( !killBox )
                {
                    // The cast has unlimited length and only tests the border, unit and kill-box
                    // layers.
                    count = Physics2D.CircleCastNonAlloc( posV2, ProjectileRadius, currDir, _hits, float.PositiveInfinity, 
                        (1 << _layers.BorderLayer) | (1 << _layers.UnitLayer) | (1 << _layers.KillBoxLayer) ) ;
                    if( count > 0 )
                    {
                        var hit = _hits[ 0 ] ;
                        // A cast that starts at the previous contact can hit that same collider
                        // first. This picks the first hit from a different object and falls back
                        // to hit 0 when there is none.
                        if( count > 1 && obj != null )
                        {
                            // Skip if we hit the same object as the previous bounce
                            bool found = false ;
                            for( int k=0; !found && k<count; ++k )
                            {
                                if( _hits[k].transform.gameObject != obj )
                                {
                                    hit = _hits[k] ;
                                    found = true ;
                                }
                            }
                            if( !found )
                            {
                                hit = _hits[ 0 ] ;
                            }
                        }
                        // Reflects the incoming segment, from the previous point to the new
                        // contact, about the surface normal.
                        currDir = Vector2.Reflect( hit.centroid - posV2, hit.normal ) ;
                        posV2 = hit.centroid ;
                        obj = hit.transform.gameObject ;
                        
                        if( obj.layer == _layers.KillBoxLayer )
                        {
                            // From here on, the remaining points repeat this contact position.
                            killBox = true ;
                        }
                    }
                }
                _aimLine.SetPosition( i, new Vector3(posV2.x, posV2.y, _gunTransform.position.z) );
            }
            // Unused renderer positions collapse onto the last point, so no segments from an
            // earlier frame stay visible.
            for( int i = maxLineSteps ; i < _aimLine.positionCount ; ++i )
            {
                _aimLine.SetPosition( i, new Vector3(posV2.x, posV2.y, _gunTransform.position.z) );
            }
        }

        /// <summary>
        /// Caches the gun's transform and parks the move target at the gun, so the gun does not
        /// move at the start.
        /// </summary>
        public void SetGun( Gun gun )
        {
            _playerGun = gun ;
            _gunTransform = gun.transform ;
            DownWorldPos = gun.transform.position ;
        }

        /// <summary>
        /// Only sets a flag; the aimer returns to UP on the next Update in which it is DISABLED.
        /// </summary>
        public void Restart()
        {
            _reset = true ;
        }
    }
}
