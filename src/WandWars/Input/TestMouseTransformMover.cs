/*
 * While the left mouse button is held, moves this object to the game's mouse position and keeps
 * its own z depth.
 */
using UnityEngine;
namespace WandWars
{
    public class TestMouseTransformMover : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetMouseButton(0))
            {
                var pos = Game.Instance.MousePosition;
                pos.z = this.transform.position.z;
                this.transform.position = pos;
            }
        }
    }
}
