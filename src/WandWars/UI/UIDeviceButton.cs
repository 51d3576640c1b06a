/*
 * Shows the button sprite for one control on the given input device and resizes the image to the
 * sprite's pixel size. The sprite set comes from the global resources by control type, or from
 * OverrideSet when Override is set. ButtonSize picks the normal or small variant.
 */
using System;
using UnityEngine;
using InControl;
using UnityEngine.UI;

namespace WandWars
{
	public class UIDeviceButton : MonoBehaviour
	{
		public InputControlType ControlType;
		public UIDeviceButtonSize ButtonSize;

		public bool Override;
		public GlobalResources.DeviceButtonSpriteSet OverrideSet;

		private Image image;

		public void SetInputDevice(InputDevice inputDevice)
		{
			image = image ?? GetComponent<Image>();
			if (image != null)
			{
				var spriteSet = Game.GlobalResources.DeviceButtonSpriteSets[ControlType];
				if (Override)
				{
					spriteSet = OverrideSet;
				}
				// A null device counts as keyboard. Matching is case-insensitive through ToLower,
				// and any name that matches neither prefix falls through to the XBoxController
				// sprites.
				if (inputDevice == null || inputDevice.Name.ToLower().StartsWith("keyboard"))
				{
					image.sprite = ButtonSize == UIDeviceButtonSize.Normal ? spriteSet.Keyboard : spriteSet.KeyboardSmall;
				}
				else if (inputDevice.Name.ToLower().StartsWith("playstation"))
				{
					image.sprite = ButtonSize == UIDeviceButtonSize.Normal ? spriteSet.PlayStation : spriteSet.PlaystationSmall;
				}
				else
				{
					image.sprite = ButtonSize == UIDeviceButtonSize.Normal ? spriteSet.XBoxController : spriteSet.XBoxControllerSmall;
				}
				var spriteSize = new Vector2(image.sprite.rect.width, image.sprite.rect.height);
				image.rectTransform.sizeDelta = spriteSize;
			}
		}
	}
}
