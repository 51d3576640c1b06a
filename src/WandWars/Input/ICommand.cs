/*
 * Wraps each character action as a command object that forwards one call to an ICharacterActor
 * when executed. Only MoveCommand carries data, a direction fixed when it is created.
 */
using UnityEngine;

namespace WandWars
{
    public interface ICommand
    {
        /// <summary>
        /// Runs this command's action on the given actor.
        /// </summary>
        void Execute(ICharacterActor actor);
    }

    public struct AbilityOneCommand : ICommand
    {
        public void Execute(ICharacterActor actor)
        {
            actor.AbilityOne();
        }    
    }

    public struct AbilityOneReleaseCommand : ICommand
    {
        public void Execute(ICharacterActor actor)
        {
            actor.AbilityOneRelease();
        }
    }

    public struct AbilityThreeCommand : ICommand
    {
        public void Execute(ICharacterActor actor)
        {
            actor.AbilityThree();
        }
    }

    public class AbilityThreeReleaseCommand : ICommand
    {
        public void Execute(ICharacterActor actor)
        {
            actor.AbilityThreeRelease();
        }
    }

    public struct AbilityTwoCommand : ICommand
    {
        public void Execute(ICharacterActor actor)
        {
            actor.AbilityTwo();
        }
    }

    public struct MoveCommand : ICommand
    {
        /// <summary>
        /// Readonly, so a command always replays the direction it was built with.
        /// </summary>
        private readonly Vector2 direction;
        
        public MoveCommand(Vector2 direction)
        {
            this.direction = direction;
        }
        
        public void Execute(ICharacterActor actor)
        {
            actor.Move(direction);
        }
    }
}
