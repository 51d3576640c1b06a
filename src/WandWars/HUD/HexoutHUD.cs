/*
 * Holds an inspector-assigned array of HUDModule panels.
 */
using UnityEngine;

namespace WandWars
{
    public class HexoutHud : MonoBehaviour
    {
        public HUDModule[] Modules;
    }
}
