// Stand-in for UnityWeld's binding types: the [Binding] marker on view models and their bindable members, and
// ObservableList<T>, a list that raises CollectionChanged on Add, Remove, Clear and indexer sets.
using System;
using System.Collections.ObjectModel;

namespace UnityWeld.Binding
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class BindingAttribute : Attribute
    {
    }

    public class ObservableList<T> : ObservableCollection<T>
    {
    }
}
