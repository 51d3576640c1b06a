/*
 * Bit flags for the powerup effects an entity can hold at once. Contains tests that every bit in
 * the given mask is set.
 */
using System;

namespace WandWars
{
	[Flags]
	public enum PowerupStatus
	{
		None = 0,

		Haste = 1,

		Shield = 1 << 1,

		ReturnSpell = 1 << 2,

		Ghost = 1 << 3,

		Mute = 1 << 4,

		SpellCard = 1 << 5,

		Ultimate = 1 << 6
	}

	public static class PowerupExtensions
	{
		public static bool Contains(this PowerupStatus status, PowerupStatus powerupStatus)
		{
			return (status & powerupStatus) == powerupStatus;
		}
	}
}
