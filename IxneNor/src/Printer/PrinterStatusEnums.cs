/*
 * Byte-valued enums that name printer error, font, offline, paper and device conditions; most
 * members are single bits, with zero for the normal state.
 */
namespace IxneNor.Printer
{
    internal enum ErrorStatus : byte
    {
        None = 0,
        Cutter = 8,
        Fatal = 32,
        TempOrVolte = 64,
    }

    internal enum FontEffect : byte
    {
        Normal = 0,
        Samll = 1,
        Bold = 8,
        ExHeight = 16,
        ExWidth = 32,
        Underline = 128,
    }

    internal enum OfflineStatus : byte
    {
        LidClosing = 0,
        LidOpening = 4,
        WalkingKeyDown = 8,
        NeedPaper = 32,
        Error = 64,
    }

    internal enum PaperStatus : byte
    {
        Enough = 0,
        /// <summary>
        /// NearlyEmpty is 12, bits 4 and 8 together; Empty is 96, bits 32 and 64.
        /// </summary>
        NearlyEmpty = 12,
        Empty = 96,
    }

    internal enum PrinterStatus : byte
    {
        MoneyBoxOpening = 0,
        AllMonetBoxClosing = 4,
        Offline = 8,
        /// <summary>
        /// Shares the value 96, bits 32 and 64, with PaperStatus.Empty.
        /// </summary>
        NotTear = 96,
    }
}
