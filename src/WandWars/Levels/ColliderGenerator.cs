/*
 * Merges a grid of tiles into fewer box colliders. The constructor sorts the tiles, then starts a
 * one-tile rectangle at each tile that no rectangle has claimed yet. TraverseMap grows that
 * rectangle right, down or diagonally, but only while each new row or column is completely filled.
 * Claimed tiles have their own child colliders disabled. Once all rectangles exist, one GameObject
 * with a BoxCollider2D is created per rectangle. Tiles are addressed by X and Center.y, and the
 * traversal compares them with steps of exactly 1.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace WandWars {
    public class ColliderGenerator {
        /// <summary>
        /// A rectangle in tile coordinates. InitialPosition is the tile it started from, Position
        /// is the midpoint between that tile and the far corner, and Size is its width and height
        /// in tiles.
        /// </summary>
        private class TileCollider {
            public Transform Parent;
            public int Layer;
            public Vector2 InitialPosition;
            public Vector2 Position;
            public Vector2 Size;
            public Vector2 Center;

            public TileCollider(Vector2 tilePosition, Vector2 size) {
                this.Position = this.InitialPosition = tilePosition;
                this.Size = size;
                this.Center = new Vector2(0f, 0f);
            }

            public void AddTile(Vector3 newTilePosition) {
                // The new tile is always the far corner. For example, initial (2,5) and new tile
                // (4,6) give Position (3, 5.5) and Size (3, 2).
                this.Position = new Vector3((this.InitialPosition.x + newTilePosition.x) * 0.5f, (this.InitialPosition.y + newTilePosition.y) * 0.5f, 0f);
                this.Size.x = Mathf.Abs(this.InitialPosition.x - newTilePosition.x) + 1;
                this.Size.y = Mathf.Abs(this.InitialPosition.y - newTilePosition.y) + 1;
            }

            public Vector3 WorldPosition {
                get {
                    // Shifts the midpoint by half a tile on each axis; this becomes the generated
                    // collider's transform position.
                    return new Vector3(Position.x + 0.5f, Position.y + 0.5f);
                }
            }
        }

        private List<Tile> tiles;
        private List<TileCollider> tileColliders;
        private TileCollider currentCollider;
        /// <summary>
        /// Records tiles already claimed by a rectangle; a missing key reads as false.
        /// </summary>
        private Dictionary<Tile,bool> usedTiles;
        public ColliderGenerator(Tile[] map) {
            tileColliders = new List<TileCollider>();
            usedTiles = new Dictionary<Tile,bool>();
            // An empty map produces no colliders.
            if(map.Length > 0) {
                // Reorders the caller's array in place before it is copied into the list.
                SortTiles(map);
                this.tiles = map.ToList();
                // create single collider from each platform
                for(int i = 0; i < tiles.Count; i++) {
                    var tile = tiles[i];
                    if(!IsTileUsed(tile)) {
                        MarkTileAsUsed(tile);
                        // Every rectangle starts at 1x1, and its size changes only through
                        // AddTile.
                        currentCollider = new TileCollider(new Vector2(tile.X, tile.Center.y), new Vector2(1f, 1f));
                        currentCollider.Parent = tile.transform.parent;
                        currentCollider.Layer = tile.gameObject.layer;
                        tileColliders.Add(currentCollider);
                        // start traversing
                        TraverseMap(new Vector2(tile.X, tile.Center.y), true, true); 
                    }
                }

                foreach (var tileCollider in tileColliders) {
                    var colliderGameObject = new GameObject("generated_collider");
                    // Each generated collider takes the parent and layer of the tile that started
                    // its rectangle.
                    colliderGameObject.transform.parent = tileCollider.Parent;
                    colliderGameObject.layer = tileCollider.Layer;
                    colliderGameObject.transform.position = tileCollider.WorldPosition;
                    var collider2D = colliderGameObject.AddComponent<BoxCollider2D>();
                    collider2D.size = tileCollider.Size;
                    collider2D.offset = tileCollider.Center;
                }
            }
        }

        // traverse right and down until you can no longer find new x and y positions
        private void TraverseMap(Vector2 currentPosition, bool traverseRight = false, bool traverseDown = false) {
            // Each call tries one growth step from the rectangle's current far corner and recurses
            // on success. A failed boundary check ends growth, and the constructor moves on to the
            // next unclaimed tile.
            Tile rightTile = null;
            Tile bottomTile = null;
            if(traverseRight) {
                rightTile = tiles.Where(t => t.X == currentPosition.x + 1 && t.Center.y == currentPosition.y && !IsTileUsed(t)).FirstOrDefault();
            }

            if(traverseDown) {
                bottomTile = tiles.Where(t => t.Center.y == currentPosition.y + 1 && t.X == currentPosition.x && !IsTileUsed(t)).FirstOrDefault();
            }

            // When both the right and lower tiles are free, only diagonal growth is tried. If the
            // diagonal tile is missing or claimed, growth stops here and is not retried in a
            // single direction.
            if(rightTile != null && bottomTile != null) {
                var diagonalTile = tiles.Where(t => t.X == currentPosition.x + 1 && t.Center.y == currentPosition.y + 1 && !IsTileUsed(t)).FirstOrDefault();
                if(diagonalTile != null) {
                    currentPosition += new Vector2(1, 1);
                    var boundaryVertically = tiles.Where(t => t.X == currentPosition.x && t.Center.y <= currentPosition.y && t.Center.y >= currentCollider.InitialPosition.y).ToList();
                    var boundaryHorizontally = tiles.Where(t => t.Center.y == currentPosition.y && t.X <= currentPosition.x && t.X >= currentCollider.InitialPosition.x).ToList();
                    // After the diagonal step, the new column and the new row each include the new
                    // corner, so a full rectangle needs Size+1 tiles in each. For example, a 2x2
                    // rectangle needs 3 tiles in each.
                    if(boundaryVertically.Count == currentCollider.Size.y + 1 && boundaryHorizontally.Count == currentCollider.Size.x + 1) {
                        boundaryVertically.ForEach(t => { MarkTileAsUsed(t); });
                        boundaryHorizontally.ForEach(t => { MarkTileAsUsed(t); });
                        currentCollider.AddTile(currentPosition);
                    } else {
                        return;
                    }
                    TraverseMap(currentPosition, true, true);
                }
            } else if(rightTile != null) {
                // check for aligment
                currentPosition += new Vector2(1, 0);
                var boundaryVertically = tiles.Where(t => t.X == currentPosition.x && t.Center.y <= currentPosition.y && t.Center.y >= currentCollider.InitialPosition.y).ToList();
                // The new column must cover every row the rectangle already spans, which is Size.y
                // tiles, checked before AddTile widens it.
                if(boundaryVertically.Count == currentCollider.Size.y) {
                    currentCollider.AddTile(currentPosition); 
                    boundaryVertically.ForEach(t => { MarkTileAsUsed(t); });
                } else {
                    // start new colider
                    return;
                }
                // Once a rectangle grows only rightward, later steps keep growing rightward only.
                TraverseMap(currentPosition, true, false);
            } else if(bottomTile != null) {
                // check for aligment
                currentPosition += new Vector2(0, 1);
                var boundaryHorizontally = tiles.Where(t => t.Center.y == currentPosition.y && t.X <= currentPosition.x && t.X >= currentCollider.InitialPosition.x).ToList();
                // The new row must cover every column already spanned, which is Size.x tiles;
                // after this, growth continues downward only.
                if(boundaryHorizontally.Count == currentCollider.Size.x) {
                    currentCollider.AddTile(currentPosition);
                    boundaryHorizontally.ForEach(t => { MarkTileAsUsed(t); });
                } else {
                    // start new colider
                    return;
                }
                TraverseMap(currentPosition, false, true);
            }
        }

        private bool IsTileUsed(Tile tile) {
            var retVal = false;
            usedTiles.TryGetValue(tile, out retVal);
            return retVal;
        }

        private void MarkTileAsUsed(Tile tile) {
            // Disabling the tile's own Collider2D leaves the generated box as the only collider
            // over that area. The key check makes repeated marks do nothing.
            if(!usedTiles.ContainsKey(tile)) { 
                var collider = tile.GetComponentInChildren<Collider2D>();
                if(collider != null) {
                    collider.enabled = false;
                }
                usedTiles.Add(tile, true); 
            }
        }

        private Vector2 ToScenePosition(Vector2 pos) {
            return new Vector2(pos.x, -pos.y);
        }

        // bubble sort to sort by x then y
        private void SortTiles(Tile[] map) {
            // The second pass is a stable bubble sort on Y, so the final order is by Y, with ties
            // kept in X order. Sorting uses X and Y, while the traversal uses X and Center.y.
            int n = map.Length;
  
            for (int write = n-1; write > 0; write--) {
                for (int sort = 0; sort < write; sort++) {
                    if (map[sort].X > map[sort + 1].X) {
                        var temp = map[sort]; 
                        map[sort] = map[sort + 1]; 
                        map[sort + 1] = temp; 
                    }
                }
            }

            for (int write = n-1; write > 0; write--) {
                for (int sort = 0; sort < write; sort++) {
                    if (map[sort].Y > map[sort + 1].Y) {
                        var temp = map[sort]; 
                        map[sort] = map[sort + 1]; 
                        map[sort + 1] = temp; 
                    }
                }
            }
        }
    }
}
