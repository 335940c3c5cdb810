/*
 * Packs six int fields into a 24-byte big-endian buffer and reads them back, so the record can go
 * over Photon as raw bytes. Serialize converts each field in declaration order and joins the
 * pieces. Deserialize reads the six 4-byte slots in the same order.
 */
using System;
using System.Linq;

namespace Exemples
{
    /// <summary>
    /// A value of -1 marks an empty slot that the receiver skips; score starts at 0.
    /// </summary>
    [Serializable]
    public class MyCustomSerialization
    {

        //current data
        public int timerMinutes = -1;
        public int timerSeconds = -1;
        public int randomOrder = -1;
        public int randomOrderId = -1;
        public int score = 0;
        public int removeAtIndexInOrderList = -1;

        /// <summary>
        /// The argument must be a MyCustomSerialization or the cast throws.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            var data = (MyCustomSerialization)obj;

            var temp0 = BitConverter.GetBytes(data.timerMinutes);
            // Reversing on little-endian hosts gives big-endian bytes, so 1 becomes 00 00 00 01 on
            // every platform.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp0);

            var temp1 = BitConverter.GetBytes(data.timerSeconds);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp1);

            var temp2 = BitConverter.GetBytes(data.randomOrder);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp2);

            var temp3 = BitConverter.GetBytes(data.randomOrderId);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp3);
            
            var temp4 = BitConverter.GetBytes(data.score);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp4);
            
            var temp5 = BitConverter.GetBytes(data.removeAtIndexInOrderList);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp5);

            // This argument order fixes the layout that Deserialize reads back: minutes, seconds,
            // order, order id, score, removal index.
            return JoinBytes(temp0, temp1, temp2, temp3, temp4, temp5);
        }

        public static object Deserialize(byte[] bytes)
        {
            var data = new MyCustomSerialization();

            var values = new int[6];
            // i takes the values 0, 4, …, 20; a buffer shorter than 24 bytes makes Array.Copy
            // throw.
            for (var i = 0; i < values.Length * 4; i += 4)
            {
                var fieldBytes = new byte[4];
                Array.Copy(bytes, i, fieldBytes, 0, 4);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(fieldBytes);
                values[i / 4] = BitConverter.ToInt32(fieldBytes, 0);
            }

            data.timerMinutes = values[0];
            data.timerSeconds = values[1];
            data.randomOrder = values [2];
            data.randomOrderId = values[3];
            data.score = values[4];
            data.removeAtIndexInOrderList = values[5];

            return data;
        }

        private static byte[] JoinBytes(params byte[][] arrays)
        {
            // The result is sized to the sum of the parts, here 6 × 4 = 24 bytes.
            var result = new byte[arrays.Sum(a => a.Length)];
            var offset = 0;
            foreach (var a in arrays)
            {
                Buffer.BlockCopy(a, 0, result, offset, a.Length);
                offset += a.Length;
            }

            return result;
        }

    }
}
