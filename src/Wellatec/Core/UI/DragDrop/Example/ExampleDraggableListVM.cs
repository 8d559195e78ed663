/*
 * Fills a sample data list with five named entries on awake and builds one draggable element per
 * entry, so element i shows dataList[i]. Reorders are mirrored onto dataList with the same
 * remove-and-insert as the element list, which keeps the two aligned.
 */
using System.Collections.Generic;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.DragDrop.Example
{
    [Binding]
    public class ExampleDraggableListVM : DraggableListVM
    {
        private List<ExampleDataObject> m_dataList = new List<ExampleDataObject>();
        [Binding]
        public List<ExampleDataObject> dataList
        {
            get { return m_dataList; }
            set
            {
                m_dataList = value;
                OnPropertyChanged(nameof(dataList));
            }
        }

        protected override void OnUnityAwake ()
        {
            AddExampleData();
            // The data must exist first, because elements are created by walking dataList.
            CreateDraggableListElements();
        }

        private void AddExampleData ()
        {
            // Adding to the list raises no change notification; only assigning dataList does.
            dataList.Add ( new ExampleDataObject ( "First Button" ) );
            dataList.Add(new ExampleDataObject("Second Button"));
            dataList.Add(new ExampleDataObject("Third Button"));
            dataList.Add(new ExampleDataObject("Fourth Button"));
            dataList.Add(new ExampleDataObject("Fifth Button"));
        }

        private void CreateDraggableListElements ()
        {
            foreach ( ExampleDataObject dataObject in dataList)
            {
                // If the prefab's element is not this type, it is still created and listed but
                // gets no data.
                if (CreateListElement() is ExampleDraggableListElementVM element)
                {
                    element.PopulateRespectiveData(dataObject);
                }
            }
        }

        protected override void ReorderDataList(int _droppedElementIndex, int _droppedOnIndex)
        {
            ExampleDataObject droppedDataObject = dataList[_droppedElementIndex];
            dataList.RemoveAt(_droppedElementIndex);
            dataList.Insert(_droppedOnIndex, droppedDataObject);
        }
    }
}
