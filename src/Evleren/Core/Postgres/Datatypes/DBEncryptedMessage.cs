/*
 * Message row holding both a message and an encrypted form, the IV, sender and recipient public
 * keys, users, characters and a send time, all as strings.
 */
using System;
using UnityEngine;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class DBEncryptedMessage : IDBDataType
    {
        public string message;
        public string campaign;
        public string encryptedmessage;
        public string fromcharacter;
        public string iv;
        public string receivinguser;
        public string recipientpublickey;
        public string senddatetime;
        public string senderpublickey;
        public string sendinguser;
        public string tocharacter;

        public string TableName()
        {
            return "message";
        }
    }
}
