/*
 * Arcano is a PlayerController subclass that adds nothing of its own beyond an empty constructor.
 */
namespace WandWars
{
    public class Arcano : PlayerController
    {
        public Arcano()
        {

        }
    }
}
