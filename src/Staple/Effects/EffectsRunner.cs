/*
 * Empty Singleton subclass; it adds no members of its own.
 */
using UnityEngine;

namespace Staple.Effects
{
	public class EffectsRunner : Singleton<EffectsRunner> 
	{
		
	}
}
