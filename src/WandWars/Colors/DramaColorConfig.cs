/*
 * Serializable color-grading data that DramaDirector reads: channel tangent curves, a saturation
 * range and a full-drama saturation.
 */
using UnityEngine;
using System;

namespace WandWars
{
	[Serializable]
	public class DramaColorConfig 
	{
		public AnimationCurve RedChannel;
		public AnimationCurve GreenChannel;
		public AnimationCurve BlueChannel;
		public FloatRange Saturation = new FloatRange(1, 5);
		public float SuperLuminalSaturation = -4;
	}
}
