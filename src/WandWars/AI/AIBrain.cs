/*
 * Empty MonoBehaviour with no fields or methods, usable as a Unity component.
 */
using UnityEngine;

namespace WandWars
{
    public class AIBrain : MonoBehaviour
    {
    }
}
