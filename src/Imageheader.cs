/*
 * Turns a raw block of unmanaged image-header memory into a managed object with named fields. The
 * FreeformatHeader2 constructor moves a byte pointer forward through the block. It reads each 32-
 * or 16-bit value at a running offset, then skips a reserved region before reading the final word.
 * Imageheader only holds a 32-bit pattern constant.
 */
using System;
using System.Runtime.InteropServices;

namespace ELSARO
{
public class Imageheader
{
/// <summary>
/// This is an int while uiStartPattern is UInt32, so C# widens both to long when they are compared;
/// the value is positive, so the comparison still matches bit for bit.
/// </summary>
public const int STARTPATTERN_V2 = 0x1a2a3a4a;
}

public class FreeformatHeader2
{
/// <summary>
/// Fields are declared in the order the constructor reads them, so each field's position in the
/// list gives its place in memory.
/// </summary>
public UInt32 uiStartPattern;
public UInt32 uiIdentifier;
public UInt32 uiMaster0;
public UInt32 uiMaster1;
public UInt32 uiFormat0;
public UInt32 uiFormat1;
public UInt32 uiFormatConfig;
public UInt32 uiBitMode;
public UInt32 uiExposureValue;
public UInt32 uiExposureControl;
public UInt32 uiGain;
public UInt32 uiOffset;
public UInt32 uiDigitalIO;
public UInt32 uiFlashDelay;
public UInt32 uiTrigger;
public UInt32 uiTriggerDelay;
public UInt32 uiTestpattern;
public UInt32 uiPixelGainRed;
public UInt32 uiPixelGainBlue;
public UInt32 uiPixelGainGreenRed;
public UInt32 uiPixelGainGreenBlue;
public UInt16 usFrameStartPositionX;
public UInt16 usFrameStartPositionY;
public UInt16 usFrameExtensionX;
public UInt16 usFrameExtensionY;
public UInt32 uiLineCounter;
public UInt32 uiSubFrameLength;
public UInt32 uiFrameCounter;
public UInt32 uiUserDefined;
public UInt32 uiTemperature;
public UInt32 uiSequencer;
public UInt32 uiDataFormat;
public UInt32 uiTimeStamp;
[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
public UInt32[] uiNotDefined;
public UInt32 uiStopPattern;

/// <summary>
/// Reads the header field by field from unmanaged memory in host byte order. The caller must supply
/// at least 256 bytes: 21 words (84), four 16-bit values (8), eight words (32), 32 reserved words
/// (128) and the stop word (4). uiNotDefined stays null because the reserved block is skipped.
/// </summary>
public unsafe FreeformatHeader2(IntPtr memptr)
{
// memptr must be non-zero and point to readable memory covering the whole header, because it is
// dereferenced directly.
byte* data = (byte*)memptr.ToPointer();
uiStartPattern = *(uint*)data;
data = data + 4;
uiIdentifier = *(uint*)data;
data = data + 4;
uiMaster0 = *(uint*)data;
data = data + 4;
uiMaster1 = *(uint*)data;
data = data + 4;
uiFormat0 = *(uint*)data;
data = data + 4;
uiFormat1 = *(uint*)data;
data = data + 4;
uiFormatConfig = *(uint*)data;
data = data + 4;
uiBitMode = *(uint*)data;
data = data + 4;
uiExposureValue = *(uint*)data;
data = data + 4;
uiExposureControl = *(uint*)data;
data = data + 4;
uiGain = *(uint*)data;
data = data + 4;
uiOffset = *(uint*)data;
data = data + 4;
uiDigitalIO = *(uint*)data;
data = data + 4;
uiFlashDelay = *(uint*)data;
data = data + 4;
uiTrigger = *(uint*)data;
data = data + 4;
uiTriggerDelay = *(uint*)data;
data = data + 4;
uiTestpattern = *(uint*)data;
data = data + 4;
uiPixelGainRed = *(uint*)data;
data = data + 4;
uiPixelGainBlue = *(uint*)data;
data = data + 4;
uiPixelGainGreenRed = *(uint*)data;
data = data + 4;
uiPixelGainGreenBlue = *(uint*)data;
data = data + 4;
// The four 16-bit values span offsets 84 to 92, so the words after them start on 4-byte multiples
// again.
usFrameStartPositionX = *(ushort*)data;
data = data + 2;
usFrameStartPositionY = *(ushort*)data;
data = data + 2;
usFrameExtensionX = *(ushort*)data;
data = data + 2;
usFrameExtensionY = *(ushort*)data;
data = data + 2;
uiLineCounter = *(uint*)data;
data = data + 4;
uiSubFrameLength = *(uint*)data;
data = data + 4;
uiFrameCounter = *(uint*)data;
data = data + 4;
uiUserDefined = *(uint*)data;
data = data + 4;
uiTemperature = *(uint*)data;
data = data + 4;
uiSequencer = *(uint*)data;
data = data + 4;
uiDataFormat = *(uint*)data;
data = data + 4;
// This read is at offset 120. Advancing by 4 leaves the pointer at 124, where the reserved words
// begin.
uiTimeStamp = *(uint*)data;
data = data + 4;
// skip not defined from here on
data = data + 32 * 4;
// Sits at byte offset 252: 84 + 8 + 32 + 128 bytes precede it.
uiStopPattern = *(uint*)data;
}


} // public class FreeformatHeader2
} // namespace ELSARO
