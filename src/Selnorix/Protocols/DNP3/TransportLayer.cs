/*
 * Sits above DataLinkLayer. The first user byte of each received data-link frame is decoded as a
 * transport header, and its first, final and sequence fields drive the reassembly of fragments
 * into a 2048-byte buffer. A completed message is raised through DataReceivedEvent. Reassembly
 * state (whether more fragments are expected, the next sequence number, the write index and the
 * first fragment's time) is kept across calls, so fragments must arrive in order. send splits
 * outgoing data into fragments of up to 249 bytes, each with its own header byte, and passes them
 * down one by one.
 */
using System;

namespace Selnorix.Protocols.DNP3
{
  public class TransportLayer
  {
    DataLinkLayer dataLinkLayer;
    bool waiting_for_more_fragments;
    int expected_transport_sequence;
    DateTime received_time;

    /// <summary>
    /// Reused for every message, so the buffer passed in a raised event is overwritten by the next
    /// message; subscribers must copy what they keep.
    /// </summary>
    byte[] assembled_data;
    int assembled_data_index;

    /// <summary>
    /// Reads and writes the data-link layer's address; no address is stored here.
    /// </summary>
    public ushort Addr
    {
      get { return dataLinkLayer.Address; }
      set { dataLinkLayer.Address = value; }
    }
    
    #region DataReceived event
    /// <summary>
    /// Event args class for DataReceived delegate
    /// </summary>
    public class DataReceived_EventArgs : EventArgs
    {
      byte[] data;
      int count;
      ushort source;
      ushort destination;
      DateTime recv_time;

      public byte[] Data { get { return data; } }
      public int Count { get { return count; } }
      public ushort Source { get { return source; } }
      public ushort Destination { get { return destination; } }
      public DateTime ReceivedTime { get { return recv_time; } }

      public DataReceived_EventArgs(byte[] data, int count, ushort source, ushort destination, DateTime recv_time)
      {
        this.data = data;
        this.count = count;
        this.source = source;
        this.destination = destination;
        this.recv_time = recv_time;
      }
    }

    /// <summary>
    /// Event signature for DataReceived event
    /// </summary>
    public delegate void DataReceived_EventHandler(object sender, DataReceived_EventArgs e);
    /// <summary>
    /// Event that client/server can register for.
    /// </summary>
    public event DataReceived_EventHandler DataReceivedEvent;
    /// <summary>
    /// Raises event indicating that data has been received
    /// </summary>
    protected virtual void raiseDataReceivedEvent(byte[] buffer, int count, ushort source, ushort destination, DateTime recv_time)
    {
      // Delivers the shared buffer with a count, and only the first Count bytes belong to the
      // message.
      if (DataReceivedEvent != null)
        DataReceivedEvent(this, new DataReceived_EventArgs(buffer, count, source, destination, recv_time));
    }
    #endregion
    
    #region Transport Layer
    public TransportLayer(CommChannel channel)
    {
      // The data-link layer is built on the same channel and its frame event is registered at
      // once, so reassembly starts as soon as frames arrive.
      dataLinkLayer = new DataLinkLayer(channel);

      waiting_for_more_fragments = false;
      assembled_data = new byte[2048];
      assembled_data_index = 0;

      dataLinkLayer.DataReceivedEvent += new DataLinkLayer.DataReceived_EventHandler(dataReceivedFromDataLinkLayerEvent);
    }

    public TransportLayer(ushort dataLinkAddr, CommChannel channel)
    {
      dataLinkLayer = new DataLinkLayer(dataLinkAddr, channel);

      waiting_for_more_fragments = false;
      assembled_data = new byte[2048];
      assembled_data_index = 0;

      dataLinkLayer.DataReceivedEvent += new DataLinkLayer.DataReceived_EventHandler(dataReceivedFromDataLinkLayerEvent);
    }

    /// <summary>
    /// Stops the lower layers and release related resources
    /// </summary>
    public void Dispose()
    {
      dataLinkLayer.Dispose();
    }

    /// <summary>
    /// Collects and assembles data using the transport layer header
    /// 
    /// Call back function. Registered with the data-link-layer. Raises the transport
    /// layer event after assembling the transportlayer frements
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data_link_frame"></param>
    void dataReceivedFromDataLinkLayerEvent(object sender, DataLinkFrame data_link_frame)
    {
      byte[] user_data = data_link_frame.AssembledUserData;
      if (user_data == null || user_data.Length < 1)
        return;

      // For example, a data-link length of 20 gives 14 bytes for this fragment.
      int fragment_length = data_link_frame.length - 6; // -6 is to account for the transport header and data-link-checksums

      TransportHeader transport_header = new TransportHeader(user_data[0]);
      
      if (transport_header.FIR)
      {
        if (transport_header.FIN)
        {
          // A single-fragment message is copied whole (all bytes after the header) and raised at
          // once, without touching the multi-fragment state.
          if (user_data.Length - 1 > assembled_data.Length || fragment_length < 0 || fragment_length > assembled_data.Length)
          {
            waiting_for_more_fragments = false;
            return;
          }
          Array.Copy(user_data, 1, assembled_data, 0, user_data.Length - 1);
          raiseDataReceivedEvent(assembled_data, fragment_length, data_link_frame.source, data_link_frame.destination, data_link_frame.receivedTime);
        }
        else
        {
          // A first fragment restarts assembly at index 0, discarding any message in progress, and
          // its time becomes the time reported for the whole message.
          if (!fragmentFits(user_data, 0, fragment_length))
          {
            waiting_for_more_fragments = false;
            return;
          }
          received_time = data_link_frame.receivedTime;
          assembled_data_index = 0;
          Array.Copy(user_data, 1, assembled_data, assembled_data_index, fragment_length);
          assembled_data_index += fragment_length;
          waiting_for_more_fragments = true;
          // Sequence numbers are six bits, so 63 is followed by 0.
          expected_transport_sequence = (transport_header.SEQ + 1) % 64;   
        }
      }
      else
      {
        // A non-first fragment that arrives while no message is in progress is ignored.
        if (waiting_for_more_fragments)
        {
          // A wrong sequence number or a fragment that would overflow drops the whole partial
          // message. Assembly resumes only at the next first fragment.
          if (transport_header.SEQ != expected_transport_sequence || !fragmentFits(user_data, assembled_data_index, fragment_length))
          {
            waiting_for_more_fragments = false;
            assembled_data_index = 0;
            return;
          }
          Array.Copy(user_data, 1, assembled_data, assembled_data_index, fragment_length);
          assembled_data_index += fragment_length;
          if (transport_header.FIN)
          {
            waiting_for_more_fragments = false;
            // The count is the sum of all fragment lengths, e.g. 249 + 100 gives 349.
            raiseDataReceivedEvent(assembled_data, assembled_data_index, data_link_frame.source, data_link_frame.destination, received_time);
          }
          else
            expected_transport_sequence = (transport_header.SEQ + 1) % 64;
        }
      }
    }

    /// <summary>
    /// Checks that the fragment length is non-negative, is no larger than the bytes after the
    /// header, and fits in the buffer from index. For example, index 2000 with 60 bytes fails
    /// because 2060 exceeds 2048.
    /// </summary>
    private bool fragmentFits(byte[] user_data, int index, int fragment_length)
    {
      return fragment_length >= 0
        && fragment_length <= user_data.Length - 1
        && index + fragment_length <= assembled_data.Length;
    }

    /// <summary>
    /// Fragments the data if necessary and sends to data-link-layer. Returns after data
    /// is fragmented and sent to the data-link-layer (or if hits an error doing this job) 
    /// 
    /// This does NOT wait for receiving confirmations.
    /// </summary>
    public bool send(byte[] data, int offset, int count, ushort destination, bool confirm_required)
    {
      // Data larger than the reassembly buffer is refused before any fragment is sent.
      if (count > assembled_data.Length)
        return false;

      /* Construct Transport layer fragment */
      byte[] buffer = new byte[250];
      // The first header carries 0x40 only. The final fragment gets 0x80 ORed in, and the low six
      // bits hold the sequence number, which starts at 0 on every call.
      buffer[0] = 0x40;
      int data_index = 0;
      int buffer_index = 1;
      int sequence = 0;
      while (data_index < count)
      {
        buffer[buffer_index] = data[offset + data_index];
        data_index++;
        buffer_index++;
        // A fragment is sent when the data runs out or the 250-byte buffer is full, which means
        // 249 data bytes after the header. For example, 300 bytes go out as 249 bytes with header
        // 0x40 and then 51 bytes with header 0x81.
        if (data_index == count || buffer_index == 250)
        {
          if (data_index == count)
            buffer[0] |= 0x80;

          buffer[0] |= (byte)(sequence & 0x3F);
          // A failed data-link send stops the loop and returns false, and fragments sent before it
          // stay sent.
          if (dataLinkLayer.send(buffer,0, buffer_index, destination, confirm_required) == false)
            return false;

          sequence++;
          // Clearing the header drops the first-fragment flag for every later fragment.
          buffer[0] = 0; /* reset */
          buffer_index = 1;
        }
      }
      return true;
    }
    #endregion
  };
}
