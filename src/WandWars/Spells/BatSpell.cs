/*
 * Darkens the screen for a while: it turns toward its Direction, fades the overlay camera
 * background from white to DarknessColor over one second, holds for Duration seconds, fades back
 * to white over one second, then destroys itself.
 */
using UnityEngine;
using System.Collections;
using Staple;

namespace WandWars
{
	public class BatSpell : Spell
	{
		public float Duration = 4f;
		public Color DarknessColor = Color.black;

		public override void Cast()
		{
			StartCoroutine(Run());
		}

		private IEnumerator Run()
		{
			transform.rotation = Direction.ToZQuaternion();

			var initialColor = Color.white;

			yield return StartCoroutine(Auto.ColorLerp(initialColor, DarknessColor, 1f, val => CameraController.OverlayCamera.backgroundColor = val));
			yield return new WaitForSeconds(Duration);
			yield return StartCoroutine(Auto.ColorLerp(CameraController.OverlayCamera.backgroundColor, initialColor, 1f, val => CameraController.OverlayCamera.backgroundColor = val));

			Destroy(gameObject);
		}
	}
}
