/*
 * Computes a 32-bit cyclic redundancy check, either incrementally through the HashAlgorithm
 * pipeline or in one call through the static helpers. A 256-entry lookup table is built from the
 * polynomial, in bit-reflected form or not. The reflected table for the built-in polynomial is
 * cached in a static field and shared by instances and static calls. HashCore folds each block
 * into the running value, Initialize restores the seed, and HashFinal applies output reflection
 * and the final XOR and then emits big-endian bytes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

internal sealed class Crc32Hash : HashAlgorithm {
	private static UInt32[] defaultTable;
	private readonly UInt32 seed;
	private readonly UInt32[] table;
	private UInt32 hash;
	private UInt32 xorOut=0xFFFFFFFFu;
	private Boolean reflectIn=true;
	private Boolean reflectOut=true;

	public Crc32Hash(UInt32 polynomial, UInt32 seed, UInt32 xorOut=0xFFFFFFFFu, Boolean reflectIn=true, Boolean reflectOut=true) {
		// Big-endian platforms are rejected when the object is constructed.
		if (!BitConverter.IsLittleEndian) {
			throw new PlatformNotSupportedException(ResourceStrings.GetString(-489487713));
		}
		table=InitializeTable(polynomial, reflectIn);this.seed=hash=seed;this.xorOut=xorOut;this.reflectIn=reflectIn;this.reflectOut=reflectOut;
	}

	public override void Initialize() { hash=seed; }

	protected override void HashCore(Byte[] array, Int32 start, Int32 size) { hash=CalculateHash(table, hash, array, start, size, xorOut, reflectIn, reflectIn); }

	/// <summary>
	/// The final value is hash (reversed when input and output reflection differ) XOR xorOut, written most significant byte first.
	/// </summary>
	protected override byte[] HashFinal() { Byte[] hashBuffer=UInt32ToBigEndianBytes(((reflectIn^reflectOut) ? ReverseBits(hash, 32) : hash)^xorOut);HashValue=hashBuffer;return hashBuffer; }

	public static UInt32 ComputeCrc(Byte[] buffer) { return ComputeCrcWithSeed(0xFFFFFFFFu, buffer); }

	public static UInt32 ComputeCrcWithSeed(UInt32 seed, Byte[] buffer) { return ComputeCrcRaw(79764919u, seed, buffer); }

	/// <summary>
	/// The table is always reflected. The ~ inverts the result, which is the same as XOR with all
	/// ones. For example, ComputeCrc starts from the all-ones seed.
	/// </summary>
	public static UInt32 ComputeCrcRaw(UInt32 polynomial, UInt32 seed, Byte[] buffer) { UInt32[] crcTable=InitializeTable(polynomial, true);return ~CalculateHash(crcTable, seed, buffer, 0, buffer.Length, 0xFFFFFFFFu, true, true); }

	public override Int32 HashSize { get { return 32; } }

	private static UInt32[] InitializeTable(UInt32 polynomial, Boolean reflect) {
		if (polynomial==79764919u && defaultTable!=null && reflect) { return defaultTable; }
		UInt32[] createTable=new UInt32[256];
		for (Int32 i=0; i<256; i++) {
			// In reflected mode, the index's 8 bits are mirrored, moved into the top byte and run
			// through eight most-significant-first steps. The 32-bit result is then mirrored,
			// giving a table for least-significant-first processing.
			UInt32 entry=(UInt32)(reflect ? (Int32)ReverseBits((UInt32)i, 8) : i);entry<<=24;
			for (Int32 j=0; j<8; j++) {
				UInt32 topBit=entry&2147483648u;entry<<=1;
				if (topBit>0u) entry^=polynomial;
			}
			if (reflect) entry=ReverseBits(entry, 32);
			createTable[i]=entry;
		}
		if (polynomial==79764919u && reflect) {
			defaultTable=createTable;
		}
		return createTable;
	}

	private static UInt32 CalculateHash(UInt32[] table, UInt32 seed, IList<Byte> buffer, Int32 start, Int32 size, UInt32 xorOut, Boolean reflectIn, Boolean reflectOut) {
		UInt32 crc=seed;
		if (reflectIn) {
			// In reflected mode, the low byte of crc XOR the input byte selects the table entry,
			// and crc shifts right by 8.
			for (Int32 i=start;i<start+size;i++) { crc=(crc >> 8)^table[(buffer[i]^((Int32)crc&255))]; }
		} else {
			// The & binds tighter than ^, so the top byte of crc is masked and then XORed with the
			// input byte. The index stays within 0 to 255.
			for (Int32 i=start;i<start+size;i++) { crc=(crc << 8)^table[(buffer[i]^(Int32)(crc >>> 24)&255)]; }
		}
		if (reflectIn^reflectOut) { crc=ReverseBits(crc, 32); }
		return crc;
	}

	private static Byte[] UInt32ToBigEndianBytes(UInt32 value) { Byte[] result=BitConverter.GetBytes(value);if (BitConverter.IsLittleEndian) { Array.Reverse(result); }return result; }

	/// <summary>
	/// Mirrors the lowest TotalBits bits and ignores any higher bits. For example, ReverseBits(1,
	/// 8) gives 128.
	/// </summary>
	public static UInt32 ReverseBits(UInt32 bits, Int32 TotalBits) {
		UInt32 HighestBit=1u;
		UInt32 result=0u;
		for (UInt32 i=(UInt32)(1<<(TotalBits-1));i>0;i>>=1) {
			if ((bits&i)>0) result|=HighestBit;
			HighestBit<<=1;
		}
		return result;
	}
}
