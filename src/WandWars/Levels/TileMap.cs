/*
 * Keeps a static registry of enabled tiles grouped by TileType and, on Start, styles them: Awake
 * adds a default style from global resources for each type that has none, and Style gives every
 * tile of a styled type a sprite chosen from its same-type neighbours. Tiles register in their
 * OnEnable, which for tiles present at scene load runs before this Start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class TileMap : SingletonBehaviour<TileMap>
	{
		public const float TileSize = 1f;

		[HideInInspector]
		public List<TileMapLayer> Layers;

		public TileMapEditorTileSet EditorTileSet;
		
		public List<TileStyle> TileStyles = new List<TileStyle>();

		public static Dictionary<TileType, List<Tile>> Tiles;

		/// <summary>
		/// Pre-creating a list for every TileType lets Remove index the dictionary directly.
		/// </summary>
		static TileMap()
		{
			Tiles = new Dictionary<TileType, List<Tile>>();

			foreach (TileType enumValue in System.Enum.GetValues(typeof(TileType)))
			{
				Tiles.Add(enumValue, new List<Tile>());
			}
		}

		protected override void Awake()
		{
			base.Awake();

			foreach (TileStyle style in Game.GlobalResources.DefaultTileStyles)
			{
				if (!TileStyles.Any(x => x.TileType == style.TileType))
				{
					TileStyles.Add(style);
				}
			}
		}

        // Use this for initialization
        void Start() 
		{
			Style();	
		}

		public void Style()
		{
			foreach (TileStyle tileStyle in TileStyles)
			{
				List<Tile> tileSet = null;

				if (Tiles.TryGetValue(tileStyle.TileType, out tileSet))
				{
					bool singleSprite = tileStyle.SpriteSets[0].Sprites.Length < 16;

					foreach (Tile tile in tileSet)
					{
                        int spriteIndex = 0;

                        if(!singleSprite)
                        {
                            spriteIndex = FindTileSpriteIndex(tileSet, tile.X, tile.Y);
                        }

						tile.Style(tileStyle, spriteIndex);
					}
				}
			}
		}

		/// <summary>
		/// Bit mask of same-type neighbours: up 1, right 2, down 4, left 8; a tile with tiles above
		/// it and to its left gets 9.
		/// </summary>
		private int FindTileSpriteIndex(List<Tile> tileSet, float x, float y)
		{
			int tileIndex = 0;

			if (TileUp(tileSet, x, y))
			{
				tileIndex += 1;
			}

			if (TileRight(tileSet, x, y))
			{
				tileIndex += 2;
			}

			if (TileDown(tileSet, x, y))
			{
				tileIndex += 4;
			}

			if (TileLeft(tileSet, x, y))
			{
				tileIndex += 8;
			}

			return tileIndex;
		}

		private bool TileUp(List<Tile> tileSet, float x, float y)
		{
			// Positions are compared with exact equality, so only tiles exactly one unit apart
			// count as neighbours; each check scans the whole list.
			return tileSet.Any(t => t.X == x && t.Y == (y + 1));
		}

		private bool TileDown(List<Tile> tileSet, float x, float y)
		{
			return tileSet.Any(t => t.X == x && t.Y == (y - 1));
		}

		private bool TileRight(List<Tile> tileSet, float x, float y)
		{
			return tileSet.Any(t => t.X == (x + 1) && t.Y == y);
		}

		private bool TileLeft(List<Tile> tileSet, float x, float y)
		{
			return tileSet.Any(t => t.X == (x - 1) && t.Y == y);
		}

		public static void Add(Tile tile)
		{
			List<Tile> tileSet = null;

			if (!Tiles.TryGetValue(tile.TileType, out tileSet))
			{
				tileSet = new List<Tile>();
				Tiles.Add(tile.TileType, tileSet);
			}

			tileSet.Add(tile);
		}

		public static void Remove(Tile tile)
		{
			Tiles[tile.TileType].Remove(tile);
		}
	}
}
