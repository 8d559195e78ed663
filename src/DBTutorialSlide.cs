/*
 * Serializable tutorial slide record with its order number, title and URL, mapped to the
 * tutorialslides table.
 */
using UnityEngine;

[System.Serializable]
public class DBTutorialSlide : IDBDataType
{
    public string tutorial;
    public int ordernumber;
    public string title;
    public string slideurl;

    public string TableName()
    {
        return "tutorialslides";
    }
}
