/*
 * Runtime cooldown for one card. Use starts the cooldown from the card data plus a bonus, Update
 * counts it down, and every write is clamped at zero, so IsReady turns true once the cooldown runs
 * out.
 */
namespace WandWars {
  using UnityEngine;
  using UnityEngine.Events;

  public class SpellCard {
    public SpellCardData SpellCardData;

    private float cooldown;
    private float cooldownBonus;

    public SpellCard() {

    }

    public bool IsReady { get { return cooldown <= 0; } }
    public float Cooldown { get { return cooldown; } }

    public void Update(float deltaTime) {
      SetCooldown(cooldown - deltaTime);
    }

    public void Use() {
      // For example, data Cooldown 10 with bonus -3 gives 7, while a bonus below -10 clamps to 0
      // and leaves the card ready. SpellCardData must be set before this is called.
      SetCooldown(SpellCardData.Cooldown + cooldownBonus);
    }

    public void SetCooldown(float value) {
      cooldown = Mathf.Max(value, 0);
    }

    public void SetCooldownBonus(float value) {
      cooldownBonus = value;
    }
  }
}
