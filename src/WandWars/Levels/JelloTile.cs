/*
 * Slows any speed-buffable body on the spell or player-ground layers while it touches jello. A
 * static dictionary shared by all jello tiles counts how many tiles each body overlaps. The debuff
 * and its effect object are therefore applied once on the first entry and undone only when the
 * last tile is left. For example, a body straddling two tiles has a count of 2 and stays slowed
 * until it has left both.
 */
using Staple;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	public class JelloTile : Tile
	{
		public const float DebuffAmount = 0.6f;

		static Dictionary<ISpeedBuffable, AffectedObjectData> affectedObjects = new Dictionary<ISpeedBuffable, AffectedObjectData>();

		void OnTriggerEnter2D(Collider2D col) {
			if (col.gameObject.layer == UnitySettings.Layers.Spells || col.gameObject.layer == UnitySettings.Layers.PlayerGround) {
				ISpeedBuffable buffable = null;
				if (col.attachedRigidbody != null) {
					buffable = col.attachedRigidbody.GetComponent<ISpeedBuffable>();
				}

				if (buffable != null) {
					if (!affectedObjects.ContainsKey(buffable)) {
						buffable.SpeedBuff -= DebuffAmount;

						var obj = Scene.InstantiateInScene(Game.GlobalResources.SlowDownEffect) as GameObject;
						obj.transform.SetParent(buffable.transform, true);
						obj.transform.localPosition = Vector3.zero;

						var data = new AffectedObjectData {
							NumberOfOccupiedTiles = 1,
							SpeedBuff = DebuffAmount,
							EffectObject = obj
						};

						affectedObjects.Add(buffable, data);
					}
					else {
						// Entering a further tile only raises the count, so the slow never stacks.
						affectedObjects[buffable].NumberOfOccupiedTiles++;
					}
				}
			}
		}

		void OnTriggerExit2D(Collider2D col) {
			if (col.gameObject.layer == UnitySettings.Layers.Spells || col.gameObject.layer == UnitySettings.Layers.PlayerGround) {
				ISpeedBuffable buffable = null;
				if (col.attachedRigidbody != null) {
					buffable = col.attachedRigidbody.GetComponent<ISpeedBuffable>();
				}

				if (buffable != null) {
					AffectedObjectData data = null;

					if (affectedObjects.TryGetValue(buffable, out data)) {
						data.NumberOfOccupiedTiles--;

						if (data.NumberOfOccupiedTiles < 1) {
							// The stored amount is added back instead of the constant, restoring
							// exactly what was taken.
							buffable.SpeedBuff += data.SpeedBuff;
							Destroy(data.EffectObject);
							affectedObjects.Remove(buffable);
						}
					}
				}
			}
		}

		class AffectedObjectData {
			public int NumberOfOccupiedTiles;
			public float SpeedBuff;
			public GameObject EffectObject;
		}
	}
}
