namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// One property of an open device. Setting its value writes it to the device.
    /// </summary>
    public class DeviceProperty
    {
        private string m_Name;
        private bool m_ReadOnly;
        private BioDevice m_Device;
        private string m_Value = string.Empty;
        private bool m_Modified;

        internal DeviceProperty(string name, bool readOnly, BioDevice device)
        {
            m_Name = name;
            m_ReadOnly = readOnly;
            m_Device = device;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public bool ReadOnly
        {
            get { return m_ReadOnly; }
        }

        /// <summary>True once the value was set through this property.</summary>
        public bool Modified
        {
            get { return m_Modified; }
        }

        public string Value
        {
            get { return m_Value; }
            set
            {
                if (m_ReadOnly)
                    throw new BioBaseException(string.Format(Properties.Resources.DevicePropertyReadOnly, m_Name));
                m_Device.SetPropertyValue(m_Name, value);
                m_Value = value;
                m_Modified = true;
            }
        }

        /// <summary>Takes the device's value without writing it back.</summary>
        internal void SetCurrentValueNoUpdate(string value)
        {
            m_Value = value;
        }
    }
}
