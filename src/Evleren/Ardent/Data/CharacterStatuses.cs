/*
 * Serializable status entry with a name, index and active flag, named by its status name.
 */
using System;

namespace Evleren.Ardent.Data
{
    [Serializable]
    public class CharacterStatuses : IArdentDataType
    {
        public string statusName;
        public int statusIndex;
        public bool isActive;

        public string GetName() => statusName;
    }
}
