/*
 * Shows a whole-second countdown in a child TextMesh and pulses the object's scale each time the
 * shown number drops. Awake registers the timer with Level for both start and reset. A level start
 * enables it and restarts it from RemainingTime; a reset disables it and restores the value
 * captured in Awake. Update subtracts game-time delta only while the timer is enabled and time
 * remains.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class LevelTimer : MonoBehaviour, ILevelResetHandler , ILevelStartHandler
	{
		public bool Enabled;
		public float RemainingTime;
		public float PulseScale = 1f;
		public float NormalScale = 0.5f;
		public float PulseTime = 0.25f;
		public EaseType PuleEaseType = EaseType.CubeOut;
		int currentCount;
		/// <summary>
		/// Holds the inspector value of RemainingTime captured in Awake, so every reset returns to
		/// the same duration.
		/// </summary>
		float startTime;
		TextMesh textMesh;

		public void StartTimer(float time)
		{
			RemainingTime = time;			
			// Rounds up, so 4.2 seconds displays as 5.
			currentCount = Mathf.CeilToInt(time);
			textMesh.text = currentCount.ToString();
			StartCoroutine (Auto.ScaleTo (transform, NormalScale * Vector3.one, PulseTime, PuleEaseType));
		}

		void Awake()
		{
			textMesh = GetComponentInChildren<TextMesh>();
			textMesh.text = string.Empty;			
			// This is captured before any start or reset can change RemainingTime.
			startTime = RemainingTime;
			GetComponent<MeshRenderer>().material.mainTexture.filterMode = FilterMode.Point;
			Level.AddStartHandler(this);
			Level.AddResetable(this);
		}

		void OnDestroy()
		{
			Level.RemoveStartHandler(this);
			Level.RemoveResetable(this);
		}

		void Update()
		{
			if (Enabled && RemainingTime > 0f)
			{
				RemainingTime -= Staple.GameTime.Instance.DeltaTime();
                var countDown = Mathf.CeilToInt(RemainingTime);
				// When the time goes from 3.01 to 2.99, the ceiling drops from 4 to 3. The text
				// changes, and the scale jumps to PulseScale and then eases back to NormalScale
				// over PulseTime. The last tick that crosses zero shows 0, and then the timer
				// stops running.
				if (countDown < currentCount) 
				{
					textMesh.text = countDown.ToString ();
					transform.localScale = PulseScale * Vector3.one;
					StartCoroutine (Auto.ScaleTo (transform, NormalScale * Vector3.one, PulseTime, PuleEaseType));
				}
                currentCount = countDown;
			}
		}

		public void OnLevelStart()
		{
			Enabled = true;
			StartTimer(RemainingTime);
		}

		public void OnLevelReset()
		{
			Enabled = false;
			RemainingTime = startTime;
			textMesh.text = string.Empty;
		}
	}
}
