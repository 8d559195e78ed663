/*
 * Equality comparer that matches decrypted messages on date, text, sender and recipient, the same
 * four fields DecryptedMessage.Equals checks, so it can deduplicate messages in hashed
 * collections.
 */
using System.Collections.Generic;

namespace Evleren.Core.Postgres.Datatypes
{
    public class MessageComparer : IEqualityComparer<DecryptedMessage>
    {
        public bool Equals(DecryptedMessage _item1, DecryptedMessage _item2)
        {
            if (ReferenceEquals(_item1, _item2))
            {
                return true;
            }

            // Two nulls already matched by reference, so one null side here means unequal.
            if (_item1 == null || _item2 == null)
            {
                return false;
            }

            return _item1.dateTime == _item2.dateTime
                && _item1.message == _item2.message
                && _item1.senderUserId == _item2.senderUserId
                && _item1.recipientUserId == _item2.recipientUserId;
        }

        /// <summary>
        /// XORs the four string hashes, so all four fields must be non-null or this throws.
        /// Swapping sender and recipient gives the same hash, which Equals still tells apart.
        /// </summary>
        public int GetHashCode(DecryptedMessage _decryptedMessage)
        {
            int _dateTimeHashCode = _decryptedMessage.dateTime.GetHashCode();
            int _messageHashCode = _decryptedMessage.message.GetHashCode();
            int _senderUserIdHashCode = _decryptedMessage.senderUserId.GetHashCode();
            int _recipientUserIdHashCode = _decryptedMessage.recipientUserId.GetHashCode();

            return _dateTimeHashCode ^ _messageHashCode ^ _senderUserIdHashCode ^ _recipientUserIdHashCode;
        }
    }
}
