/*
 * Turns a raw DNP3 frame into labelled, colored spans for display. The data-link layer parses the
 * bytes first, and Process then adds one FrameComponent for each header field. Each Identify flag
 * switches one span on or off, and the matching public color pair styles it. An invalid function
 * code or a header CRC mismatch is always shown in the error colors. A frame the parser rejects
 * gets no spans.
 */
using System;
using System.Drawing;

namespace Selnorix.Protocols.DNP3 {
	public class Dnp3Analyzer : Analyzer {
		private DataLinkLayer dataLinkLayer;
		private bool receiving = true;
		
		// colors
		public bool IdentifyFrameStart = true;
		public bool IdentifyFrameLength = true;
		public bool IdentifyDataLinkFunctionCode = true;
		public bool IdentifyDestination = true;
		public bool IdentifySource = true;

		public Color FrameStartBackColor = Color.LightGreen;
		public Color FrameStartForeColor = Color.Black;
		public Color FrameLengthBackColor = Color.LightGreen;
		public Color FrameLengthForeColor = Color.Black;
		
		public Color DataLinkControlBackColor = Color.LightGreen;
		public Color DataLinkControlForeColor = Color.Black;

		public Color DestinationBackColor = Color.LightGreen;
		public Color DestinationForeColor = Color.Black;

		public Color SourceBackColor = Color.LightGreen;
		public Color SourceForeColor = Color.Black;
		
		public Color CrcBackColor = Color.LightGreen;
		public Color CrcForeColor = Color.Black;
		
		public Color UnknownBackColor = Color.Brown;
		public Color UnknownForeColor = Color.White;

		public Color THBackColor = Color.Green;
		public Color THForeColor = Color.White;
		
		public Color UserDataBackColor = Color.DarkGreen;
		public Color UserDataForeColor = Color.White;
		
		public Color ErrorBackColor = Color.Red;
		public Color ErrorForeColor = Color.Black;

		/// <summary>
		/// Used when PRM is set and indexed by the control field's FC value. Its 16 entries cover
		/// codes 0 to 15; for example, code 9 gives "FC=RequestLinkStatus ".
		/// </summary>
		private string[] PRIMARY_FUNCTION_CODES = {
			"FC=ResetLink ", "FC=ResetUserProcess ", "FC=TestLink ", "FC=UserData/CONFIRM ", "FC=UserData/NoConfirm ", INVALID_FC,
			INVALID_FC, INVALID_FC, INVALID_FC, "FC=RequestLinkStatus ", INVALID_FC, INVALID_FC, INVALID_FC, INVALID_FC, INVALID_FC,
			INVALID_FC
		};

		/// <summary>
		/// Process compares strings by value, so a table entry equal to this text and an
		/// out-of-range code both get the error colors.
		/// </summary>
		private static String INVALID_FC = "INVALID FUNCTION CODE ";

		/// <summary>
		/// Used when PRM is clear. It has only 12 entries, so code 11 gives "FC=Link Status ", and
		/// codes 12 and up become INVALID_FC through the length check in Process.
		/// </summary>
		private string[] SECONDARY_FUNCTION_CODES = {
			"FC=ACK ", "FC=NACK ", INVALID_FC, INVALID_FC, INVALID_FC, INVALID_FC,
			INVALID_FC, INVALID_FC, INVALID_FC, INVALID_FC, INVALID_FC, "FC=Link Status "
		};

		private string[] MASTER_APPL_FUNCTION_CODES = {
			"Confirm", "Read", "Write", "Select", "Operate", "Direct Operate", "Direct Operate, no ACK", "Inmediate Freeze",
			"Inmediate Freeze, no ACK", "Freeze and Clear", "Freeze and Clear, no ACK", "Freeze with Time",
			"Freeze with Time, no ACK", "Cold Restart", "Warm Restart", "Init Data to Defaults", "Initialize Application",
			"Start Application", "Stop Application", "Save Configuration", "Enable Unsolicited Messages",
			"Disable Unsolicited Messages", "Assign Class", "Delay Measurement"
		};
		
		private string[] SLAVE_APPL_FUNCTION_CODES = {
			"Confirm", "Response", "Unsolicited Response"
		};

		public Dnp3Analyzer() {
			dataLinkLayer = new DataLinkLayer(null);
		}

		/// <summary>
		/// Returns false and leaves the frame untouched when parsing fails. Otherwise it adds spans
		/// and returns true, even when the function code or the CRC is wrong.
		/// </summary>
		public override bool Process(Frame frame) {
			DataLinkFrame dataLinkFrame= dataLinkLayer.Parse(frame.Bytes, 0, frame.Bytes.Length);
			if (dataLinkFrame == null) return false;
			
			// Spans are given as byte offset and length: start 0-1, length 2, control 3,
			// destination 4-5, source 6-7, header CRC 8-9.
			if (IdentifyFrameStart)
				frame.Add(new FrameComponent(0, 2, "DNP3 Start: ", FrameStartBackColor, FrameStartForeColor));
			if (IdentifyFrameLength)
				frame.Add(new FrameComponent(2, 1, "Length=" + dataLinkFrame.length+" ", FrameLengthBackColor, FrameLengthForeColor));

			string[] function_codes = dataLinkFrame.control.PRM ? PRIMARY_FUNCTION_CODES : SECONDARY_FUNCTION_CODES;
			// A code past the end of the chosen table maps to INVALID_FC instead of indexing out
			// of range.
			string function_code = dataLinkFrame.control.FC < function_codes.Length ? function_codes[dataLinkFrame.control.FC] :
				INVALID_FC;

			// The error span is added even when IdentifyDataLinkFunctionCode is off, so a bad code
			// still shows.
			if (function_code == INVALID_FC) {
				frame.Add(new FrameComponent(3, 1, function_code , ErrorBackColor, ErrorForeColor));
			}
			else if (IdentifyDataLinkFunctionCode)
				frame.Add(new FrameComponent(3, 1, function_code , DataLinkControlBackColor, DataLinkControlForeColor));
			if (IdentifyDestination)
				frame.Add(new FrameComponent(4, 2, "To:" + dataLinkFrame.destination+" ", DestinationBackColor, DestinationForeColor));
			if (IdentifySource)
				frame.Add(new FrameComponent(6, 2, "From:" + dataLinkFrame.source + " ", SourceBackColor, SourceForeColor));

			// Only a mismatch gets a span, so a correct CRC stays unlabelled. The expected value
			// is printed as four uppercase hex digits.
			if (dataLinkFrame.header_crc != dataLinkFrame.expected_header_crc) {
				frame.Add(new FrameComponent(8, 2, "WRONG CRC, expected 0x" + dataLinkFrame.expected_header_crc.ToString("X4") + " ", ErrorBackColor, ErrorForeColor));
			}

			return true;
		}
	}
}
