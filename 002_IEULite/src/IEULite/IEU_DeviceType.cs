/*
 * Two enums: the kinds of device, starting with UNKOWN at 0, and device capabilities numbered 1 to
 * 8.
 */
namespace IEULite
{
    public enum IEU_DeviceType
    {
        UNKOWN,
        IEU_TYPE_PROJECTOR,
        IEU_TYPE_MONITOR,
        IEU_TYPE_PC_BOX,
    }

    // Bit (value - 1) of the device's capability word.
    public enum IEU_DeviceCapability
    {
        POWEROFF = 1,
        PIN_AUTHENTICATION = 2,
        IEU_CAPABILITY_GET_CONNECTION_INFO = 3,
        IEU_DevCap_Source_Select = 4,
        IEU_DevCap_PIC_Control = 5,
        IEU_DevCap_Audio_Control = 6,
        IEU_DevCap_Power_Control = 7,
        /// <summary>
        /// By the rule above, value 8 is bit 7, which is mask 0x80, and POWEROFF is bit 0.
        /// </summary>
        IEU_DevCap_Web_Sharing = 8,
    }
}
