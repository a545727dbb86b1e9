using System;
using System.Windows.Forms;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Binds a device to the window control in which the capture window displays visual
    /// capture information.
    /// </summary>
    public class Visualizer
    {
        private BaseSdkWrapper m_SdkWrapper;
        private String m_DeviceId;
        private String m_Name;
        private Control m_DeviceControl;

        /// <summary>
        /// The name identifies which visualizer within the device the window is bound to, and it is
        /// sent with every SetVisualizationWindow call.
        /// </summary>
        internal Visualizer(
            String name, 
            String deviceId,
            BaseSdkWrapper sdkWrapper)
        {
            m_Name = name;
            m_DeviceId = deviceId;
            m_SdkWrapper = sdkWrapper;
        }

        /// <summary>
        /// This is a device's control that will be the area used by the capture window for displaying 
        /// visual capture information, such as preview data, guidance.
        /// </summary>
        public Control DeviceControl
        {
            get { return m_DeviceControl; }

            set
            {
                // The field is stored before the native call, so a failing CheckResult still
                // leaves the new control assigned.
                m_DeviceControl = value;

                // Assigning null only clears the stored reference; nothing is sent to native code,
                // so the device keeps the previous window.
                if (value != null)
                {
                    // Reading Handle forces the control's window to be created if it does not
                    // exist yet.
                    m_SdkWrapper.CheckResult(m_SdkWrapper.SetVisualizationWindow
                            (m_DeviceId, m_DeviceControl.Handle, m_Name,
                            BioBaseOsType.Win32Os));
                }
            }
        }

        /// <summary>
        /// This function will force a redraw or refresh of the visualizer control.  This is useful in cases where the
        /// visualizer control for a device is hidden.  The device may need a refresh upon being unhidden.
        /// </summary>
        public void RefreshVisualizer()
        {
            // Re-registers the same window to force a redraw; DeviceControl must be set first, or
            // this throws NullReferenceException.
            m_SdkWrapper.CheckResult(m_SdkWrapper.SetVisualizationWindow
                            (m_DeviceId, m_DeviceControl.Handle, m_Name,
                            BioBaseOsType.Win32Os));
        }
    }
}
