using System;
using System.Collections.Generic;
using System.Linq;
using Evleren.Core.Utils;
using UnityEngine;

namespace Evleren.Ardent.Data
{
    /// <summary>
    /// Visibility stages of an encounter. Count is the number of real stages (5), not a stage
    /// itself.
    /// </summary>
    public enum VisState
    {
        e_NONE = -1,
        e_Approach = 0,
        e_View = 1,
        e_Reveal = 2,
        e_Resolve = 3,
        Interacted = 4,
        Count
    }

    /// <summary>
    /// Class used to store individual states
    /// </summary>
    [Serializable]
    public class ChosenStageData : IArdentDataType
    {
        public VisState myState;
        public string stateName = string.Empty;
        public string stateInfo = string.Empty;
        /// <summary>
        /// Key used to sort states within an encounter and the first field compared in ==.
        /// </summary>
        public string stateID = string.Empty; // Left public because Unity has trouble with auto generated setters/getters for ISerializable structures.
        public string variant = string.Empty;
        public int chosenIndex;
        public List<string> interactableIndexes = new List<string>();
        public List<Tag> tags = new List<Tag>();
        public string markerId = string.Empty;

        public float stateRotation = 0;
        public bool isStateVisible = false;
        public bool stateInfoRead = false;

        public string stageTransformName = string.Empty;

        /// <summary>
        /// Default constructor to create a ChosenStateData object
        /// </summary>
        public ChosenStageData()
        {

        }

        /// <summary>
        /// Copy constructor to create a new Chosen State data
        /// </summary>
        /// <param name="_data">The old data to copy from</param>
        public ChosenStageData(ChosenStageData _data)
        {
            this.myState = _data.myState;
            this.stateName = _data.stateName;
            this.stateInfo = _data.stateInfo;
            this.stateID = _data.stateID;
            this.variant = _data.variant;
            this.chosenIndex = _data.chosenIndex;
            // Lists are new, but the Tag objects are shared with the source. stateInfoRead is
            // not copied.
            this.interactableIndexes = new List<string>(_data.interactableIndexes);
            this.tags = new List<Tag>(_data.tags);
            this.markerId = _data.markerId;
            this.stateRotation = _data.stateRotation;
            this.isStateVisible = _data.isStateVisible;
            this.stageTransformName = _data.stageTransformName;
        }

        public string GetName()
        {
            return stateName;
        }

        // Overrides Equals function to correctly compare two object types with the same data
        #region Overrides
        public override bool Equals(object _obj)
        {
            // Throws InvalidCastException when _obj is not a ChosenStageData.
            return this == (ChosenStageData)_obj;
        }

        public override int GetHashCode()
        {
            // Hashes fields that == compares, so states that compare equal hash alike.
            return HashCode.Combine(stateID, stageTransformName, stateName, stateInfo, chosenIndex, myState);
        }

        public static bool operator ==(ChosenStageData _data1, ChosenStageData _data2)
        {
            // ReferenceEquals is used here because == would call this operator again and recurse.
            bool isLeftNull = ReferenceEquals(_data1, null);
            bool isRightNull = ReferenceEquals(_data2, null);

            if (isLeftNull || isRightNull)
            {
                return isLeftNull && isRightNull;
            }

            if (!String.Equals(_data1.stateID, _data2.stateID))
                return false;

            if (!String.Equals(_data1.stageTransformName, _data2.stageTransformName))
                return false;

            if (!String.Equals(_data1.stateName, _data2.stateName))
                return false;

            if (!String.Equals(_data1.stateInfo, _data2.stateInfo))
                return false;

            if (_data1.chosenIndex != _data2.chosenIndex)
                return false;

            // The interactable indexes are compared in order. variant, tags, markerId, visibility
            // and stateInfoRead are ignored.
            if (!_data1.interactableIndexes.SequenceEqual(_data2.interactableIndexes))
                return false;

            if (_data1.myState != _data2.myState)
                return false;

            // Exact float comparison. Rotations that differ only by rounding are treated as
            // unequal.
            if (_data1.stateRotation != _data2.stateRotation)
                return false;

            return true;
        }

        public static bool operator !=(ChosenStageData _data1, ChosenStageData _data2)
        {
            // Defined as the negation of ==, so both operators always stay consistent.
            return !(_data1 == _data2);
        }
        #endregion
    }
}
