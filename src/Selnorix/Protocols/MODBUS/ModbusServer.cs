/*
 * Acts as a Modbus slave on a CommChannel. ModbusDriver parses each received buffer, and requests
 * addressed to this slave are answered from four point lists. Each reply is built in out_buff,
 * with ptr as the write position. In TCP mode the first six bytes copy the request's prefix and
 * TcpLength patches bytes 4 and 5 once the body is known; RTU mode appends a CRC instead. Reads
 * answer with packed data, single writes update a list and echo the request, and other codes get
 * an exception reply. Dispose removes the handler from the channel.
 */
using System;
using System.ComponentModel;

namespace Selnorix.Protocols.MODBUS {
	internal class ModbusServer {
		/// <summary>
		/// Big-endian length at offsets 4 and 5 of the TCP prefix. It counts the bytes after it,
		/// which is ptr - 6 for a finished reply.
		/// </summary>
		private ushort TcpLength {
			get {
				return (ushort) ((out_buff[4]<<8) | (out_buff[5]));
			}
			set {
				out_buff[4] = (byte) ((value>>8) & 0xFF);
				out_buff[5] = (byte) (value & 0xFF);
			}
		}

		private ModbusMode mode;
		private byte address;
		private string name;

		private BindingList<Coil> coilMap;
		private BindingList<DiscreteInput> discreteInputMap;
		private BindingList<HoldingRegister> holdingRegisterMap;
		private BindingList<InputRegister> inputRegisterMap;

		private CommChannel channel;
		
		private CommChannel.DataReceivedEventHandler dataReceivedEventHandler;

		/// <summary>
		/// The largest reply built here is 126 registers over TCP, which takes 6 + 3 + 252 = 261
		/// bytes and fits in 266.
		/// </summary>
		private byte[] out_buff;
		private int ptr;

		public ModbusServer(ModbusMode mode, byte address, string name, CommChannel channel) {
			this.mode = mode;
			this.address = address;
			this.name = name;

			this.coilMap = new BindingList<Coil>();
			this.discreteInputMap = new BindingList<DiscreteInput>();
			this.holdingRegisterMap = new BindingList<HoldingRegister>();
			this.inputRegisterMap = new BindingList<InputRegister>();

			this.channel = channel;

			out_buff = new byte[266];
			ptr = 0;

			// The delegate is kept in a field so that Dispose can remove the same handler.
			dataReceivedEventHandler = new CommChannel.DataReceivedEventHandler(channel_DataReceivedEvent);
			this.channel.DataReceivedEvent += dataReceivedEventHandler;
		}

		public void Dispose() {
			if (channel != null) {
				channel.DataReceivedEvent -= dataReceivedEventHandler;
			}
		}

		public ModbusMode Mode {
			get {
				return this.mode;
			}
		}

		public byte Address {
			get {
				return this.address;
			}
			set {
				this.address = value;
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public BindingList<Coil> CoilMap {
			get {
				return this.coilMap;
			}
		}

		public BindingList<DiscreteInput> DiscreteInputMap {
			get {
				return this.discreteInputMap;
			}
		}

		public BindingList<HoldingRegister> HoldingRegisterMap {
			get {
				return this.holdingRegisterMap;
			}
		}

		public BindingList<InputRegister> InputRegisterMap {
			get {
				return this.inputRegisterMap;
			}
		}

		/// <summary>
		/// Runs once for each received buffer. A buffer that fails to parse, or that carries
		/// another slave address, gets no reply. The check uses Address as it is at that moment.
		/// </summary>
		void channel_DataReceivedEvent(object sender, byte[] data, DateTime received_time) {
			ModbusFrame master_request;
			
			master_request = ModbusDriver.Process(data, 0, data.Length, this.mode);
			if (master_request == null) return;
			if (master_request.SlaveAddress != this.address) return;
			
			// ptr restarts at 0 for every reply, so out_buff is reused and its header is rewritten
			// each time.
			ptr = 0;

			if (this.mode == ModbusMode.TCP) {
				while (ptr < 6) {
					out_buff[ptr] = master_request.TcpPrefix[ptr];
					ptr++;
				}
			}

			out_buff[ptr++] = this.address;
			out_buff[ptr++] = master_request.FunctionCode;

			// At this point ptr sits just past the function code, which Exception relies on when
			// it rewrites that byte.
			if (master_request.FunctionCode > 6) {
				Exception(master_request, 1);
				return;
			}

			switch (master_request.FunctionCode) {
				case 1:
					// Rejects counts above 2016 and ranges running past the list. For example,
					// with 20 coils, start 15 and count 6, the check is 6 > 20 - 15, so exception
					// 2 is sent.
					if (master_request.PointsCount > 2016 || master_request.PointsCount > coilMap.Count-master_request.StartPoint) {
						Exception(master_request, 2);
						return;
					}
					// The byte count rounds up to whole bytes: 10 coils need (10+7)/8 = 2 bytes.
					out_buff[ptr++] = (byte) ((master_request.PointsCount+7)/8);
					// The data bytes start cleared, so the padding bits of the last one are zero.
					Array.Clear(out_buff, ptr, out_buff[ptr-1]);
					// Point i goes to byte i/8, bit i%8, with the least significant bit first. For
					// example, i=9 sets bit 1 of the second data byte.
					for (int i=0, j=master_request.StartPoint; i<master_request.PointsCount; i++, j++) {
						if (coilMap[j].State) {
							out_buff[ptr+(i/8)] |= (byte) (1<<(i%8));
						}
						else {
							out_buff[ptr+(i/8)] &= (byte) ~(1<<(i%8));
						}
					}
					// out_buff[ptr-1] still holds the byte count, so this step moves past the
					// packed data.
					ptr += out_buff[ptr-1];
					if (mode == ModbusMode.RTU) {
						// The CRC covers everything from the address onward and is stored low byte
						// first.
						ushort crc = ModbusDriver.calc_crc_modbus(out_buff, 0, ptr);
						out_buff[ptr++] = (byte) (crc&0xFF);
						out_buff[ptr++] = (byte) ((crc>>8)&0xFF);
					}
					else {
						TcpLength = (ushort) (ptr-6);
					}

					channel.Put(out_buff, 0, ptr);

					break;

				case 2:
					if (master_request.PointsCount > 2016 || master_request.PointsCount > discreteInputMap.Count-master_request.StartPoint) {
						Exception(master_request, 2);
						return;
					}
					out_buff[ptr++] = (byte) ((master_request.PointsCount+7)/8);
					Array.Clear(out_buff, ptr, out_buff[ptr-1]);
					for (int i=0, j=master_request.StartPoint; i<master_request.PointsCount; i++, j++) {
						if (discreteInputMap[j].State) {
							out_buff[ptr+(i/8)] |= (byte) (1<<(i%8));
						}
						else {
							out_buff[ptr+(i/8)] &= (byte) ~(1<<(i%8));
						}
					}
					ptr += out_buff[ptr-1];
					if (mode == ModbusMode.RTU) {
						ushort crc = ModbusDriver.calc_crc_modbus(out_buff, 0, ptr);
						out_buff[ptr++] = (byte) (crc&0xFF);
						out_buff[ptr++] = (byte) ((crc>>8)&0xFF);
					}
					else {
						TcpLength = (ushort) (ptr-6);
					}

					channel.Put(out_buff, 0, ptr);
					
					break;
					
				case 3:
					// Caps the read at 126 registers, whose 252 data bytes still fit the one-byte
					// count written next.
					if (master_request.PointsCount > 126 || master_request.PointsCount > holdingRegisterMap.Count-master_request.StartPoint) {
						Exception(master_request, 2);
						return;
					}
					out_buff[ptr++] = (byte) (master_request.PointsCount*2);
					for (int i=0, j=master_request.StartPoint; i<master_request.PointsCount; i++, j++) {
						// Each register is written high byte first.
						out_buff[ptr++] = (byte) ((holdingRegisterMap[j].Value>>8)&0xFF);
						out_buff[ptr++] = (byte) (holdingRegisterMap[j].Value&0xFF);
					}
					if (mode == ModbusMode.RTU) {
						ushort crc = ModbusDriver.calc_crc_modbus(out_buff, 0, ptr);
						out_buff[ptr++] = (byte) (crc&0xFF);
						out_buff[ptr++] = (byte) ((crc>>8)&0xFF);
					}
					else {
						TcpLength = (ushort) (ptr-6);
					}

					channel.Put(out_buff, 0, ptr);

					break;
					
				case 4:
					if (master_request.PointsCount > 126 || master_request.PointsCount > inputRegisterMap.Count-master_request.StartPoint) {
						Exception(master_request, 2);
						return;
					}
					out_buff[ptr++] = (byte) (master_request.PointsCount*2);
					for (int i=0, j=master_request.StartPoint; i<master_request.PointsCount; i++, j++) {
						out_buff[ptr++] = (byte) ((inputRegisterMap[j].Value>>8)&0xFF);
						out_buff[ptr++] = (byte) (inputRegisterMap[j].Value&0xFF);
					}
					if (mode == ModbusMode.RTU) {
						ushort crc = ModbusDriver.calc_crc_modbus(out_buff, 0, ptr);
						out_buff[ptr++] = (byte) (crc&0xFF);
						out_buff[ptr++] = (byte) ((crc>>8)&0xFF);
					}
					else {
						TcpLength = (ushort) (ptr-6);
					}

					channel.Put(out_buff, 0, ptr);

					break;
					
				case 5:
					if (master_request.StartPoint >= coilMap.Count) {
						Exception(master_request, 2);
						return;
					}
					// Setting State raises PropertyChanged on the coil. The reply is the whole
					// received buffer, sent back unchanged.
					coilMap[master_request.StartPoint].State = (bool) master_request.data;
					channel.Put(data, 0, data.Length);

					break;
					
				case 6:
					if (master_request.StartPoint >= holdingRegisterMap.Count) {
						Exception(master_request, 2);
						return;
					}
					holdingRegisterMap[master_request.StartPoint].Value = (ushort) master_request.data;
					channel.Put(data, 0, data.Length);
					
					break;
				
				default:
					// Function code 0, the one left below 7: illegal function.
					Exception(master_request, 1);
					break;
			}
		}

		/// <summary>
		/// Turns the reply the handler started into an exception reply. The function-code byte at
		/// ptr-1 gets 0x80 added (3 becomes 0x83), and the exception code follows it.
		/// </summary>
		private void Exception(ModbusFrame master_request, int exception_code) {
			out_buff[ptr-1] = (byte) (master_request.FunctionCode|0x80);
			out_buff[ptr++] = (byte) exception_code;

			if (mode == ModbusMode.RTU) {
				ushort crc = ModbusDriver.calc_crc_modbus(out_buff, 0, ptr);
				out_buff[ptr++] = (byte) (crc&0xFF);
				out_buff[ptr++] = (byte) ((crc>>8)&0xFF);
			}
			else {
				// The address, function code and exception code make three bytes after the length
				// field.
				TcpLength = 3;
			}

			channel.Put(out_buff, 0, ptr);
		}
	}
}
