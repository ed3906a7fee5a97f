/*
 * Keeps Modbus slaves identified by ID in ModbusSlavesList, which refuses duplicate IDs. Point
 * value classes are declared alongside.
 */
using System.Collections;

namespace SerialTunnel
{
    class ModbusSlaveDriver
    {
        public ModbusSlavesList Slaves = new ModbusSlavesList();
    }

    class ModbusSlave
    {
        public ushort ModbusID;

        ArrayList InputStatusList;
        ArrayList CoilStatusList;
        ArrayList InputRegistersList;
        ArrayList HoldingRegistersList;

        public ModbusSlave(ushort ID)
        {
            ModbusID = ID;
        }

        public bool addInputStatus(ushort address, bool value)
        {
            return false;
        }
    }

    class ModbusSlavesList
    {
        ArrayList SlavesList = new ArrayList();
                
        /// <summary>
        /// Casts the stored entry back to ModbusSlave; an index outside the list throws
        /// ArgumentOutOfRangeException from ArrayList.
        /// </summary>
        public ModbusSlave this[int index]
        {
            get { return (ModbusSlave)SlavesList[index]; }
            set { SlavesList[index] = value; }
        }

        /// <summary>
        /// Linear scan over all slaves; returns true when the ID already exists and nothing is
        /// added, false after adding a new slave.
        /// </summary>
        public bool Add(ushort ID)
        {
            foreach (ModbusSlave aSlave in SlavesList)
            {
                if (ID == aSlave.ModbusID) return true;
            }
            
            SlavesList.Add(new ModbusSlave(ID));
            return false;
        }

        /// <summary>
        /// Same duplicate rule as the ID overload, compared by ModbusID, so a different object
        /// carrying an existing ID is not added.
        /// </summary>
        public bool Add(ModbusSlave Slave)
        {
            foreach (ModbusSlave aSlave in SlavesList)
            {
                if (Slave.ModbusID == aSlave.ModbusID) return true;
            }
            
            SlavesList.Add(Slave);
            return false;
        }
    }

    class InputStatus
    {
        ushort address;
        bool value;
        public InputStatus(ushort address, bool value)
        {
        }
    }

    class CoilStatus
    {
        bool value = false;
    }

    class InputRegister
    {
        ushort value = 0;
    }

    class HoldingRegister
    {
        ushort value = 0;
    }
}
