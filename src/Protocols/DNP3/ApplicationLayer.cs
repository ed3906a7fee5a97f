/*
 * Parses a DNP3 application-layer fragment from a byte range into an ApplicationMessage. Process
 * checks the bounds and reads the control octet and function code. It reads two indication octets
 * only for responses, then loops over object headers, decoding the qualifier and, for a few
 * function code and object type pairs, the point data. EnsureAvailable and EnsureRange guard each
 * buffer read against the range end and raise ParsingException on truncated or inconsistent input.
 * Inside the loop index stays on the last byte consumed, so reads use pre-increment and each pass
 * ends by stepping past that byte.
 */
using System;
using System.Collections.Generic;

namespace Protocols.DNP3
{
    /// <summary>
    /// Raised for bad bounds, truncated data, inverted ranges and unsupported qualifiers; the
    /// message is also kept in a private field.
    /// </summary>
    public class ParsingException : Exception
    {
        private string message;

        public ParsingException(string message) : base(message)
        {
            this.message = message; 
        }
    }

    public class ApplicationLayer
    {
        public static ApplicationMessage Process(byte[] buffer, int offset, int count)
        {
            ApplicationMessage appl = new ApplicationMessage();

            // The sum is widened to long so a large offset plus count cannot overflow int and slip
            // past the check; offset 10 and count 5 on a 12-byte buffer throw here.
            if (buffer == null || offset < 0 || count < 0 || (long)offset + count > buffer.Length)
                throw new ParsingException("Invalid message bounds");

            int end = offset + count;
            int index = offset;

            // Both header octets, control and function code, must lie before end.
            EnsureAvailable(index, 2, end);
            appl.applCtrl = new ApplControl(buffer[index++]);
            appl.fc = (ApplFunctionCodes)buffer[index++];

            // Only responses carry the two internal indication octets after the function code; for
            // requests iin stays null.
            if (appl.fc == ApplFunctionCodes.Response || appl.fc == ApplFunctionCodes.UnsolicitedResponse)
            {
                EnsureAvailable(index, 2, end);
                appl.iin = new InternalIndications();
                appl.iin.FirstOctet = buffer[index++];
                appl.iin.SecondOctet= buffer[index++];
            }

            // Processing the Application Objects
            while (index < end)
            {
                // Each object header needs group, variation and qualifier; the qualifier is read
                // in place and index is left on it, so the range cases can pre-increment onto
                // their own bytes.
                EnsureAvailable(index, 3, end);
                Dnp3Object aObject = new Dnp3Object();
                aObject.group = buffer[index++];
                aObject.variation = buffer[index++]; 
                switch(buffer[index])
                {
                    case 0x00:
                        {
                            aObject.QualifierType = QualifierTypes.Range;
                            // Qualifier 0x00 carries one-byte start and last indices right after
                            // the qualifier.
                            EnsureAvailable(index + 1, 2, end);
                            // Octets:   1
                            // Meaning:  8-bit Start Index
                            aObject.StartIndex = buffer[++index];
                            // Octets:   1
                            // Meaning:  8-bit Last Index
                            aObject.LastIndex = buffer[++index]; 
                        }
                        break;

                    case 0x01:
                        {
                            aObject.QualifierType = QualifierTypes.Range;
                            // Qualifier 0x01 carries little-endian 16-bit indices: bytes 05 00 0A
                            // 00 give StartIndex 5 and LastIndex 10.
                            EnsureAvailable(index + 1, 4, end);
                            // Octets:   2
                            // Meaning:  16-bit Start Index
                            aObject.StartIndex = buffer[++index];
                            aObject.StartIndex |= (uint)buffer[++index] << 8;
                            // Octets:   2
                            // Meaning:  16-bit Last Index
                            aObject.LastIndex = buffer[++index];
                            aObject.LastIndex |= (uint)buffer[++index] << 8; 
                        }
                        break;

                    case 0x06:
                        {
                            // Qualifier 0x06 has no range bytes, so index stays on the qualifier.
                            aObject.QualifierType = QualifierTypes.All;
                        }
                        break;

                    default:
                        // Any other qualifier aborts the whole parse rather than guessing how many
                        // range bytes follow.
                        throw new ParsingException("Unknown or Unimplemented Qualifier: 0x" + buffer[index].ToString("X2"));
                }

                // Point data is decoded only for the combinations below; elsewhere no data bytes
                // are consumed and the next header is read from the byte after the qualifier or
                // range.
                switch(appl.fc)
                {
                    // Read requests are handled as headers only, so nothing more is consumed.
                    case ApplFunctionCodes.Read:
                        // Octets:   variable
                        // Meaning:  Object-specific
                        break;

                    case ApplFunctionCodes.Write:
                        // Octets:   variable
                        // Meaning:  Objects written by the master
                        switch (aObject.Type)
                        {
                            case ObjectTypes.InternalIndications:
                                {
                                    // For the InternalIndications type one data byte follows the
                                    // header and is stored as a byte in Data.
                                    EnsureAvailable(index + 1, 1, end);
                                    aObject.Data = buffer[++index];
                                }
                                break;

                            default:
                                break;
                        }
                        break;

                    case ApplFunctionCodes.Response:
                    case ApplFunctionCodes.UnsolicitedResponse:
                        switch (aObject.Type)
                        {
                            case ObjectTypes.BinaryInputWithStatus:
                                {
                                    // Point data is read only for range qualifiers; with qualifier
                                    // 0x06 nothing is consumed.
                                    if (aObject.QualifierType == QualifierTypes.Range)
                                    {
                                        // One octet per point; the range is checked before the
                                        // array is sized, so an inverted range throws instead of
                                        // asking for a negative length.
                                        EnsureRange(aObject, index, 1, end);
                                        aObject.Data = new BinaryInput[aObject.LastIndex - aObject.StartIndex + 1];
                                           
                                        
                                        int dataIndex = 0;
                                        // dnpIndex walks the protocol point numbers while
                                        // dataIndex fills the array from zero; StartIndex 5 and
                                        // LastIndex 7 give three entries numbered 5, 6 and 7.
                                        for(int dnpIndex = (int)aObject.StartIndex; dnpIndex <= aObject.LastIndex; dataIndex++, dnpIndex++)
                                        {
                                            ((BinaryInput[])aObject.Data)[dataIndex] = new BinaryInput((uint)dnpIndex,buffer[++index]);
                                        }
                                    }
                                }
                                break;

                             case ObjectTypes.AnalogInput16WithFlag:
                                {
                                    if (aObject.QualifierType == QualifierTypes.Range)
                                    {
                                        // Each point is a flag octet then a little-endian 16-bit
                                        // value, three octets per point, so the range 5 to 10
                                        // needs 18 bytes after index.
                                        EnsureRange(aObject, index, 3, end);
                                        aObject.Data = new AnalogInput16[aObject.LastIndex - aObject.StartIndex + 1];
                                        byte flag;
                                        ushort value;    

                                        int dataIndex = 0;
                                        for(int dnpIndex = (int)aObject.StartIndex; dnpIndex <= aObject.LastIndex; dataIndex++, dnpIndex++)
                                        {
                                            flag = buffer[++index];
                                            value = buffer[++index];
                                            // The second byte is the high byte: bytes 34 12 give
                                            // value 0x1234.
                                            value |= (ushort)(buffer[++index]<<8);
                                            ((AnalogInput16[])aObject.Data)[dataIndex] = new AnalogInput16((uint)dnpIndex, "", value, flag);
                                        }
                                    }
                                }
                                break;

                             case ObjectTypes.BinaryInputChange:
                                {
                                    if (aObject.QualifierType == QualifierTypes.Range)
                                    {
                                        // Change records take one octet per point, checked like
                                        // the static binary inputs.
                                        EnsureRange(aObject, index, 1, end);
                                        aObject.Data = new BinaryInputChange[aObject.LastIndex - aObject.StartIndex + 1];
                                           
                                        
                                        int dataIndex = 0;
                                        for(int dnpIndex = (int)aObject.StartIndex; dnpIndex <= aObject.LastIndex; dataIndex++, dnpIndex++)
                                        {
                                            ((BinaryInputChange[])aObject.Data)[dataIndex] = new BinaryInputChange((uint)dnpIndex,buffer[++index]);
                                        }
                                    }
                                }
                                break;


                             default:

                                 break;
                        }
                        break;

                    // An unhandled function code ends parsing: index jumps to end and the final
                    // increment moves it past end, so the loop exits after storing this one
                    // object.
                    default:
                        // Unknown or unimplemented function code
                        index = end;
                        break;
                }

                // The list is created on the first object, so a message with no objects leaves
                // objects null.
                if (appl.objects == null)
                    appl.objects = new List<Dnp3Object>();

                // After the object is stored, the following increment moves index off the last
                // consumed byte onto the next header.
                appl.objects.Add(aObject);

                // The next object
                index++;                


            }

            return appl;
        }

        /// <summary>
        /// Takes long positions so callers can pass sums beyond int; throws when position plus
        /// length passes end, as with position 8, length 4 and end 10.
        /// </summary>
        private static void EnsureAvailable(long position, long length, int end)
        {
            if (position + length > end)
                throw new ParsingException("Message truncated");
        }

        /// <summary>
        /// Rejects an inverted range, then requires point count times octetsPerPoint bytes starting
        /// at the byte after index, computed in long.
        /// </summary>
        private static void EnsureRange(Dnp3Object aObject, int index, int octetsPerPoint, int end)
        {
            if (aObject.LastIndex < aObject.StartIndex)
                throw new ParsingException("Invalid range: last index below start index");
            EnsureAvailable((long)index + 1, ((long)aObject.LastIndex - aObject.StartIndex + 1) * octetsPerPoint, end);
        }
    }
}
