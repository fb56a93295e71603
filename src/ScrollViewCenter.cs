/*
 * Scrolls a vertical ScrollRect toward a selected item by setting its velocity from a callback
 * repeating every 0.01 seconds. SelectItem records the target and starts the loop only if it is
 * not already running. The loop stops when the target is gone or its y is within 5 units of the
 * scroll view's y.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewCenter : MonoBehaviour
{
    [SerializeField] private GridLayoutGroup inventoryGrid;
    [SerializeField] private ScrollRect _scrollRect;

    private float _ScrollSpeed = 5f;

    private RectTransform contentRectTransform;
    private Vector2 prevPosition;
    
    private RectTransform _selectedItemTransform;
    private bool _adjustPos;

    private void Start()
    {
        contentRectTransform = _scrollRect.content;
        contentRectTransform.position = new Vector2 (contentRectTransform.position.x, contentRectTransform.sizeDelta.y / 2);
    }

    public void SelectItem(RectTransform selectedItemTransform)
    {
        _selectedItemTransform = selectedItemTransform;

        if (!_adjustPos)
        {
            _adjustPos = true;
            InvokeRepeating("UpdatePosition", 0, 0.01f);
        }
    }

    private void UpdatePosition()
    {
        if (_selectedItemTransform == null)
        {
            _adjustPos = false;
            CancelInvoke();
        }

        // Within 5 units counts as centred: motion is stopped and the loop ends.
        if (_selectedItemTransform != null && Mathf.Abs(_selectedItemTransform.position.y - _scrollRect.transform.position.y) < 5)
        {
            _scrollRect.velocity = Vector2.zero;
            _adjustPos = false;
            CancelInvoke();
        }

        // Scrolling applies only when the content is taller than the rect's preferred height. The
        // 0.02 and 0.98 limits stop pushing past either end.
        if (_selectedItemTransform != null && _scrollRect.vertical
            && _scrollRect.content.sizeDelta.y > _scrollRect.preferredHeight)
        {
            // item position y is lower the current y position of the viewport -> go down 
            if (_selectedItemTransform.position.y + 5 < _scrollRect.transform.position.y && _scrollRect.normalizedPosition.y >= 0.02f)
            {
                // Velocity is the flipped offset times _ScrollSpeed: an item 100 units below the
                // view gives (-(-100)) * 5 = 500.
                _scrollRect.velocity = new Vector2(_scrollRect.velocity.x,-(_selectedItemTransform.position.y - _scrollRect.transform.position.y) * _ScrollSpeed);
            }
            
            // item position y is higher the current y position of the viewport -> go up
            if (_selectedItemTransform.position.y - 5 > _scrollRect.transform.position.y && _scrollRect.normalizedPosition.y <= 0.98f)
            {
                _scrollRect.velocity = new Vector2( _scrollRect.velocity.x ,-(_selectedItemTransform.position.y - _scrollRect.transform.position.y) * _ScrollSpeed);
            }
        }
    }
}
