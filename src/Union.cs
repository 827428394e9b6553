using System.Runtime.InteropServices;

namespace mbReader
{
	/// <summary>
	/// Четыре байта числа float, byte1 - младший
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct Union
	{
		[FieldOffset(0)] public byte byte1;
		[FieldOffset(1)] public byte byte2;
		[FieldOffset(2)] public byte byte3;
		[FieldOffset(3)] public byte byte4;
		[FieldOffset(0)] public float fValue;
	}
}
