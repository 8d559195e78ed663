/*
 * Copies the height of baseRect's sizeDelta onto each rect in rectsToScaleHeight while keeping
 * their widths. This only happens in frames where baseRect's rect differs from the one last seen.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFitter : MonoBehaviour
{
    public Text textToDisplay;
    public RectTransform baseRect;
    public RectTransform[] rectsToScaleHeight;

    private Rect m_storedRect;

    public void Update()
    {
        if(m_storedRect == baseRect.rect)
        {
            return;
        }
        ScaleRectHeights();
        // Stored after scaling, so later frames skip the work until the rect changes again.
        m_storedRect = baseRect.rect;
    }

    public void ScaleRectHeights()
    {
        foreach(RectTransform rt in rectsToScaleHeight)
        {
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, baseRect.sizeDelta.y);
        }
    }
}
