using System;
using System.Linq;
using Evleren.Core.Utils;
using UnityEngine;

namespace Evleren.Ardent.Data
{
    /// <summary>
    /// Basic structure of a tag to identify what kind and which tag
    /// </summary>
    [Serializable]
    public class Tag : IArdentDataType
    {
        /// <summary>
        /// Property to store the tag type
        /// </summary>
        public string TagType { get; set; }
        /// <summary>
        /// Property to store the tag value
        /// </summary>
        public string TagValue { get; set; }

        /// <summary>
        /// A tag's display name is its value. The type is not part of it.
        /// </summary>
        public string GetName()
        {
            return TagValue;
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public Tag() { }
        /// <summary>
        /// Constructor to build a tag
        /// </summary>
        /// <param name="_tagType"></param>
        /// <param name="_tagValue"></param>
        public Tag(string _tagType,string _tagValue)
        {
            TagType = _tagType;
            TagValue = _tagValue;
        }
        /// <summary>
        /// Byte array function to serialize the tag into a byte array.
        /// </summary>
        /// <returns>The byte array of the serialized item</returns>
        public byte[] ToByteArray()
        {
                // Allows 8 bytes per char plus 64 bytes spare. With "npc" and "guard" that is
                // (3+5)*8+64 = 128 bytes, later trimmed to the bytes actually written.
                int estimatedSize = (TagType.Length + TagValue.Length) * 8 + 64;
                byte[] byteArray = new byte[estimatedSize];
                ByteWrap wrap = new ByteWrap(byteArray);

                // Order is type, value, marker int. InitilizeFromByteArray reads fields in exactly
                // this order, so change both methods together.
                wrap.SetCharArray(TagType.ToCharArray());
                wrap.SetCharArray(TagValue.ToCharArray());

                // Trailing format marker. The reader consumes it but does not compare it.
                wrap.SetSInt(CampaignManager.saveVersionDate);

                // Copies only the bytes written, so the message has no trailing zero padding.
                byte[] returnedByteArray = new byte[wrap.CurrentIndex()];
                for (int i = 0; i < wrap.CurrentIndex(); i++)
                {
                    returnedByteArray[i] = byteArray[i];
                }

                return returnedByteArray;
        }
        /// <summary>
        /// Function to rebuild a tag from a byte array
        /// </summary>
        /// <param name="_tagData"></param>
        public void InitilizeFromByteArray(byte[] _tagData)
        {
             // Throws or misreads if the data was not produced by ToByteArray in the same field
             // order.
             ByteWrap wrap = new ByteWrap(_tagData);
             TagType = new string(wrap.GetCharArray());
             TagValue = new string(wrap.GetCharArray());

             wrap.GetSInt();//March 20190430 identifier MAKE SURE TO UPDATE THAT NUMBER ANY TIME YOU CHANGE THIS FUNCTION!
        }
        /// <summary>
        /// Function to compare to another tag.
        /// </summary>
        /// <param name="_otherTag"></param>
        /// <returns>Flag indicated if they are the same</returns>
        public bool Equals(Tag _otherTag)
        {
            // Throws on a null argument. This overload does not override object.Equals, and
            // GetHashCode is unchanged.
            if (_otherTag.TagType == TagType && _otherTag.TagValue == TagValue)
                return true;
            else
                return false;
        }
    }
}
