using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TTraceService
{
    /// <summary>
    /// Window shown while the receiver runs interactively; closing it ends the receiver.
    /// </summary>
    public class AboutBox : Form
    {
        private PictureBox _logo;
        private Label _product;
        private Label _version;
        private Label _copyright;
        private Button _ok;

        public AboutBox(FormWindowState state)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the caller's state, such as minimized, replaces
            // the form's default state.
            WindowState = state;

            Assembly assembly = Assembly.GetExecutingAssembly();
            _product.Text = "TTraceService";
            _version.Text = "Version " + assembly.GetName().Version.ToString();
            object[] copyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            _copyright.Text = copyright.Length > 0 ? ((AssemblyCopyrightAttribute)copyright[0]).Copyright : string.Empty;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            _logo = new PictureBox();
            _product = new Label();
            _version = new Label();
            _copyright = new Label();
            _ok = new Button();
            SuspendLayout();

            // A copy: Mono draws a bitmap read from the resources only once it is copied.
            _logo.Image = new Bitmap(Properties.Resources.about);
            _logo.Location = new Point(12, 12);
            _logo.Size = new Size(64, 64);

            _product.Location = new Point(90, 12);
            _product.Size = new Size(260, 20);
            _version.Location = new Point(90, 36);
            _version.Size = new Size(260, 20);
            _copyright.Location = new Point(90, 60);
            _copyright.Size = new Size(260, 20);

            _ok.DialogResult = DialogResult.OK;
            _ok.Location = new Point(275, 95);
            _ok.Size = new Size(75, 23);
            _ok.Text = "&OK";
            _ok.Click += new EventHandler(ok_Click);

            AcceptButton = _ok;
            ClientSize = new Size(362, 130);
            Controls.AddRange(new Control[] { _logo, _product, _version, _copyright, _ok });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About TTraceService";
            ResumeLayout(false);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
