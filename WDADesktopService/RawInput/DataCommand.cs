/*
 * Selects whether a raw input read returns only the header or the full input.
 */
namespace WDADesktopService.RawInput
{
    public enum DataCommand : uint
    {
        RID_HEADER = 0x10000005,
        RID_INPUT = 0x10000003
    }
}
