/*
 * A tutorial level that passes the input device to its instruction buttons and moves instruction
 * panels in and out. Showing an instruction also plays a sound.
 */
namespace WandWars
{
    using InControl;
    using UnityEngine;

    public class TutorialLevel : MultipleLayoutLevel
    {
		public GameObject TrainingDummyPrefab;
		
		public TransformMover[] Instructions;
		
		public UIDeviceButton[] InstructionButtons;

		public AudioClip InstructionSound;
		private AudioSource audioSource;

		protected override void Awake()
		{
			base.Awake();

			// The audio source must sit on this same object, and it is only available after Awake.
			audioSource = GetComponent<AudioSource>();
		}

		public void SetInputDevice(InputDevice device)
		{
			foreach (var button in InstructionButtons)
			{
				button.SetInputDevice(device);
			}
		}

		public void ShowInstruction(int index)
		{
			var instruction = Instructions[index];
			instruction.gameObject.SetActive(true);

			// Move(0) is the show movement and Move(1) in HideInstruction is the hide movement.
			// The index must be within the Instructions array.
			instruction.Move(0);

			audioSource.PlayOneShot(InstructionSound);
		}
		public void HideInstruction(int index)
		{
			var instruction = Instructions[index];
			// The panel is set active here too, so it stays visible while it moves out.
			instruction.gameObject.SetActive(true);

			instruction.Move(1);
		}
	}
}
