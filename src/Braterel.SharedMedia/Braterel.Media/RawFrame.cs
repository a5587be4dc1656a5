/*
 * One video frame's bytes with width and height; record equality compares the buffer by reference.
 */
namespace Braterel.Media
{
    public record RawFrame(byte[] Buffer, int Width, int Height);
}
