/*
 * Builds an outgoing driver API message. After the base data it writes a unique ID, a pre-boot
 * flag, four numeric reserved values and two string reserved values. Reading one back always fails
 * because only serializing is implemented.
 */
using tbt_drivers_api;

namespace tbt_drivers_api_7_3
{
    public class ModifyApprovedConnection: IDriverApiData
    {
        public byte[] m_uniqueID;
        public bool m_inPreBoot;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public ModifyApprovedConnection()
            : base(1) 
        { }

        //Currently deserializing is not needed
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // The non-short-circuit & still attempts the later writes after a failure and returns
            // true only if every one succeeded; reordering these changes the bytes produced.
            bool res = base._Serialize(outputStream) &
            outputStream.WriteField(m_uniqueID) &
            outputStream.Write(m_inPreBoot) &
            outputStream.Write(m_reserved1) &
            outputStream.Write(m_reserved2) &
            outputStream.Write(m_reserved3) &
            outputStream.Write(m_reserved4) &
            outputStream.Write(m_reservedStr1) &
            outputStream.Write(m_reservedStr2);

            return res;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }
}
