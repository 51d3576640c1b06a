/*
 * Drives the boss avatar's animations and sounds for each ability, chaining the cast clip into its
 * holding loop.
 */
using Staple;

namespace WandWars
{
    public class BubbleBossAvatar : EntityAvatar
    {
        public override void AbilityOne()
        {
            animator.Play("cast");
            // After the cast clip's length, measured on the animator's own clock, switches to the
            // holding loop, but only if cast is still playing, so a recovery or other clip started
            // meanwhile is not overridden.
            this.ExecuteAfter(animator.CurrentClip.Length, animator.ClockID, () =>
            {
                if (animator.CurrentClip.ID == "cast")
                {
                    animator.Play("cast_holding");
                }
            });
            // The voice line plays only on some casts, chosen by RandomUtility.Bool.
            if (RandomUtility.Bool())
            {
                Audio.PlayRandomVoiceClip(1.1f, 1f);
            }
            Audio.AbilityOne();
        }

        public override void AbilityOneRecovery()
        {
            animator.Play("cast_recovery");
            Audio.AbilityOneRecovery();
        }

        public override void AbilityTwo()
        {
            animator.Play("ultimate");
            Audio.AbilityTwo();
        }

        public override void AbilityThree()
        {
            animator.Play("cast");
            this.ExecuteAfter(animator.CurrentClip.Length, animator.ClockID, () =>
            {
                if (animator.CurrentClip.ID == "cast")
                {
                    animator.Play("cast_holding");
                }
            });
            Audio.AbilityThree();
        }

        public override void AbilityThreeRecovery()
        {
            animator.Play("cast_recovery");
            // Reuses the ability-one recovery sound and adds a voice clip.
            Audio.AbilityOneRecovery();
            Audio.PlayRandomVoiceClip(1.3f, 1f);
        }
    }
}
