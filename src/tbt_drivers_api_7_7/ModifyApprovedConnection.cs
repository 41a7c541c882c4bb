/*
 * Builds a request whose serialization writes the base data, then a unique ID byte array, a
 * pre-boot flag, four 32-bit reserved numbers and two reserved strings, always in that order.
 */
using tbt_drivers_api;
using System;

namespace tbt_drivers_api_7_7
{
    public class ModifyApprovedConnection : IDriverApiData
    {
        public ModifyApprovedConnection()
            : base(1u)
        {
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // Using & rather than && attempts each write regardless of earlier results, so the
            // output is true only when the base and all eight writes succeed.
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
        /// The reserved strings default to "Reserved", so a defined value is written even when a
        /// caller never assigns them.
        /// </summary>
        public String m_reservedStr1 = "Reserved";
        public String m_reservedStr2 = "Reserved";
    }
}
