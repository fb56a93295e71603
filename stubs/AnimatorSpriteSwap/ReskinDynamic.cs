// Stand-in for Animator Sprite Swap System (third party): ReskinDynamic; plain, the chosen index kept.
using UnityEngine;

namespace AnimatorSpriteSwapSystem
{
    public class ReskinDynamic : MonoBehaviour
    {
        internal int index;
        public void SetIndex(int index) => this.index = index;
    }
}
