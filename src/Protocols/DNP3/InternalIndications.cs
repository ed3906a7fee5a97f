/*
 * Keeps DNP3 internal indication flags in one 16-bit field. Named properties read and write single
 * bits, FirstOctet and SecondOctet expose the low and high bytes, and the indexer reaches any bit
 * by number. A new instance reports Restart as true and every other flag as false.
 */
namespace Protocols.DNP3
{
    public class InternalIndications
    {
        /// <summary>
        /// Bit n is the flag at index n; bits 0 to 7 form FirstOctet and bits 8 to 15 form
        /// SecondOctet.
        /// </summary>
        ushort bits;
        public InternalIndications()
        {
            bits = 0x80; // device restart bit is always set when device boots up
        }

        public bool AllStations
        {
            get
            {
                return ((bits & 0x0001) != 0x00);
            }
            set
            {
                // Each clear mask is the complement of the flag's bit. For example, 0xFFFE keeps
                // every bit except bit 0.
                if (value)
                    bits |= 0x0001;
                else
                    bits &= 0xFFFE;
            }
        }

        public bool Class1
        {
            get
            {
                return ((bits & 0x0002) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0002;
                else
                    bits &= 0xFFFD;
            }
        }

        public bool Class2
        {
            get
            {
                return ((bits & 0x0004) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0004;
                else
                    bits &= 0xFFFB;
            }
        }

        public bool Class3
        {
            get
            {
                return ((bits & 0x0008) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0008;
                else
                    bits &= 0xFFF7;
            }
        }

        public bool Restart
        {
            get
            {
                return ((bits & 0x0080) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0080;
                else
                    bits &= 0xFF7F;
            }
        }

        public bool BadFunction
        {
            get
            {
                return ((bits & 0x0100) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0100;
                else
                    bits &= 0xFEFF;
            }
        }

        public bool ObjectUnknown
        {
            get
            {
                return ((bits & 0x0200) != 0x00);
            }
            set
            {
                if (value)
                    bits |= 0x0200;
                else
                    bits &= 0xFDFF;
            }
        }

        
        public byte FirstOctet
        {
            get
            {
                return (byte) (bits & 0xff);
            }
            set
            {
                // Keeps the high byte and replaces the low byte. For example, with bits 0x0180,
                // setting 0x01 gives 0x0101.
                bits = (ushort) ((bits & 0xff00) | value);
            }
        }

        public byte SecondOctet
        {
            get
            {
                return (byte)(bits >> 8);
            }
            set
            {
                // Keeps the low byte and shifts the value into the high byte. For example, with
                // bits 0x0080, setting 0x02 gives 0x0280.
                bits = (ushort)((bits & 0xff) | (value << 8));
            }
        }

        /// <summary>
        /// Index 0 to 15 maps to the same bits as the named properties; for example, this[7] is
        /// Restart. For index 16 to 31, the bit falls outside the ushort: reads return false and
        /// writes change nothing.
        /// </summary>
        public bool this[int index] {
            get {
                return ((bits & (1 << index)) != 0x00);
            }
            set {
                if (value)
                    bits |= (ushort)(1 << index);
                else
                    bits &= (ushort)~(1 << index);
            }
        }
    }
}
