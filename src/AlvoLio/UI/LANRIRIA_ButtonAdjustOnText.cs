/*
 * Resizes this RectTransform to the preferred size of the first TMP_Text in its children plus
 * fixed offsets, in edit mode as well as play mode. It resizes only on enable and in Start, so
 * code that changes the text must call Adjust again.
 */
using UnityEngine;
using TMPro;

namespace AlvoLio.UI
{

    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class LANRIRIA_ButtonAdjustOnText : MonoBehaviour
    {
        [SerializeField] private bool width;
        [SerializeField] private bool hight;
        [SerializeField] private int widthOffset;
        [SerializeField] private int hightOffset;

        private RectTransform rectTransform;
        private TMP_Text text;

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            text = GetComponentInChildren<TMP_Text>();

            Adjust();
        }


        void FixedUpdate()
        {
        }

        /// <summary>
        /// With both flags set, both axes change; with one flag, the other axis keeps its value;
        /// with neither, nothing changes. Example: preferredWidth 120 and widthOffset 20 give a
        /// width of 140.
        /// </summary>
        public void Adjust()
        {
            if (width && hight)
                rectTransform.sizeDelta = new Vector2(text.preferredWidth + widthOffset, text.preferredHeight + hightOffset);
            else if (hight)
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, text.preferredHeight + hightOffset);
            else if (width)
                rectTransform.sizeDelta = new Vector2(text.preferredWidth + widthOffset, rectTransform.sizeDelta.y);
        }


        void OnEnable()
        {
            // OnEnable runs before Start, so on first enable the references are fetched here.
            if (rectTransform == null || text == null)
            {
                rectTransform = GetComponent<RectTransform>();
                text = GetComponentInChildren<TMP_Text>();
            }

            Adjust();
        }

    }
}
