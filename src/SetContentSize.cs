/*
 * Sizes its own RectTransform to fit the children arranged by a layout group on the same object.
 * Resize starts from the layout's padding, adds grid rows or the size of each child in a vertical
 * or horizontal layout, and writes the total to sizeDelta. The delayed variants run Resize as a
 * coroutine on AppManager after a wait, by which time children have been positioned; the flexible
 * grid count depends on those positions. The layout group is looked up lazily on the first Resize.
 */
using Evleren.Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof (RectTransform))]
public class SetContentSize : MonoBehaviour 
{
    public bool resizeOnEnable = false;
    private RectTransform m_myRect;
    private LayoutGroup m_layout;

    private void Init()
    {
        // Called lazily from Resize rather than in Awake. The layout found may be a grid, vertical
        // or horizontal group.
        m_myRect = GetComponent<RectTransform>();
        m_layout = GetComponent<LayoutGroup>();
    }

    private void OnEnable()
    {
        if (resizeOnEnable)
        {
            ResizeNextFrame();
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void Resize()
    {
        // If no layout group is found, an error is logged and the size is left unchanged.
        if (m_layout == null)
        {
            Init();
            if (m_layout == null)
            {
                Debug.LogErrorFormat("No Layout option provided on gameobject {0}.", gameObject.name);
                return;
            }
        }

        var childCount = transform.childCount;

        // Both axes start from padding; for example, left 10 and right 10 give a width of 20
        // before any children are counted.
        float width = m_layout.padding.right + m_layout.padding.left;
        float height = m_layout.padding.top + m_layout.padding.bottom;

        // Grids change only the height, so width stays at the horizontal padding.
        var gridLayout = m_layout as GridLayoutGroup;
        if (gridLayout != null)
        {
            GridLayoutGroup.Constraint constraint = gridLayout.constraint;
            switch (constraint)
            {
                case GridLayoutGroup.Constraint.Flexible:
                    {
                        int columns;
                        int rows;
                        GetColumnAndRow(gridLayout, out columns, out rows);
                        // The flexible case counts rows from where the children actually sit. For
                        // example, 3 rows of 100-high cells with spacing 10 add 330, because
                        // spacing is added once per row, the last row included.
                        height += (gridLayout.cellSize.y + gridLayout.spacing.y) * rows;
                        break;
                    }
                case GridLayoutGroup.Constraint.FixedColumnCount:
                    {
                        // With a fixed column count, rows round up: 7 children over 3 columns give
                        // ceil(7/3) = 3 rows.
                        var rows = Mathf.CeilToInt(((float)childCount/gridLayout.constraintCount));
                        height += (gridLayout.cellSize.y + gridLayout.spacing.y) * rows;
                        break;
                    }
                case GridLayoutGroup.Constraint.FixedRowCount:
                    {
                        // With a fixed row count, the height comes from the constraint alone,
                        // whatever the number of children.
                        height += (gridLayout.cellSize.y + gridLayout.spacing.y) * gridLayout.constraintCount;
                        break;
                    }
            }
            
        }
        else
        {
            for (var i = 0; i < childCount; i++)
            {
                var rectTransform = transform.GetChild(i).GetComponent<RectTransform>();
                var layoutElement = rectTransform.GetComponent<LayoutElement>();

                // A vertical layout adds, for each child, its preferred height if positive or else
                // its current rect height, plus spacing; width is then zeroed. For example,
                // children of 50 and 70 with spacing 5 and padding 10+10 give 20 + 55 + 75 = 150.
                var layoutGroup = m_layout as VerticalLayoutGroup;
                if (layoutGroup != null)
                {
                    if (layoutElement != null && layoutElement.preferredHeight > 0)
                    {
                        height += layoutElement.preferredHeight + layoutGroup.spacing;
                    }
                    else
                    {
                        height += rectTransform.rect.height + layoutGroup.spacing;
                    }
                    width = 0;
                }
                else
                {
                    // A horizontal layout does the same along the width and zeroes the height. Any
                    // other layout type leaves only the padding.
                    var horLayoutGroup = m_layout as HorizontalLayoutGroup;
                    if (horLayoutGroup != null)
                    {
                        if (layoutElement != null && layoutElement.preferredWidth > 0)
                        {
                            width += layoutElement.preferredWidth + horLayoutGroup.spacing;
                        }
                        else
                        {
                            width += rectTransform.rect.width + horLayoutGroup.spacing;
                        }
                        height = 0;
                    }
                }
            }
        }
        m_myRect.sizeDelta = new Vector2(width, height);
    }

    public void ResizeDelay(float _time = 1.0f)
    {
        // The coroutine runs on AppManager, so it keeps going even if this object is disabled
        // before the wait ends.
        AppManager.Instance.StartCoroutine(ResizeCoroutine(_time));
    }

    public void ResizeNextFrame()
    {
        // Waits for one frame's worth of time, taken from the last frame's delta, rather than
        // exactly one frame.
        AppManager.Instance.StartCoroutine(ResizeCoroutine(Time.deltaTime));
    }

    IEnumerator ResizeCoroutine(float _delay)
    {
        yield return new WaitForSeconds(_delay);
        // The coroutine outlives this component, which may be destroyed while it waits.
        if (this != null)
        {
            Resize();
        }
    }

    private void GetColumnAndRow(GridLayoutGroup _gridLayoutGroup, out int _column, out int _row)
    {
        //Columns!
        _column = 0;
        // An empty grid has no first child to measure from: no rows.
        _row = 0;
        if (_gridLayoutGroup.transform.childCount == 0)
        {
            return;
        }
        // Columns are the children sharing the first child's y position, counted until the first
        // one that differs.
        var startPos = _gridLayoutGroup.transform.GetChild(0).localPosition;
        foreach(Transform child in _gridLayoutGroup.transform)
        {
            if(!Mathf.Approximately(startPos.y, child.localPosition.y))
            {
                break;
            }
            else
            {
                ++_column;
            }
        }

        // Rows start at one and grow each time y differs from the current row's start. For
        // example, children at y 0, 0, -110, -110, -220 give 3 rows and 2 columns.
        _row = 1;
        foreach(Transform child in _gridLayoutGroup.transform)
        {
            if(!Mathf.Approximately(startPos.y, child.localPosition.y))
            {
                ++_row;
                startPos = child.localPosition;
            }
        }
    }
}
