/*
 * Cuts a byte stream into fixed 525-byte frames and groups those frames into packs. push appends
 * incoming bytes to theStream and calls processStream. processStream aligns the stream to an
 * eight-byte header pattern, moves each complete frame into thePack, and hands the gathered pack
 * to the delegate whenever a frame with 0xFF at offset 8 starts a new pack. A pack is emitted only
 * when the next such frame arrives, so the latest pack waits in thePack until then.
 */
using System;

namespace ZalteTro.ZalteTro
{
    /**
     * NT packager: packing US data from NT
     */
    public class NTPackager
    {
        public interface NTPackagerDelegate
        {
            void onPackDone(byte[] data);
        }

        private const int FRAME_TYPE_STATE = 0xFF;
        private const int FRAME_TYPE_NORMAL = 0x00;
        /// <summary>
        /// Both buffers hold 672000 bytes, which is exactly 1280 frames of 525 bytes.
        /// </summary>
        private const int MAX_STREAM_LENGTH = 672000;

        private byte[] theStream = new byte[MAX_STREAM_LENGTH];
        private byte[] thePack = new byte[MAX_STREAM_LENGTH];
        private int theStreamLength = 0;
        private int thePackLength = 0;
        private int curFrameIndex = 0;
        private int curFrameType = 0;
        private int curLineIndex = 0;

        public NTPackagerDelegate theDelegate = null;

        internal NTPackager()
        {
        }
        /// <summary>
        /// Searches for the header pattern and shifts the stream so that it starts at the first
        /// match. If there is no match, or the match is already at position 0, the stream is left
        /// as it is. The search runs only when more than one frame's worth of bytes is buffered.
        /// </summary>
        private void clearHead()
        {
            if (theStreamLength > 512 + 13)
            {
                int headPos = 0;
                // The bound stops the search early enough that the eight pattern bytes and a full
                // frame after them stay inside the buffered data.
                for (int i = 0; i < theStreamLength - 512 - 13 - 8; i++)
                {
                    if (theStream[i] == 0x5a && theStream[i + 1] == 0xa5 && theStream[i + 2] == FRAME_TYPE_STATE
                        && theStream[i + 3] == FRAME_TYPE_NORMAL && theStream[i + 4] == 0x5a
                        && theStream[i + 5] == 0xa5 && theStream[i + 6] == FRAME_TYPE_STATE && theStream[i + 7] == 0x00)
                    {
                        headPos = i;
                        break;
                    }
                }
                if (headPos > 0)
                {
                    theStreamLength -= headPos;
                    if (theStreamLength > 0)
                    {
                        System.Array.Copy(theStream, headPos, theStream, 0, theStreamLength);
                    }
                }
            }
        }

        public void push(byte[] data)
        {
            int offset = 0;
            while (offset < data.Length)
            {
                // Copies as much as fits in the free space. If the stream is completely full, its
                // contents are discarded and the copy continues into the empty buffer. Example:
                // with 671000 bytes held and 3000 bytes arriving, 1000 bytes are copied and
                // processed first.
                int count = Math.Min(data.Length - offset, MAX_STREAM_LENGTH - theStreamLength);
                if (count <= 0)
                {
                    theStreamLength = 0;
                    continue;
                }
                System.Array.Copy(data, offset, theStream, theStreamLength, count);
                theStreamLength += count;
                offset += count;
                processStream();
            }
        }

        private void processStream()
        {
            clearHead();
            while (theStreamLength > 512 + 13)
            {
                // A frame with 0xFF at offset 8 closes the pack built so far and then becomes the
                // first frame of the next pack.
                if ((theStream[8] & FRAME_TYPE_STATE) == FRAME_TYPE_STATE)
                {
                    if (thePackLength > 0)
                    {
                        byte[] packData = new byte[thePackLength];
                        System.Array.Copy(thePack, 0, packData, 0, thePackLength);
                        pop(packData);
                    }
                    thePackLength = 0;
                }
                if (thePackLength + 512 + 13 > MAX_STREAM_LENGTH)
                {
                    // pack grew past capacity without a state frame; drop it
                    thePackLength = 0;
                }
                System.Array.Copy(theStream, 0, thePack, thePackLength, 512 + 13);
                thePackLength += (512 + 13);
                theStreamLength -= (512 + 13);
                if (theStreamLength > 0)
                {
                    System.Array.Copy(theStream, 512 + 13, theStream, 0, theStreamLength);
                }
                clearHead();
            }
        }

        private void pop(byte[] data)
        {
            if (theDelegate != null)
            {
                theDelegate.onPackDone(data);
            }
        }
        public void reset()
        {
            // Drops the bytes and lines gathered so far; the next push starts a new stream.
            theStreamLength = 0;
            thePackLength = 0;
            curFrameIndex = 0;
            curLineIndex = 0;
        }
    }
}
