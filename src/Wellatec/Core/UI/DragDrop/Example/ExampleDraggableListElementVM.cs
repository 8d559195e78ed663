/*
 * A list row that keeps the data object it is given and shows that object's name as its button
 * text.
 */
using UnityWeld.Binding;

namespace Wellatec.Core.UI.DragDrop.Example
{
    [Binding]
    public class ExampleDraggableListElementVM : DraggableListElementVM
    {
        private ExampleDataObject m_dataObject;

        private string m_buttonText = string.Empty;
        [Binding]
        public string buttonText
        {
            get { return m_buttonText; }
            set { m_buttonText = value;
                OnPropertyChanged ( nameof ( buttonText ) ); }
        }

        /// <summary>
        /// Calling this again replaces both the stored object and the shown text.
        /// </summary>
        public void PopulateRespectiveData ( ExampleDataObject _dataObject )
        {
            m_dataObject = _dataObject;
            buttonText = m_dataObject.name;
        }
    }
}
