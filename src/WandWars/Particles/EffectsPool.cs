/*
 * Scene singleton holding shared tile-hit, debris and edge-splash effects, registered in Awake as
 * a game component and a level-reset handler. Level resets clear the two tile particle systems.
 * Before a scene change it clears them and recycles all pooled objects, and its other
 * game-component callbacks do nothing.
 */
using System.Collections;
using UnityEngine;

namespace WandWars
{
	public class EffectsPool : SingletonBehaviour<EffectsPool>, IGameComponent, ILevelResetHandler
	{	
		public ParticleSystem DestructibleTileHitParticles;
		public ParticleSystem DestructibleTileDebrisParticles;
		public EdgeSplashEffect EdgeSplashPrefab;

		protected override void Awake()
		{
			base.Awake();
			Game.IGameComponents.Add(this);
			Level.AddResetable(this);
		}

		private IEnumerator Start()
		{
			yield return new WaitForSeconds(1f);
		}

		public void OnLevelReset()
		{
			ResetParticles();
		}

		public void OnStart()
		{
		}

		public void OnGameStateChanged(Staple.GameState state)
		{
		}

		public void OnBeforeSceneChanged()
		{
			ResetParticles();
			ObjectPool.RecycleAll();
		}

		private void ResetParticles()
		{
			DestructibleTileHitParticles.Clear();
			DestructibleTileDebrisParticles.Clear();
		}

		public void OnSceneChanged()
		{
		}

		public virtual void OnNextStateTransitionStarted(Staple.GameState state)
		{
		}

		GameObject IGameComponent.gameObject
		{
			get { return gameObject; }
		}
	}

	public static class EffectsPoolExtensions 
	{
		/// <summary>
		/// Moves the system before emitting, so one shared system can burst anywhere; it stays at
		/// that position afterward.
		/// </summary>
		public static void EmitAt(this ParticleSystem ps, Vector3 position, int count)
		{
			ps.transform.position = position;
			ps.Emit(count);
		}
	}
}
