/*
 * Builds a request whose serialization writes the base data first, then a unique ID byte array, a
 * pre-boot flag, four 32-bit reserved numbers and two reserved strings, in that fixed order.
 */
using tbt_drivers_api;
using System;

namespace tbt_drivers_api_7_6
{
    public class ModifyApprovedConnection : IDriverApiData
    {
        public ModifyApprovedConnection()
            : base(1u)
        {
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // The non-short-circuiting & makes every write run even after one fails, so the result
            // is true only if the base and all eight writes return true.
            return base._Serialize(outputStream)
                & outputStream.WriteField(m_uniqueID)
                & outputStream.Write(m_inPreBoot)
                & outputStream.Write(m_reserved1)
                & outputStream.Write(m_reserved2)
                & outputStream.Write(m_reserved3)
                & outputStream.Write(m_reserved4)
                & outputStream.Write(m_reservedStr1)
                & outputStream.Write(m_reservedStr2)
                ;
        }

		public override bool _Deserialize(DriverApiInputStream inputStream)
        {
			return false;
		}

        public byte[] m_uniqueID;
        public bool m_inPreBoot;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        /// <summary>
        /// Both reserved strings start as "Reserved", so a caller who never sets them still writes
        /// a defined value.
        /// </summary>
        public String m_reservedStr1 = "Reserved";
        public String m_reservedStr2 = "Reserved";
    }
}
