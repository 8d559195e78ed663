/*
 * Two serializable data types: one holds a list of player characters, the other a list of
 * character statuses that it can write to a compact byte array and read back. ToByteArray writes
 * the count, then each status's name and index, then one trailing int. InitilizeFromByteArray
 * reads the same fields in the same order, so the two methods must change together. isActive is
 * not written, so it comes back false after a round trip.
 */
using System;
using System.Collections.Generic;
using Evleren.Ardent;
using UnityEngine;

namespace Evleren.Ardent.Data
{
    [Serializable]
    public class ArdentPartyDataMessage : IArdentDataType
    {
        public string GetName()
        {
            return "Player Characters";
        }

        public List<PlayerCharacter> playerCharacters = new List<PlayerCharacter>();
    }

    [Serializable]
    public class CharacterStatusUpdateMessage : IArdentDataType
    {
        public string GetName()
        {
            return "Status Effects";
        }

        public byte[] ToByteArray()
        {
            // The buffer is sized before writing, e.g. statuses named "Stun" and "Burn" give 64 +
            // 2 × (4×8 + 16) = 160 bytes.
            int estimatedSize = 64;
            foreach(var status in characterStatuses)
            {
                estimatedSize += status.statusName.Length * 8 + 16;
            }
            byte[] byteArray = new byte[estimatedSize];
            var wrap = new Evleren.Core.Utils.ByteWrap(byteArray);
            wrap.SetSInt(characterStatuses.Count);
            foreach(var status in characterStatuses)
            {
                wrap.SetCharArray(status.statusName.ToCharArray());
                wrap.SetSInt(status.statusIndex);
            }

            wrap.SetSInt(CampaignManager.saveVersionDate);

            // Only the bytes actually written, up to the wrap's current index, are copied out.
            byte[] returnedByteArray = new byte[wrap.CurrentIndex()];
            for (int i = 0; i < wrap.CurrentIndex(); i++)
            {
                returnedByteArray[i] = byteArray[i];
            }

            return returnedByteArray;
        }

        public void InitilizeFromByteArray(byte[] _statusData)
        {
            Evleren.Core.Utils.ByteWrap wrap = new Evleren.Core.Utils.ByteWrap(_statusData);
            // Clearing first leaves only the decoded statuses in the list.
            characterStatuses.Clear();
            int count = wrap.GetSInt();
            for(int i = 0; i < count; i++)
            {
                var status = new CharacterStatuses();
                status.statusName = new string(wrap.GetCharArray());
                status.statusIndex = wrap.GetSInt();
                characterStatuses.Add(status);
            }

            wrap.GetSInt(); //March 20190430 identifier MAKE SURE TO UPDATE THAT NUMBER ANY TIME YOU CHANGE THIS FUNCTION!
        }

        public List<CharacterStatuses> characterStatuses = new List<CharacterStatuses>();
    }
}
