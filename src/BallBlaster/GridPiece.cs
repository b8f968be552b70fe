/*
 * Tracks a piece's whole-cell grid position, its target cell, and a fractional display position
 * between the two. MoveToTarget reads the shared move percentage. Below 1, PosX and PosY become
 * the start cell plus that fraction of the offset; at 1, the piece snaps to the target and takes
 * it as its new grid cell.
 */
using UnityEngine;

namespace BallBlaster
{
    public class GridPiece
    {
        public int GridX ;
        public int GridY;
        public float PosX;
        public float PosY;
        public int TargetGridX = 0;
        public int TargetGridY = 0;
        /// <summary>
        /// Rows the piece advances on each board move.
        /// </summary>
        public int MoveSpeed = 1 ;

        /// <summary>
        /// Places the piece directly, with its display position matching the cell.
        /// </summary>
        public void SetPos( int gridX, int gridY )
        {
            GridX = gridX ;
            GridY = gridY ;
            
            PosX = gridX ;
            PosY = gridY ;
        }

        public void SetTarget( int gridX, int gridY )
        {
            TargetGridX = gridX ;
            TargetGridY = gridY ;
        }

        public bool MoveToTarget()
        {
            bool isDone = false ;

            float perc = GridDataVault.CurrentMovePercentage;

            // A piece already at its target is done and unchanged; with MoveSpeed 0, that is the
            // case at once.
            if( GridX == TargetGridX && GridY == TargetGridY)
            {
                isDone = true ;
            }
            else if( perc < 1 )
            {
                int delta = (TargetGridX - GridX) ;
                // A one-cell step moves by perc toward the target; longer steps scale it, e.g. a
                // 3-row move at perc 0.5 is 1.5 rows along.
                if( delta < -1 || delta > 1 )
                {
                    PosX = GridX + perc * (TargetGridX - GridX ) ;
                }
                else if( delta != 0 )
                {
                    PosX = GridX + perc * delta ;
                }
                
                delta = (TargetGridY - GridY) ;
                if( delta < -1 || delta > 1 )
                {
                    PosY = GridY + perc * (TargetGridY - GridY);
                }
                else if( delta != 0 )
                {
                    PosY = GridY + perc * delta;
                }
            }
            else
            {
                // The grid cell changes only here, once progress has reached 1.
                PosX = TargetGridX ;
                PosY = TargetGridY ;
                GridX = TargetGridX ;
                GridY = TargetGridY ;
                isDone = true ;
            }
            
            return isDone ;
        }
    }
}
