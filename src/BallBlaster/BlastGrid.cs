/*
 * Holds the logical grid pieces and adds rows of them at random columns, raising OnNewPiece for
 * each new piece so a listener can create what the piece stands for. Moving happens in two steps:
 * SetPiecesTargetsToNextRow gives each piece a target, and MovePieces is called every frame until
 * it reports that all pieces have arrived. Width must be set before Init, because Init sizes the
 * column randomizer with it.
 */
using System ;
using System.Collections.Generic ;
using UnityEngine ;

namespace BallBlaster
{
    public class BlastGrid
    {
        public int      Width ;
        public int      Height ;
        
        public List<GridPiece> Pieces = new List<GridPiece>() ;
        private IndexRandomizer _randomizer = new IndexRandomizer() ;
        public Action<GridPiece> OnNewPiece ;

        private List<int> _rowIndexes = new List<int>();

        public void Init()
        {
            _randomizer.Init( Width ) ;
        }

        /// <summary>
        /// Creates one piece in row gridY for each column index that the randomizer writes into
        /// _rowIndexes for maxPieces.
        /// </summary>
        public void AddRow( int gridY, int maxPieces )
        {
            _randomizer.GetListOfUniqueIndexes( maxPieces, ref _rowIndexes ) ;
            var count = _rowIndexes.Count ;
            for( int i=0; i<count; ++i )
            {
                var p = new GridPiece() ;
                p.SetPos( _rowIndexes[i], gridY ) ;
                Pieces.Add( p ) ;
                if( OnNewPiece != null )
                {
                    OnNewPiece( p ) ;
                }
            }
        }

        public void AddPiece( GridPiece piece )
        {
            Pieces.Add( piece ) ;
        }

        public void RemovePiece( GridPiece piece )
        {
            Pieces.Remove( piece ) ;
        }
        
        public void RemoveAllPieces()
        {
            Pieces.Clear() ;
        }

        /// <summary>
        /// Each target is GridY + MoveSpeed, so a piece with a higher MoveSpeed travels several
        /// rows in one move.
        /// </summary>
        public void SetPiecesTargetsToNextRow( int rows )
        {
            int count = Pieces.Count ;
            GridPiece piece ;
            for( int i=0; i<count; ++i )
            {
                piece = Pieces[ i ] ;
                piece.SetTarget( piece.GridX, piece.GridY + piece.MoveSpeed ) ;
            }
        }

        /// <summary>
        /// Calls MoveToTarget on every piece without stopping early, so all of them advance on each
        /// frame.
        /// </summary>
        public bool MovePieces()
        {
            bool isDone = true ;
            var count = Pieces.Count ;
            for( int i=0; i<count; ++i )
            {
                if( !Pieces[i].MoveToTarget() )
                {
                    isDone = false ;
                }
            }
            return isDone ;
        }
    }
}
