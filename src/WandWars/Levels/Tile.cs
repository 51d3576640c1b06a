/*
 * A one-unit grid cell whose transform position is its lower-left corner; it stays in TileMap's
 * static registry only while enabled, and Style sets its sprite from a TileStyle.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;
using Staple;

namespace WandWars
{
	public class Tile : MonoBehaviour 
	{
		public const float Size = TileMap.TileSize;
		public TileType TileType;

		[SerializeField]
		private bool _passable;

		public float X
		{
			get { return transform.position.x; }
		}

		public float Y
		{
			get { return transform.position.y; }
		}

		public float XMax
		{
			get { return X + 1f; }
		}

		public float YMax
		{
			get { return Y + 1f; }
		}

		public virtual Vector3 Center
		{
			get { return transform.position + new Vector3(1f, 1f) * 0.5f; }
		}

		protected virtual void OnEnable()
		{
			TileMap.Add(this);
		}

		protected virtual void OnDisable()
		{
			TileMap.Remove(this);
		}


		public virtual bool Contains(Vector3 point)
		{
			// Half-open test: a tile at (2, 3) contains (2, 3) but not (3, 3), so a point on a
			// shared edge belongs to exactly one tile.
			return X <= point.x && XMax > point.x && Y <= point.y && YMax > point.y;
		}

		public virtual bool IsPassable()
		{
			return _passable;
		}

		public virtual void Style(TileStyle tileStyle, int tileIndex)
		{
			// Only the first set's length is checked; sets with fewer than 16 sprites use sprite
			// 0, otherwise tileIndex is the 0 to 15 neighbour mask from TileMap.
			bool singleSprite = tileStyle.SpriteSets[0].Sprites.Length < 16;
			
			SpriteSet spriteSet = RandomUtility.PickRandom(tileStyle.SpriteSets);
			Sprite sprite = null;
			if(singleSprite)
			{
				sprite = spriteSet.Sprites[0];
			}
			else
			{
				sprite = spriteSet.Sprites[tileIndex];
			}

			
			var spriteRenderer = GetComponentInChildren<SpriteRenderer>();

			if (spriteRenderer != null)
			{
				spriteRenderer.sprite = sprite;
				spriteRenderer.transform.localPosition = -tileStyle.PivotInPixels.ToVector3() * 0.05f;
			}
		}

        public Node[] NodesUnderEffect { get; set; }
	}
}
