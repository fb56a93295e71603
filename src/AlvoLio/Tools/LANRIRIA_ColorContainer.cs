/*
 * ScriptableObject asset holding a palette edited in the Inspector. GetColorByIdOrWhite returns
 * the color at an index, and white for any index outside the array, such as -1 or colors.Length.
 */
using UnityEngine;

namespace AlvoLio.Tools
{
    [CreateAssetMenu(fileName = "ColorContainer", menuName = "ScriptableObjects/Tools/ColorContainer", order = 51)]
    public class LANRIRIA_ColorContainer : ScriptableObject
    {
        public Color[] colors;

        public Color GetColorByIdOrWhite(int index)
        {
            if (index < 0 || index >= colors.Length)
            {
                return Color.white;
            }

            return colors[index];
        }
    }
}
