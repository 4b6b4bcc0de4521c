/*
 * Converts values to and from byte arrays in a compact binary layout. GetSerializer and
 * GetDeserializer pick a per-type delegate by exact type match, and any other type falls back to a
 * no-op pair. Each deserializer reads at a given offset and returns the position just past what it
 * consumed through newOffset, so calls can be chained along one buffer. Reads must follow the same
 * type order that the writes used. Numbers use BitConverter, so byte order follows the machine's.
 */
using UnityEngine;
using ZergRush;
using System;
using System.Linq;
using System.Text;
using GameCore.Data;

namespace GameCore.Tools.Serialization
{
    public static class ByteSerializer
    {
        /// <summary>
        /// Reads one value starting at offset and sets newOffset to the first byte after it, so the
        /// next read can start there.
        /// </summary>
        public delegate object DeserializeDelegate(byte[] data, out int newOffset, int offset = 0);

        public delegate byte[] SerializeDelegate(object value);

        /// <summary>
        /// Matching is on the exact type T. Subclasses, nullable types and other arrays fall
        /// through to SerializeObject, which writes nothing.
        /// </summary>
        public static SerializeDelegate GetSerializer<T>()
        {
            if (typeof(T) == typeof(byte)) return SerializeByte;
            if (typeof(T) == typeof(byte[])) return SerializeBytes;

            if (typeof(T) == typeof(bool)) return SerializeBool;

            if (typeof(T) == typeof(short)) return SerializeShort;

            if (typeof(T) == typeof(int)) return SerializeInt;
            if (typeof(T) == typeof(int[])) return SerializeInts;

            if (typeof(T) == typeof(uint)) return SerializeUInt;
            if (typeof(T) == typeof(long)) return SerializeLong;
            if (typeof(T) == typeof(float)) return SerializeFloat;
            if (typeof(T) == typeof(double)) return SerializeDouble;
            if (typeof(T) == typeof(string)) return SerializeString;

            if (typeof(T) == typeof(Point)) return SerializePoint;

            if (typeof(T) == typeof(PlayerData)) return SerializePlayerData;

            return SerializeObject;
        }
        /// <summary>
        /// Must stay in step with GetSerializer, so that each type reads back the layout it was
        /// written with.
        /// </summary>
        public static DeserializeDelegate GetDeserializer<T>()
        {
            if (typeof(T) == typeof(byte)) return DeserializeByte;
            if (typeof(T) == typeof(byte[])) return DeserializeBytes;

            if (typeof(T) == typeof(bool)) return DeserializeBool;
            if (typeof(T) == typeof(short)) return DeserializeShort;

            if (typeof(T) == typeof(int)) return DeserializeInt;
            if (typeof(T) == typeof(int[])) return DeserializeInts;

            if (typeof(T) == typeof(uint)) return DeserializeUInt;
            if (typeof(T) == typeof(long)) return DeserializeLong;
            if (typeof(T) == typeof(float)) return DeserializeFloat;
            if (typeof(T) == typeof(double)) return DeserializeDouble;
            if (typeof(T) == typeof(string)) return DeserializeString;

            if (typeof(T) == typeof(Point)) return DeserializePoint;

            if (typeof(T) == typeof(PlayerData)) return DeserializePlayerData;

            return DeserializeObject;
        }

        /// <summary>
        /// Fallback for unsupported types: writes zero bytes.
        /// </summary>
        public static byte[] SerializeObject(object value)
        {
            return new byte[0];
        }

        /// <summary>
        /// Matches SerializeObject's empty output: it consumes nothing, leaving newOffset equal to
        /// offset, and yields null.
        /// </summary>
        public static object DeserializeObject(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset;
            return null;
        }

        public static byte[] SerializeByte(object value)
        {
            return new[] { Convert.ToByte(value) };
        }

        public static object DeserializeByte(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 1;
            return data[offset];
        }

        /// <summary>
        /// Layout is a 4-byte length prefix followed by the raw bytes. For example, {7, 8} becomes
        /// 6 bytes: the length 2, then 7 and 8.
        /// </summary>
        public static byte[] SerializeBytes(object value)
        {
            var bytes = (byte[])value;
            var lenbytes = SerializeInt(bytes.Length);
            var byteslen = bytes.Length;
            var result = new byte[byteslen + 4];
            Buffer.BlockCopy(lenbytes, 0, result, 0, lenbytes.Length);
            Buffer.BlockCopy(bytes, 0, result, 4, byteslen);
            return result;
        }

        public static object DeserializeBytes(byte[] data, out int newOffset, int offset = 0)
        {
            var pos = offset;

            // Length prefix first; pos is advanced past its 4 bytes.
            var len = (int)DeserializeInt(data, out pos, pos);
            // Rejects a negative length or one longer than the bytes that remain, before anything
            // is allocated.
            CheckLength(data, pos, len, 1);

            var result = new byte[len];
            Buffer.BlockCopy(data, pos, result, 0, len);
            newOffset = pos + len;
            
            return result;
        }

        public static byte[] SerializeBool(object value)
        {
            // BitConverter writes a bool as a single byte.
            return BitConverter.GetBytes(Convert.ToBoolean(value));
        }

        /// <summary>
        /// Any nonzero byte reads back as true.
        /// </summary>
        public static object DeserializeBool(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 1;
            return BitConverter.ToBoolean(data, offset);
        }

        public static byte[] SerializeShort(object value)
        {
            return BitConverter.GetBytes(Convert.ToInt16(value));
        }

        public static object DeserializeShort(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 2;
            return BitConverter.ToInt16(data, offset);
        }

        public static byte[] SerializeInt(object value)
        {
            return BitConverter.GetBytes(Convert.ToInt32(value));
        }

        public static object DeserializeInt(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 4;
            return BitConverter.ToInt32(data, offset);
        }

        /// <summary>
        /// Layout is a 4-byte count, then each int's raw 4 bytes. For example, [1, 2] takes 4 + 2*4
        /// = 12 bytes.
        /// </summary>
        public static byte[] SerializeInts(object value)
        {
            var ints = (int[])value;
            var lenbytes = SerializeInt(ints.Length);
            var intsbytes =  ints.Length * 4;
            var result = new byte[intsbytes + 4];
            Buffer.BlockCopy(lenbytes, 0, result, 0, lenbytes.Length);
            // Buffer.BlockCopy counts in bytes, not elements, so the int array is copied as raw
            // memory.
            Buffer.BlockCopy(ints, 0, result, 4, intsbytes);
            return result;
        }

        public static object DeserializeInts(byte[] data, out int newOffset, int offset = 0)
        {
            var pos = offset;

            var len = (int)DeserializeInt(data, out pos, pos);
            // Element size 4 makes the check count whole ints in the remaining bytes.
            CheckLength(data, pos, len, 4);

            var result = new int[len];

            Buffer.BlockCopy(data, pos, result, 0, len *4);
            newOffset = pos + len*4;

            return result;
        }

        public static byte[] SerializeUInt(object value)
        {
            return BitConverter.GetBytes(Convert.ToUInt32(value));
        }

        public static object DeserializeUInt(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 4;
            return BitConverter.ToUInt32(data, offset);
        }

        public static byte[] SerializeLong(object value)
        {
            return BitConverter.GetBytes(Convert.ToInt64(value));
        }

        public static object DeserializeLong(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 8;
            return BitConverter.ToInt64(data, offset);
        }

        /// <summary>
        /// Floats are stored as a two-byte fixed-point short holding the value times 100, so only
        /// two decimals survive and the cast drops the rest toward zero. For example, 1.239 becomes
        /// 123, which reads back as 1.23. Only values between about -327.68 and 327.67 fit in a
        /// short.
        /// </summary>
        public static byte[] SerializeFloat(object value)
        {
            var f = Convert.ToSingle(value);
            var ff = (short)(f * 100);
            return BitConverter.GetBytes(ff);
        }

        public static object DeserializeFloat(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 2;
            // Reverses the scaling: the stored short divided by 100.
            return BitConverter.ToInt16(data, offset) / 100f;
        }

        public static byte[] SerializeDouble(object value)
        {
            return BitConverter.GetBytes(Convert.ToDouble(value));
        }

        public static object DeserializeDouble(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 8;
            return BitConverter.ToDouble(data, offset);
        }

        /// <summary>
        /// Layout is a 4-byte character count, then one ASCII byte per character. Characters
        /// outside ASCII do not round-trip.
        /// </summary>
        public static byte[] SerializeString(object value)
        {
            var str = Convert.ToString(value);
            var len = SerializeInt(str.Length);
            return Concat(len, Encoding.ASCII.GetBytes(str));
        }

        public static object DeserializeString(byte[] data, out int newOffset, int offset = 0)
        {
            var pos = offset;
            var len = (int)DeserializeInt(data, out pos, pos);
            // The count read from the prefix is taken as a byte count, which holds because ASCII
            // uses one byte per character.
            CheckLength(data, pos, len, 1);
            newOffset = pos + len;
            return Encoding.ASCII.GetString(data, pos, len);
        }
        
        /// <summary>
        /// x is written before y. DeserializePoint relies on that order.
        /// </summary>
        public static byte[] SerializePoint(object value)
        {
            var point = (Point)value;
            return Concat(Point.SerializeFloat(point.x),
                          Point.SerializeFloat(point.y));
        }

        public static object DeserializePoint(byte[] data, out int newOffset, int offset = 0)
        {
            var pos = offset;
            // Object initializers run in textual order, so x is read first and pos then moves on
            // to y.
            var point = new Point
            {
                x = Point.DeserializeFloat(data, out pos, pos),
                y = Point.DeserializeFloat(data, out pos, pos)
            };
            newOffset = pos;
            return point;
        }
        /// <summary>
        /// No length prefix is added here, so a reader cannot tell where the player data ends.
        /// </summary>
        public static byte[] SerializePlayerData(object value)
        {
            var data = (PlayerData)value;
            return Concat(data.Serialize());
        }

        public static object DeserializePlayerData(byte[] data, out int newOffset, int offset = 0)
        {
            PlayerData playerData = new PlayerData();
            var pos = offset;
            // The serialized player data carries no length: it runs to the end of the buffer.
            playerData.Deserialize(data.Skip(pos).ToArray());
            // Marks the whole buffer as consumed, so player data has to be the last value in a
            // buffer. Anything after it would be lost.
            newOffset = data.Length;
            
            return playerData;
        }



        /// <summary>
        /// Comparing against the remaining bytes divided by elementSize avoids computing len *
        /// elementSize, which could overflow for a huge len. For example, with 10 bytes, pos 4 and
        /// elementSize 4: (10 - 4) / 4 = 1, so a len of 2 throws.
        /// </summary>
        private static void CheckLength(byte[] data, int pos, int len, int elementSize)
        {
            if (len < 0 || len > (data.Length - pos) / elementSize)
                throw new ArgumentOutOfRangeException("data");
        }

        /// <summary>
        /// Joins the arrays in argument order into one new array whose size is the sum of their
        /// lengths.
        /// </summary>
        private static byte[] Concat(params byte[][] elements)
        {
            var l = elements.Sum(element => element.Length);
            var result = new byte[l];
            var offset = 0;
            elements.ForEach(element =>
            {
                // offset is captured by the lambda and advanced after each copy, so every element
                // lands right after the previous one.
                Buffer.BlockCopy(element, 0, result, offset, element.Length);
                offset += element.Length;
            });
            return result;
        }
    }
}
