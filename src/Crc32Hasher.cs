using System;
using System.Security.Cryptography;

/// <summary>
/// CRC32 hash algorithm with configurable polynomial, seed, output XOR and bit reflection
/// </summary>
internal sealed class Crc32Hasher : HashAlgorithm
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Crc32Hasher" /> class.
    /// </summary>
    public Crc32Hasher(uint polynomial, uint seed, uint xorOut = 0xFFFFFFFF, bool reflectIn = true, bool reflectOut = true)
    {
        // Big-endian hosts are rejected here, so the byte-order branch in ConvertUintToByteArray
        // always reverses.
        if (!System.BitConverter.IsLittleEndian)
            throw new System.PlatformNotSupportedException(StringTable.GetString(-489487713));

        // Only the reflected table for polynomial 0x04C11DB7 is shared. Any other setting builds a
        // table for this instance.
        cachedHashTable = SharedCrc32(polynomial, reflectIn);
        // The seed is kept so Initialize can restore it before each new hash.
        ResetSeed = _crc32 = seed;
        xorOutVar = xorOut;
        this.reflectIn = reflectIn;
        this.reflectOut = reflectOut;
    }

    /// <summary>
    /// Resets internal hash to initial value.
    /// </summary>
    public override void Initialize()
        => _crc32 = ResetSeed;

    /// <summary>
    /// Adds the specified data.
    /// </summary>
    /// <param name="buffer">The input to compute the hash code for.</param>
    /// <param name="offset">The offset into the byte array from which to begin using data.</param>
    /// <param name="length">The number of bytes in the array to use as data.</param>
    protected override void HashCore(byte[] buffer, int offset, int length)
        => _crc32 = Crc32Fast(cachedHashTable, _crc32, buffer, offset, length, xorOutVar, reflectIn, reflectIn);

    /// <summary>
    /// Computes the hash.
    /// </summary>
    /// <returns>
    /// The computed hash code.
    /// </returns>
    protected override byte[] HashFinal()
    {
        // The output XOR is applied only here. HashCore keeps the raw running value so data can
        // arrive in several chunks.
        var crc = _crc32;
        if (reflectIn ^ reflectOut)
            crc = ReverseBits(crc, 32);
        var hash = ConvertUintToByteArray(crc ^ xorOutVar);
        HashValue = hash;
        return hash;
    }

    /// <summary>
    /// Gets the size, in bits, of the computed hash code.
    /// </summary>
    /// <returns>
    /// The size, in bits, of the computed hash code.
    /// </returns>
    public override int HashSize => 32;

    /// <summary>
    /// Calculates the CRC32 hash of the given buffer
    /// </summary>
    /// <param name="buffer">Buffer</param>
    /// <returns>CRC32 hash of the buffer</returns>
    public static uint Compute(byte[] buffer)
        => Compute(0xFFFFFFFF, buffer);

    /// <summary>
    /// Calculates the CRC32 hash of the given buffer using a seed value
    /// </summary>
    /// <param name="seed">Seed value</param>
    /// <param name="buffer">Buffer</param>
    /// <returns>CRC32 hash of the buffer</returns>
    public static uint Compute(uint seed, byte[] buffer)
        => Compute(0x04C11DB7, seed, buffer);

    /// <summary>
    /// Calculates the CRC32 hash of the given buffer using a polynomial and a seed value
    /// </summary>
    /// <param name="polynomial">The polynomial value.</param>
    /// <param name="seed">The seed value.</param>
    /// <param name="buffer">Buffer to compute hash for.</param>
    /// <returns>CRC32 hash of the buffer</returns>
    public static uint Compute(uint polynomial, uint seed, byte[] buffer)
        => ~Crc32Fast(SharedCrc32(polynomial, true), seed, buffer, 0, buffer.Length, 0xFFFFFFFF, true, true);

    // Shared between instances
    static uint[] crc32Table;

    // readonly
    readonly uint ResetSeed;

    // Lookup table of this instance
    readonly uint[] cachedHashTable;

    // Holder for computed hash
    uint _crc32;

    /// <summary>
    /// Value xor-ed with the running hash to produce the final hash
    /// </summary>
    /// <remarks>
    /// Set in constructor (xorOut)
    /// </remarks>
    uint xorOutVar = 0xFFFFFFFF;

    // settings
    readonly bool reflectIn = true;
    readonly bool reflectOut = true;

    // Builds the lookup table; the reflected table of the default polynomial is shared
    static uint[] SharedCrc32(uint polynomial, bool unRefIn)
    {
        // Two threads arriving before the cache is set each build an identical table, and the last
        // store wins.
        if (polynomial == 0x04C11DB7 && crc32Table != null && unRefIn)
            return crc32Table;

        var crc32Hash = new uint[256];

        for (var hash = 0; hash < 256; hash++)
        {
            // For reflected input the index byte is reversed (0x01 becomes 0x80). It then goes
            // through the MSB-first division, and the result is reversed back, which suits the
            // LSB-first loop in Crc32Fast.
            var tempInt = (uint)(unRefIn ? ReverseBits((uint)hash, 8) : (uint)hash);
            // Moves the byte into the top 8 bits so the eight shifts divide it by the polynomial.
            tempInt <<= 24;
            for (var bitShiftingLoop = 0; bitShiftingLoop < 8; bitShiftingLoop++)
            {
                // The top bit is captured before the shift drops it.
                var bit = tempInt & 0x80000000;
                tempInt <<= 1;

                if (bit > 0)
                    tempInt ^= polynomial;
            }

            if (unRefIn)
                tempInt = ReverseBits(tempInt, 0x20);

            crc32Hash[hash] = tempInt;
        }

        if (polynomial == 0x04C11DB7 && unRefIn)
            crc32Table = crc32Hash;

        return crc32Hash;
    }

    // Compute for CRC32 alg.
    static uint Crc32Fast(uint[] cachedHashTable, uint seed, byte[] buffer, int offset, int length, uint xorOutVar, bool reflectIn, bool reflectOut)
    {
        var crc = seed;

        // The reflected path folds in the low byte and shifts right. The other path uses the top
        // byte (shift by 24) and shifts left.
        if (reflectIn)
            for (var i = offset; i < offset + length; ++i)
                crc = (crc >> 8) ^ cachedHashTable[buffer[i] ^ ((int)crc & 0xff)];
        else
            for (var i = offset; i < offset + length; ++i)
                crc = ((crc << 8) ^ cachedHashTable[buffer[i] ^ (int)(crc >> (3 * 8)) & 0xff]);

        // The output is reversed only when its order differs from the input order. For example,
        // reflectIn true with reflectOut false reverses all 32 bits.
        if (reflectIn ^ reflectOut)
            crc = ReverseBits(crc, 32);

        return crc;
    }

    // Convert UInt32 to resulting hash
    static byte[] ConvertUintToByteArray(uint value)
    {
        var result = BitConverter.GetBytes(value);

        // Puts the most significant byte first: 0x12345678 becomes 12 34 56 78.
        if (BitConverter.IsLittleEndian)
            Array.Reverse(result);

        return result;
    }

    // Reverse bitwise operations
    public static uint ReverseBits(uint value, int bitCount)
    {
        // result walks up from bit 0 while mask walks down from bit bitCount-1. Bits above
        // bitCount are ignored, so ReverseBits(0x06, 3) is 0x03 and ReverseBits(0x01, 8) is 0x80.
        uint result = 1;
        uint resultValue = 0;

        for (var mask = (uint)0x1 << (bitCount - 1); mask > 0; mask >>= 1)
        {
            if ((value & mask) > 0)
                resultValue |= result;

            result <<= 1;
        }

        return resultValue;
    }
}
