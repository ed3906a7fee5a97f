/*
 * Holds the parsed control octet, function code, indications and object list.
 */
using System.Collections.Generic;

namespace Protocols.DNP3
{
    public class ApplicationMessage
    {
        public ApplControl applCtrl;
        public ApplFunctionCodes fc;
        public InternalIndications iin;
        public List<Dnp3Object> objects;
    }
}
