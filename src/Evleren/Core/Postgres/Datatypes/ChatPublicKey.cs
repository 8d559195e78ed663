/*
 * Pairs a partner user's id with that partner's public key bytes.
 */
using System;

namespace Evleren.Core.Postgres.Datatypes
{
    [Serializable]
    public class ChatPublicKey
    {
        public string partnerUserId;
        public byte[] partnerPublicKey;
    }
}
