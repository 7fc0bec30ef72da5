/*
 * Static helpers that move bytes between List<byte> buffers and byte arrays: appending part of an
 * array, copying a list out, removing a range, and narrowing an int array to bytes.
 */
using System;

using System.Collections.Generic;

using System.Linq;



namespace ZalteTro.ZalteTro
{
    public  class ListUtil
    {
        public static void addbytesToList(List<byte> list, byte[] bytes, int length)
        {
            for (int index = 0; index < length; ++index)
            {
                list.Add(bytes[index]);
            }
        }

        public static byte[] list2bytes(List<byte> list)
        {
            byte[] bytes = new byte[list.Count()];
            for (int index = 0; index < list.Count(); ++index)
                bytes[index] = list[index];
            return bytes;
        }

        /// <summary>
        /// Removes positions start to end-1 by deleting at start repeatedly, because each removal
        /// shifts the later items left; e.g. start 2 and end 5 remove three items.
        /// </summary>
        public static void listRemove(List<byte> list, int start, int end)
        {
            if (start >= end)
                return;
            for (int index = start; index < end; ++index)
                list.RemoveAt(start);
        }

        public static byte[] ints2Bytes(int[] data)
        {
            byte[] bytes = new byte[data.Length];
            for (int index = 0; index < data.Length; ++index)
                bytes[index] = (byte)data[index];
            return bytes;
        }
    }
}
