/*
 * Spawns the named character's prefab at CharacterPosition, fills its inventory from a Loadout,
 * and pins the character to that position every frame.
 */
using UnityEngine;

namespace WandWars
{
    public class LoadoutCharacter : MonoBehaviour
    {
        public string CharacterName;
        public Transform CharacterPosition;
        public string[] ShitToSay;
        public int[] StartingItems = new int[0];

        public PlayerController PlayerController { get; set; }
        public Loadout CurrentLoadout { get; set; }

        public void Create(Loadout loadout)
        {
            CurrentLoadout = loadout;

            var pgo = Staple.Scene.InstantiateInScene(
                Game.GlobalResources.Characters[CharacterName].Prefab) as GameObject;
            PlayerController = pgo.GetComponent<PlayerController>();
            PlayerController.transform.position = CharacterPosition.position;

            for (int i = 0; i < loadout.Items.Count; i++)
            {
                var powerupItemId = loadout.Items[i];
                WeightedItem wItem;
                Game.GlobalResources.Items.TryGetValue(powerupItemId, out wItem);

                // Locked or non-loadout entries are removed from the loadout itself. i-- keeps the
                // index on the entry that shifts into this slot.
                if (wItem.Locked || !wItem.AppearsInLoadout)
                {
                    loadout.Items.Remove(powerupItemId);
                    i--; continue;
                }

                var item = Staple.Scene.InstantiateInScene<PowerupItem>(wItem.Prefab);
                PlayerController.Inventory.AddPowerupToInventory(item);
            }
        }

        private void Update()
        {
            if (CharacterPosition != null && PlayerController != null)
                PlayerController.transform.position = CharacterPosition.position;
        }
    }
}
