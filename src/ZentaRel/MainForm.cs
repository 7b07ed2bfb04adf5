using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using MivoZa;
using PelbeNor;
using ZentaRel.FileSystem;

namespace ZentaRel
{
    /// <summary>
    /// Main window: the card's tree on the left, the selected item's details on the right.
    /// </summary>
    public class MainForm : Form
    {
        static MainForm mainForm = null;

        private IntPtr deviceHandle = IntPtr.Zero;
        // Kept in a field so the delegate handed to native code is not collected.
        private ConnectedCallback connectedCb;

        private MenuStrip menuStrip;
        private ToolStripMenuItem updateFirmwareMenu;
        private FileSystemList fileSystemList;
        private FileSystemDetail fileSystemDetail;

        public event EventHandler ConnectedHandle;

        public static MainForm Instance
        {
            get
            {
                return mainForm;
            }
        }

        public IntPtr DeviceHandle
        {
            get { return deviceHandle; }
            set { deviceHandle = value; }
        }

        public bool Connected { get; private set; }

        public MainForm()
        {
            // Both panels subscribe to this form while they are built, so it is known first.
            mainForm = this;
            this.InitializeComponent();

            this.connectedCb = onDeviceConnected;
        }

        /// <summary>
        /// Applies the control's resources again, and its children's, by name.
        /// </summary>
        public void RefreshResources(Control control, ComponentResourceManager resources)
        {
            resources.ApplyResources(control, "$this");
            RefreshChildResources(control, resources);
        }

        private void RefreshChildResources(Control parent, ComponentResourceManager resources)
        {
            foreach (Control child in parent.Controls)
            {
                resources.ApplyResources(child, child.Name);
                RefreshChildResources(child, resources);
            }
        }

        /// <summary>
        /// May be called off the UI thread; the state is applied and announced on the UI thread.
        /// </summary>
        private void onDeviceConnected(IntPtr handle, bool connected)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(connectedCb, new object[] { handle, connected });
                return;
            }

            Connected = connected;
            ConnectedHandle?.Invoke(this, EventArgs.Empty);
        }

        private void onFormShown(object sender, EventArgs e)
        {
            deviceHandle = Device.Init(connectedCb);
            Device.Connect(uint.Parse(ConfigurationManager.AppSettings["Port"]), uint.Parse(ConfigurationManager.AppSettings["Timeout"]));
        }

        private void onFormClosed(object sender, FormClosedEventArgs e)
        {
            Device.Free(ref deviceHandle);
        }

        private void onUpdateFirmwareClick(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "Select Firmware",
                Filter = "Firmware (*.bin)|*.bin",
                CheckFileExists = true
            };
            if (dialog.ShowDialog() != DialogResult.OK) return;

            HW_INFORMATION hwInfo;
            int ret = Device.UpdateFwLoadBinFile(deviceHandle, dialog.FileName, out hwInfo);
            if (ret != (int)FlashStatus.Success)
            {
                MessageBox.Show(string.Format("Fail to load firmware file (code: {0})", ret), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (UpdateFWDlg updateFWDlg = new UpdateFWDlg(Device.UpdateFwFlash))
            {
                // OK follows a completed update, after which the dialog exits the application.
                // Under Mono that exit, made inside the dialog's loop, closes the windows but
                // leaves the main loop waiting, so the process is ended here.
                if (updateFWDlg.ShowDialog(this) == DialogResult.OK)
                {
                    Environment.Exit(0);
                }
            }
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.updateFirmwareMenu = new ToolStripMenuItem("Update Firmware...", null, onUpdateFirmwareClick);
            this.fileSystemList = new FileSystemList();
            this.fileSystemDetail = new FileSystemDetail();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();

            this.menuStrip.Items.Add(this.updateFirmwareMenu);
            this.menuStrip.Name = "menuStrip";

            this.fileSystemList.Dock = DockStyle.Left;
            this.fileSystemList.Name = "fileSystemList";

            this.fileSystemDetail.Dock = DockStyle.Fill;
            this.fileSystemDetail.Name = "fileSystemDetail";

            this.ClientSize = new Size(900, 600);
            this.Controls.Add(this.fileSystemDetail);
            this.Controls.Add(this.fileSystemList);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ECG Recorder SD Card";
            this.Shown += new EventHandler(this.onFormShown);
            this.FormClosed += new FormClosedEventHandler(this.onFormClosed);
            FormControlEx.ControlEx.UpdateFormIcon(this);
            this.menuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
