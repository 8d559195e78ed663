/*
 * Tests one bit of a uint array: word index/32, bit index%32, lowest bit first.
 */
namespace MLAPI.Cryptography.Math
{
  internal static class UnsignedIntegerArrayExtensions
  {

    public static bool BitAt(this uint[] data, long index)
    {
      return ((data[index / 32L] & (1 << (int)(index % 32L)))) != 0;
    }
  }
}
