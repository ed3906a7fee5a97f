/*
 * Plain data holder for one MODBUS frame's fields, with a six-byte TCP prefix whose last two bytes
 * hold a big-endian length exposed through TcpLength.
 */
namespace Selnorix.Protocols.MODBUS
{
  class ModbusFrame
  {
    public byte[] TcpPrefix = new byte[6];
    public byte SlaveAddress;
    public byte FunctionCode;
    public byte ByteCount;
    public ushort StartPoint; 
    public ushort PointsCount;
    public object data;

    public ModbusFrame() { }

    /// <summary>
    /// Copies the prefix bytes and the fields; data is copied as a reference, so both frames share
    /// the same object.
    /// </summary>
    public ModbusFrame(ModbusFrame copy)
    {
      for (int i = 0; i < TcpPrefix.Length; i++)
        this.TcpPrefix[i] = copy.TcpPrefix[i];

      this.SlaveAddress = copy.SlaveAddress;
      this.FunctionCode = copy.FunctionCode;
      this.ByteCount = copy.ByteCount;
      this.StartPoint = copy.StartPoint;
      this.PointsCount = copy.PointsCount;
      this.data = copy.data;
    }

    public ushort TcpLength
    {
      get
      {
        // Bytes 4 and 5 form a big-endian value, e.g. 0x01 and 0x06 read as 0x0106 (262).
        return (ushort)((TcpPrefix[4] << 8) | (TcpPrefix[5]));
      }
      set
      {
        TcpPrefix[4] = (byte)((value & 0xFF00) >> 8 & 0x00FF);
        TcpPrefix[5] = (byte)((value & 0x00FF));
      }

    }
  }
}
