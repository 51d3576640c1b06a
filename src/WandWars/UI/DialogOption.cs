/*
 * A Button that caches the first Text among its children on Awake.
 */
using UnityEngine.UI;

namespace WandWars
{
    public class DialogOption : Button
    {
        public Text Text;

        protected override void Awake()
        {
            base.Awake();
            Text = GetComponentInChildren<Text>();
        }
    }
}
