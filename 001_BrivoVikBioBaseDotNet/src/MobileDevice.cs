using System;
using System.Xml;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A mobile device: its events reach the handlers on the thread of its control.
    /// </summary>
    public class MobileDevice : BioDevice
    {
        private System.Windows.Forms.Control m_Control;

        internal MobileDevice(XmlNode deviceNode, BaseSdkWrapper sdkWrapper, System.Windows.Forms.Control control)
            : base(deviceNode, sdkWrapper)
        {
            m_Control = control;
        }

        protected override void Raise(Delegate handler, EventArgs e)
        {
            if (handler != null && m_Control != null && m_Control.InvokeRequired)
                m_Control.Invoke(handler, this, e);
            else
                base.Raise(handler, e);
        }
    }
}
