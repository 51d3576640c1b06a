using UnityEngine;

namespace Staple
{
    /// <summary>The shine effect of a UI image; the files only hold it as a reference.</summary>
    public class ImageUVAnimator : MonoBehaviour
    {
    }
}
