/*
 * Builds the walls around the grid as child objects with box colliders: four solid borders on the
 * border layer, and a trigger on the kill-box layer along the bottom. Any object with a Projectile
 * component that enters the trigger has StopMoving called on it. The static Build creates the
 * component, and the private Build lays out the colliders in the parent's local space. The walls
 * enclose cells centered from x = 0 to width - 1 and from y = 0 down to -(height - 1).
 */
using UnityEngine;

namespace BallBlaster
{
    public class BounceBox : MonoBehaviour
    {
        private const float TILE_SIZE = 1 ;
        private const float BORDER_SIZE = 1 ;
        
        private OnTrigger2D _trigger ;

        public static void Build( Transform parent, Vector2 gridSize, float killBoxHeight, 
            int borderLayer, int killBoxLayer )
        {
            var obj = new GameObject().AddComponent<BounceBox>() ;
            obj.name = "BounceBox" ;
            obj.transform.parent = parent ;
            obj.transform.localPosition = Vector3.zero ;
            obj.gameObject.layer = borderLayer ;
            obj.Build( gridSize, killBoxHeight, borderLayer, killBoxLayer ) ;
        }
        
        /// <summary>
        /// Example with width 8 and height 12: the left wall is at x = -1 and the right wall at x =
        /// 8, each 1 wide and 14 tall and centered at y = -5.5. The top wall is at (3.5, 1) and the
        /// bottom wall at (3.5, -12), each 8 wide.
        /// </summary>
        private void Build( Vector2 gridSize, float killBoxHeight, int borderLayer, int killBoxLayer )
        {
            var height = gridSize.y + 2 ;
            float posY = 0.5f;
            float posYoffset = posY - gridSize.y / 2 ;
            float posXoffset = gridSize.x / 2 - posY;
            
            CreateColliderObject( "left", borderLayer, -posY - 0.5f, posYoffset, TILE_SIZE, height ) ;
            CreateColliderObject( "right", borderLayer, -posY + 0.5f + gridSize.x, posYoffset, TILE_SIZE, height ) ;
            CreateColliderObject( "top", borderLayer, posXoffset, posY + 0.5f, gridSize.x, TILE_SIZE ) ;
            CreateColliderObject( "bottom", borderLayer, posXoffset, posY - 0.5f - gridSize.y, gridSize.x,  TILE_SIZE ) ;
            
            // The kill box sits on top of the bottom wall: its centre is at 0.5 + killBoxHeight /
            // 2 - height. With height 12 and a kill box of 2, it spans y = -11.5 to -9.5.
            var obj = CreateColliderObject( "ProjectileKillBox", killBoxLayer, 
                posXoffset, posY + killBoxHeight / 2 - gridSize.y, gridSize.x,  killBoxHeight, true ) ;
            _trigger = obj.AddComponent<OnTrigger2D>() ;
            _trigger.OnEnter += TriggerHandler ;
        }

        private GameObject CreateColliderObject( string name, int layer, float x, float y, float width, float height,
            bool trigger = false )
        {
            var obj = new GameObject( name ) ;
            obj.transform.parent = this.transform ;
            obj.transform.localPosition = new Vector3( x, y, 0 ) ;
            obj.layer = layer ;
            
            var col = obj.AddComponent<BoxCollider2D>() ;
            col.offset = Vector2.zero ;
            col.size = new Vector2( width, height ) ;
            col.isTrigger = trigger ;
            return obj ;
        }

        /// <summary>
        /// Only objects that carry a Projectile component are stopped.
        /// </summary>
        private void TriggerHandler( Collider2D collider )
        {
            var proj = collider.gameObject.GetComponent<Projectile>() ;
            if( proj != null )
            {
                proj.StopMoving() ;
            }
        }
    }
}
