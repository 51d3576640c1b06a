/*
 * Save data for display, audio, vibration and frame-rate options, with defaults given as field
 * initializers. The three float settings live in private serialized fields and are clamped to 0..1
 * on both set and get. For example, a saved _gameVolume of 1.5 reads back as 1.
 */
using System;
using Staple;
using UnityEngine;
using FullSerializer;

namespace WandWars
{
	[Serializable]
	[fsObject]
	public class GameSettings : SaveFile<GameSettings>
	{
		public int CustomWidth = 0;
		public int CustomHeight = 0;
		public bool DisableXP = false;
		public int DisplayIndex = 0;
		public bool FullScreen = true;
		public VideoScalingMode ScalingMode = VideoScalingMode.AspectStretch;
		public bool ControllerVibration = true;
		public int MaxFPS = 150;

		[SerializeField]
		private float _gameVolume = 1.0f;

		[SerializeField]
		private float _musicVolume = 0.7f;

		[SerializeField]
		private float _screenShakeAmount = 0.7f;

		public float GameVolume
		{
			get { return Mathf.Clamp01(_gameVolume); }
			set { _gameVolume = Mathf.Clamp01(value); }
		}

		public float MusicVolume
		{
			get { return Mathf.Clamp01(_musicVolume); }
			set { _musicVolume = Mathf.Clamp01(value); }
		}

		public float ScreenShakeAmount
		{
			get { return Mathf.Clamp01(_screenShakeAmount); }
			set { _screenShakeAmount = Mathf.Clamp01(value); }
		}
	}
}
