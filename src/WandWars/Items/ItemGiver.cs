/*
 * Periodically creates a powerup from ItemPrefab at the entity's feet and adds it to the inventory
 * of the GameEntity on the same GameObject. A countdown timer controls the spacing between gifts.
 */
using UnityEngine;
using Staple;

namespace  WandWars
{
	public class ItemGiver : MonoBehaviour
	{


        public float GiveInterval = 10;
        public PowerupItem ItemPrefab;
        public bool GiveOnStart = true;

        float _timeUntilGive;

        GameEntity _gameEntity;

        void Awake()
        {
            _gameEntity = GetComponent<GameEntity>();
            // With GiveOnStart the timer starts at zero, so the first item is given on the first
            // Update. Otherwise the first gift waits a full GiveInterval.
            _timeUntilGive = GiveOnStart ? 0 : GiveInterval;
        }

        void Update()
        {

            if (ItemPrefab == null)
            {
                return;
            }

            if (_timeUntilGive <= 0)
            {
                var item = Staple.Scene.InstantiateInScene<PowerupItem>(ItemPrefab, _gameEntity.Feet.position, Quaternion.identity);
                _gameEntity.Inventory.AddPowerupToInventory(item);
                // The timer restarts only after a gift, so there is at most one item per interval.
                // With the default of 10, the gifts are at least 10 seconds apart.
                _timeUntilGive = GiveInterval;
            }
            else
            {
                // The countdown pauses while the inventory's PowerupStatus contains Ultimate. Time
                // spent in that state does not bring the next gift closer.
                if (!_gameEntity.Inventory.PowerupStatus.Contains(PowerupStatus.Ultimate))
                {
                    _timeUntilGive -= GameTime.Instance.DeltaTime();
                }
            }
        }
    }
}
