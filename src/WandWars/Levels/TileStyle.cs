/*
 * Assets describing how one TileType is drawn: a pivot offset and interchangeable sprite sets, one
 * picked at random per tile.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	[System.Serializable]
	public class SpriteSet
	{
		public Sprite[] Sprites;

	}

	[CreateAssetMenu]
	public class TileStyle : ScriptableObject 
	{
		public TileType TileType;

		public Vector2 PivotInPixels;

		public SpriteSet[] SpriteSets;
	}
}
