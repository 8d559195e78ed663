/*
 * Cursor over a fixed byte array for reading and writing primitive values in sequence, each
 * converted with BitConverter in the machine's byte order. One index serves both reads and writes
 * and moves forward by each value's size; Seek sets it directly. Fixed-size getters check that the
 * value fits, and otherwise return a default (0, false or '0') without moving. Setters write
 * nothing when the value does not fit. Arrays carry a length prefix: a 4-byte int for byte arrays
 * and a 2-byte char count for char arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evleren.Core.Utils
{
    class ByteWrap
    {
        /// <summary>
        /// The caller's array itself, so writes change it in place and its length never changes.
        /// </summary>
        private byte[] m_arrayData;
        /// <summary>
        /// Next position to read or write.
        /// </summary>
        private int m_arrayIndex;

        public ByteWrap(byte[] _arrayData)
        {
            this.m_arrayData = _arrayData;
            this.m_arrayIndex = 0;
        }

        public void Seek(int _pos)
        {
            // Positions past the end are clamped to the last index: for a 10-byte array, Seek(15)
            // lands on 9, leaving room for a single byte.
            m_arrayIndex = _pos;
            if (m_arrayIndex > m_arrayData.Length - 1) m_arrayIndex = m_arrayData.Length - 1;
        }

        public int CurrentIndex() { return m_arrayIndex; }

        public int Size() { return m_arrayData.Length; }

        #region get

        public byte[] GetByteArray()
        {
            // Needs at least the 4-byte length prefix. For example, at index 0 of a 10-byte array
            // whose prefix holds 4, the next 4 bytes are copied and the index ends at 8. If fewer
            // bytes remain than the length, an all-zero array of that length comes back and the
            // index stays just after the prefix.
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                int len = GetSInt();
                byte[] argByteArray = new byte[len];
                if (m_arrayIndex <= m_arrayData.Length - len)
                {
                    for (int i = 0; i < len; ++i)
                    {
                        argByteArray[i] = m_arrayData[m_arrayIndex++];
                    }
                }
                return argByteArray;
            }
            return null;
        }

        public byte GetUByte()
        {
            // Single-byte reads need only one byte left, hence the strict comparison.
            if (m_arrayIndex < m_arrayData.Length)
            {
                return m_arrayData[m_arrayIndex++];
            }
            return 0;
        }

        public ushort GetUShort()
        {
            // The test "index <= length - size" is how each fixed-size getter and setter makes
            // sure the whole value fits. In a 10-byte array, a ushort can start at 8 but not at 9.
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                ushort v = BitConverter.ToUInt16(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
                return v;
            }
            return 0;
        }

        public uint GetUInt()
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                uint v = BitConverter.ToUInt32(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
                return v;
            }
            return 0;
        }

        public ulong GetULong()
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                ulong v = BitConverter.ToUInt64(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
                return v;
            }
            return 0;
        }

        public sbyte GetSByte()
        {
            if (m_arrayIndex < m_arrayData.Length)
            {
                return (sbyte)m_arrayData[m_arrayIndex++];
            }
            return 0;
        }

        public short GetSShort()
        {
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                short v = BitConverter.ToInt16(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
                return v;
            }
            return 0;
        }

        public int GetSInt()
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                int v = BitConverter.ToInt32(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
                return v;
            }
            return 0;
        }

        public long GetSLong()
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                long v = BitConverter.ToInt64(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
                return v;
            }
            return 0;
        }

        public float GetFloat()
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                float v = BitConverter.ToSingle(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
                return v;
            }
            return 0;
        }

        public double GetDouble()
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                double v = BitConverter.ToDouble(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
                return v;
            }
            return 0;
        }

        public bool GetBool()
        {
            if (m_arrayIndex < m_arrayData.Length)
            {
                // BitConverter reads any non-zero byte as true; exactly one byte is consumed.
                bool v = BitConverter.ToBoolean(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 1;
                return v;
            }
            return false;
        }

        public char GetChar()
        {
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                char v = BitConverter.ToChar(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
                return v;
            }
            // When the char does not fit, this returns the digit character '0', not the null
            // character.
            return '0';
        }

        public char[] GetCharArray()
        {
            // The 2-byte prefix counts chars, not bytes. A count of 3 followed by six bytes gives
            // three chars and moves the index by 8 in total.
            ushort length = BitConverter.ToUInt16(this.m_arrayData, this.m_arrayIndex);
            m_arrayIndex += 2;

            char[] ret = new char[length];

            int retPtr = 0;
            int end = m_arrayIndex + length;
            // The loop runs once per counted char. A char that does not fit is not stored, so the
            // remaining slots at the end of the result stay '\0'.
            for (int i = m_arrayIndex; i < end; ++i)
            {
                if (m_arrayIndex <= m_arrayData.Length - 2)
                {
                    char v = BitConverter.ToChar(this.m_arrayData, this.m_arrayIndex);
                    ret[retPtr++] = v;
                    m_arrayIndex += 2;
                }
            }
            return ret;
        }
        #endregion

        #region set
        public void JoinByteArray(byte[] _value)
        {
            // Writes nothing unless the 4-byte prefix and all data fit: a 5-byte value needs 9
            // free bytes. Because one check covers both parts, the prefix is never written without
            // its data.
            if (m_arrayIndex <= m_arrayData.Length - (4 + _value.Length))
            {
                SetSInt(_value.Length);
                for (int i = 0; i < _value.Length; i++)
                {
                    m_arrayData[m_arrayIndex++] = _value[i];
                }
            }
        }

        public void SetUByte(byte _value)
        {
            if (m_arrayIndex < m_arrayData.Length)
            {
                // Setters use the same size checks as the getters, so a value written at an index
                // reads back after a Seek to that index.
                m_arrayData[m_arrayIndex++] = _value;
            }
        }

        public void SetUShort(ushort _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
            }
        }

        public void SetUInt(uint _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
            }
        }

        public void SetULong(ulong _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
            }
        }

        public void SetSByte(sbyte _value)
        {
            if (m_arrayIndex < m_arrayData.Length)
            {
                m_arrayData[m_arrayIndex++] = (byte)_value;
            }
        }

        public void SetSShort(short _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
            }
        }

        public void SetSInt(int _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
            }
        }

        public void SetSLong(long _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
            }
        }

        public void SetFloat(float _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 4)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 4;
            }
        }

        public void SetDouble(double _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 8)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 8;
            }
        }

        public void SetBool(bool _value)
        {
            if (m_arrayIndex < m_arrayData.Length)
            {
                // BitConverter produces one byte, 1 for true and 0 for false.
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 1;
            }
        }

        public void SetChar(char _value)
        {
            if (m_arrayIndex <= m_arrayData.Length - 2)
            {
                BitConverter.GetBytes(_value).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;
            }
        }

        public void SetCharArray(char[] _value)
        {
            // Needs 2 bytes for the count plus 2 per char, so three chars need 8 bytes. The count
            // is written as a ushort, which is the form GetCharArray reads.
            if (m_arrayIndex <= m_arrayData.Length - ((_value.Length * 2) + 2))
            {
                BitConverter.GetBytes((ushort)(_value.Length)).CopyTo(this.m_arrayData, this.m_arrayIndex);
                m_arrayIndex += 2;

                for (int i = 0; i < _value.Length; i++)
                {
                    BitConverter.GetBytes(_value[i]).CopyTo(this.m_arrayData, this.m_arrayIndex);
                    m_arrayIndex += 2;
                }
            }
        }
        #endregion
    }
}
