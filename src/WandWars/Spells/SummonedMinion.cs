/*
 * Empty marker component that SummoningSpell.Cast adds to the minions it summons.
 */
using UnityEngine;

namespace WandWars {
  public class SummonedMinion : MonoBehaviour {
  }
}
