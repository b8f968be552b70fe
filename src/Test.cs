/*
 * Starts the game at 60 frames per second and scrolls a background material in step with the
 * board. Each finished move advances the texture offset by one eighth, and during a move the
 * shared move percentage adds up to that eighth, so the offset wraps after eight moves.
 */
using BallBlaster;
using UnityEngine;

public class Test : MonoBehaviour
{
    [SerializeField] private BallBlasterMain        _main ;
    [SerializeField] private Material               _scrollMaterial ;
    
    private float   _scrollPos = 0;
    
    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 60 ;
        _main.Init();
        _main.OnMovingDone += MovingDoneHandler ;
    }

    private void Update()
    {
        if( _scrollMaterial != null )
        {
            // After three moves and halfway through the fourth, the offset y is 0.375 + 0.0625 =
            // 0.4375.
            _scrollMaterial.mainTextureOffset = new Vector2(0, _scrollPos + GridDataVault.CurrentMovePercentage * (1.0f/8.0f) );
        }
    }
    
    private void MovingDoneHandler()
    {
        _scrollPos += (1.0f/8.0f) ;
        // Wraps back to 0 after eight moves.
        if( _scrollPos >= 1)
        {
            _scrollPos = 0 ;
        }
    }

    public void Quit()
    {
        Application.Quit() ;
    }
}
