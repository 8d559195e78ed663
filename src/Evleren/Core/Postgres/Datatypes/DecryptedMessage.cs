/*
 * Plain-text message with its users, characters, alias and time. Equals treats two messages as the
 * same when date, text, sender and recipient match; alias and both character fields are ignored.
 * MessageComparer applies the same test and adds a hash for collections.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DecryptedMessage : IEquatable<DecryptedMessage>
    {
        public string alias;
        public string fromCharacter;
        public string dateTime;
        public string message;
        public string recipientUserId;
        public string senderUserId;
        public string toCharacter;

        public bool Equals(DecryptedMessage _other)
        {
            if (ReferenceEquals(this, _other))
            {
                return true;
            }

            if (_other == null)
            {
                return false;
            }

            return dateTime == _other.dateTime
                && message == _other.message
                && senderUserId == _other.senderUserId
                && recipientUserId == _other.recipientUserId;
        }
    }
}
