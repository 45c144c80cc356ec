/*
 * Declares the byte-order options and a named serial-number constant.
 */
namespace TorviTra
{
	public enum Endianness
	{
		LittleEndian = 0,
		BigEndian = 1,
	};

	public enum ConstantSerialNumbers
	{
		VirtualQUAVIRA = 847,
	};
}
