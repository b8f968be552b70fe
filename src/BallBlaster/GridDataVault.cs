/*
 * Shares one static row-move progress value, from 0 to 1, among the grid manager, the grid pieces
 * and the scrolling background.
 */
namespace BallBlaster
{
    public class GridDataVault
    {
        public static float CurrentMovePercentage = 0 ;
        public static void IncreasePercentage( float increase )
        {
            CurrentMovePercentage += increase ;
            // Capped at 1 so that pieces snap to their targets.
            if( CurrentMovePercentage > 1 )
            {
                CurrentMovePercentage = 1 ;
            }
        }
    }
}
