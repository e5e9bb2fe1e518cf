/*
 * Declares a single operation that turns a byte array into compressed bytes.
 */
namespace IdeasApp.Interfaces
{
    public interface ICompress
    {
        byte[] Compress(byte[] data);
    }
}
