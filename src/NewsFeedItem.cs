/*
 * Holds the header, date and body Text fields of one news feed entry and lets a caller fill each
 * one with a plain string, with no formatting or checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsFeedItem : MonoBehaviour
{
    [SerializeField]
    private Text m_header;
    [SerializeField]
    private Text m_date;
    [SerializeField]
    private Text m_body;

    public void SetHeader(string _val)
    {
        m_header.text = _val;
    }

    public void SetDate(string _val)
    {
        m_date.text = _val;
    }

    public void SetBody(string _val)
    {
        m_body.text = _val;
    }
}
