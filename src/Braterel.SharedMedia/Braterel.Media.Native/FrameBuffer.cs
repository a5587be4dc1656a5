using System;

namespace Braterel.Media.Native
{
    /// <summary>
    /// Stores up to two rgba frames and let's the
    /// render thread think the latest buffer does not change
    /// while the capture thread is capturing into the second buffer.
    /// </summary>
    class FrameBuffer
    {
        int mSlotInUse;
        bool mHasNew;
        RawFrame[] mSlot = new RawFrame[2];

        /// <summary>
        /// Called for every captured frame. It fills the slot the reader is not holding and then
        /// marks it as new.
        /// </summary>
        public void OnFrame(WebRtcCSharp.RTCVideoFrame frame)
        {
            // While an unread frame is pending, incoming frames are dropped. This keeps the
            // pending slot from being overwritten before TryGetFrame swaps it in.
            if (!mHasNew)
            {
                int slot = 0;
                if (mSlotInUse == 0)
                {
                    slot = 1;
                }
                else
                {
                    slot = 0;
                }
                FrameToBuffer(frame, slot);

                mHasNew = true;
            }
        }

        void FrameToBuffer(WebRtcCSharp.RTCVideoFrame frame, int slot)
        {
            int width = frame.GetWidth();
            int height = frame.GetHeight();
            int size = frame.GetByteSize32Bit();

            // The slot's buffer is reused unless the size or dimensions changed. A resize creates
            // a new RawFrame, so a frame returned earlier keeps its own buffer.
            if (mSlot[slot] == null ||
                mSlot[slot].Width != width ||
                mSlot[slot].Height != height ||
                mSlot[slot].Buffer == null ||
                mSlot[slot].Buffer.Length != size)
            {
                //create a local buffer that is big enough to hold the image
                byte[] buffer = new byte[size];

                mSlot[slot] = new RawFrame(buffer, frame.GetWidth(), frame.GetHeight());
            }

            //write the image as rgba into the local buffer
            frame.GetImageDataABGR(mSlot[slot].Buffer, (uint)mSlot[slot].Buffer.Length);
        }

        public RawFrame TryGetFrame()
        {
            // Null is returned when no frame has arrived since the last call. Otherwise the
            // written slot becomes the one in use, and the other slot takes the next frame.
            if (mHasNew)
            {
                if (mSlotInUse == 0)
                {
                    mSlotInUse = 1;
                }
                else
                {
                    mSlotInUse = 0;
                }
                mHasNew = false;

                return mSlot[mSlotInUse];
            }
            return null;
        }
    }
}
