/*
 * Defines the four kinds of Modbus point held in ModbusServer's lists, each with a fixed ID, an
 * editable descriptor and a state or value. Coil and HoldingRegister raise PropertyChanged when
 * State or Value is set, so a BindingList holding them reports item changes, including writes made
 * by the server. DiscreteInput and InputRegister raise nothing.
 */
using System;
using System.ComponentModel;

namespace Selnorix.Protocols.MODBUS {
	internal class Coil: INotifyPropertyChanged {
		private ushort id;
		private string descriptor;
		private bool state;

		public Coil(ushort id, string descriptor, bool state) {
			this.id = id;
			this.descriptor = descriptor;
			this.state = state;
		}

		public ushort ID {
			get {
				return id;
			}
		}

		public string Descriptor {
			get {
				return descriptor;
			}
			set {
				descriptor = value;
			}
		}

		public bool State {
			get {
				return state;
			}
			set {
				state = value;
				// Raised on every set, even when the value does not change. Descriptor changes are
				// not announced.
				NotifyPropertyChanged("State");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// With no subscribers the event is null, so nothing is raised.
		/// </summary>
		private void NotifyPropertyChanged(String info) {
			if (PropertyChanged != null)
			PropertyChanged(this, new PropertyChangedEventArgs(info));
		}
	}

	internal class DiscreteInput {
		private ushort id;
		private string descriptor;
		private bool state;

		public DiscreteInput(ushort id, string descriptor, bool state) {
			this.id = id;
			this.descriptor = descriptor;
			this.state = state;
		}

		public ushort ID {
			get {
				return id;
			}
		}

		public string Descriptor {
			get {
				return descriptor;
			}
			set {
				descriptor = value;
			}
		}

		public bool State {
			get {
				return state;
			}
			// No notification is raised here, so a bound list does not see changes made through
			// this setter.
			set {
				state = value;
			}
		}
	}

	internal class HoldingRegister : INotifyPropertyChanged {
		private ushort id;
		private string descriptor;
		private ushort value;

		public HoldingRegister(ushort id, string descriptor, ushort value) {
			this.id = id;
			this.descriptor = descriptor;
			this.value = value;
		}

		public ushort ID {
			get {
				return id;
			}
		}

		public string Descriptor {
			get {
				return descriptor;
			}
			set {
				descriptor = value;
			}
		}

		public ushort Value {
			get {
				return value;
			}
			// Like Coil.State, this notifies on every set, so writes made by ModbusServer's
			// function code 6 reach bound views.
			set {
				this.value = value;
				NotifyPropertyChanged("Value");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}
	}

	internal class InputRegister {
		private ushort id;
		private string descriptor;
		private ushort value;

		public InputRegister(ushort id, string descriptor, ushort value) {
			this.id = id;
			this.descriptor = descriptor;
			this.value = value;
		}

		public ushort ID {
			get {
				return id;
			}
		}

		public string Descriptor {
			get {
				return descriptor;
			}
			set {
				descriptor = value;
			}
		}

		public ushort Value {
			get {
				return value;
			}
			set {
				this.value = value;
			}
		}
	}
}
