using UnityEngine;

namespace Staple.UI
{
    /// <summary>One item of a fraction shown as a row of items, each on or off.</summary>
    public abstract class UIFractionDisplayItem : MonoBehaviour
    {
        /// <summary>
        /// True shows the item as on, false as off; subclasses decide the look.
        /// </summary>
        public abstract void TurnOn(bool value);
    }
}
