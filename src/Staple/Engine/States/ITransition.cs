using System.Collections;
using UnityEngine;

namespace Staple
{
    // A screen transition: In covers the screen, Out uncovers it.
    public interface ITransition
    {
        TransitionType TransitionType { get; }

        GameObject gameObject { get; }

        IEnumerator In();

        IEnumerator Out();
    }
}
