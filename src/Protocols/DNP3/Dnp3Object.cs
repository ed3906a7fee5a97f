namespace Protocols.DNP3
{
    /// <summary>
    /// One object header of an application message: group, variation, qualifier and range, with
    /// the object data when the parser decodes it.
    /// </summary>
    public class Dnp3Object
    {
        public byte group;
        public byte variation;
        public QualifierTypes QualifierType;
        public uint StartIndex;
        public uint LastIndex;
        public object Data;

        // The ObjectTypes values are group * 256 + variation.
        public ObjectTypes Type { get { return (ObjectTypes)(group << 8 | variation); } }
    }
}
