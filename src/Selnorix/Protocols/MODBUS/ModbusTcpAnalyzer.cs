/*
 * Holds display colors and Modbus function-code names indexed by code. Code 16 is "Write Multiple
 * Registers", and codes without a name appear as their own number.
 */
using System.Drawing;

namespace Selnorix.Protocols.MODBUS {
	internal class ModbusTcpAnalyzer {
		#region colors

		public Color SlaveAddressColor = Color.Aqua;
		public Color FunctionCodeColor = Color.Green;
		public Color RangeColor = Color.Yellow;

		#endregion

		private readonly string[] function_codes = { "0", "Read Coil Status",
			"Read Discrete Inputs", "Read Holding Registers",
			"Read Input Registers", "Write Single Coil",
			"Write Single Register", "Read Exception Status", "8", "9",
			"10", "11", "12", "13", "14", "15", "Write Multiple Registers"
		};
	}
}
