namespace Wellatec.Core.UI.DragDrop.Example
{
    /// <summary>
    /// Example data shown by one draggable list element.
    /// </summary>
    public class ExampleDataObject
    {
        public string name;

        public ExampleDataObject(string _name)
        {
            name = _name;
        }
    }
}
