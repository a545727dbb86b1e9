/*
 * A component that tracks one parent Control and forgets it once that control is disposed.
 * Assigning ParentControl moves the Disposed subscription from the old control to the new one, so
 * the old control can no longer clear the new reference.
 */
namespace BrivoVik.BioBaseDotNet {
    using System;
    using System.ComponentModel;
	using System.Windows.Forms;

    public class BrivoVikEventProvider : System.ComponentModel.Component {
      private Control m_ParentControl;

	  public Control ParentControl {
		  get {
				return m_ParentControl;
		  }
		  set {
			  if (m_ParentControl != null) {
				m_ParentControl.Disposed -=new EventHandler(m_ParentControl_Disposed);
			  }

			  m_ParentControl = value;

			  if (m_ParentControl != null) {
				m_ParentControl.Disposed += new EventHandler(m_ParentControl_Disposed);
			  }
		  }
	  }

	  private void m_ParentControl_Disposed(object sender, EventArgs e) {
		m_ParentControl = null;
	  }
    }
}
