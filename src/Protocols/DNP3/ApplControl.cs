using System;

namespace Protocols.DNP3
{  
    /// <summary>
    /// Wraps the application control octet. Bits 7 to 4 are FIR, FIN, CON and UNSOLICITED; bits 3
    /// to 0 are the sequence number.
    /// </summary>
    public class ApplControl
    {
        byte octet;

        // Read/Write byte representation of Application Control
        public byte Octet
        {
            get { return octet; }
            set { octet = value; }
        }

        // Flags

        // First segment
        public bool FIR
        {
            get { return (octet & 0x80) == 0x80; }
            // Each clear mask is the complement of its flag bit; 0x7F clears only 0x80.
            set { if (value) { octet |= 0x80; } else { octet &= 0x7F; } }
        }

        // Flag to mean the last segment of the data unit
        public bool FIN
        {
            get { return (octet & 0x40) == 0x40; }
            set { if (value) { octet |= 0x40; } else { octet &= 0xBF; } }
        }

        // Flag to confirm data
        public bool CON
        {
            get { return (octet & 0x20) == 0x20; }
            set { if (value) { octet |= 0x20; } else { octet &= 0xDF; } }
        }

        // Flag to differentiate between a solicited and an unsolicited response
        public bool UNSOLICITED
        {
            get { return (octet & 0x10) == 0x10; }
            set { if (value) { octet |= 0x10; } else { octet &= 0xEF; } }
        }

        // Values
        public int SEQ   
        {
            get { return octet & 0x0F; }
            // Expects 0 to 15. The flag bits are kept and value is ORed in unmasked, so SEQ = 3 on
            // 0xC5 gives 0xC3.
            set { octet = (byte)((octet & 0xF0) | value); }
        }

        // Default constructors
        public ApplControl()
        {
            octet = 0;
        }

        public ApplControl(byte applControlOctet)
        {
            octet = applControlOctet;
        }
    }
}
