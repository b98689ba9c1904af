/*
 * Copies a slice of a byte array, shortening the count when start plus count runs past the array's
 * end.
 */
using System;


namespace zdata_repacker {
    class CommonFunctions {

        public static byte[] GetRangeFrom(byte[] data, int start, int count) {
            int newcount = (start + count > data.Length) ? (data.Length - start) : count;
            byte[] res = new byte[newcount];
            Buffer.BlockCopy(data, start, res, 0, res.Length);
            return res;
        }

    }
}
