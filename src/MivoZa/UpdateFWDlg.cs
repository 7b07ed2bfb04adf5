/*
 * Runs a firmware flash routine that the caller passes in, on a background thread that starts once
 * the dialog is shown, and shows its progress. The native routine calls back from that thread, and
 * FlashProgressHandler moves each call onto the UI thread. ProgressHandler then updates the status
 * text, progress bar and percent label. On completion or on any error state, it reveals the OK
 * button, which is the only way to close the dialog because the control box is hidden.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using PelbeNor;
using ZentaRel;

namespace MivoZa
{
    public partial class UpdateFWDlg : Form
    {
        /// <summary>
        /// Has the same signature as Device.UpdateFwFlash, so that method can be passed straight to
        /// the constructor.
        /// </summary>
        public delegate int UpdateFwFlashCallback(ref IntPtr handle, [MarshalAs(UnmanagedType.FunctionPtr)] FlashProgressCallback cb);

        public delegate void ProgressCallback(int state, int percent);

        private UpdateFwFlashCallback updateFwFlash;
        /// <summary>
        /// Starts at -1 so that the first positive percentage always differs from it and gets
        /// drawn.
        /// </summary>
        private int _nPercent = -1;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced, and so is not
        /// garbage-collected, while the flash thread can still call it.
        /// </summary>
        private FlashProgressCallback flashProgressCb;
        private Thread flashThread;
        private bool updateSuccess;

        /// <summary>
        /// The last state whose text was applied; it starts at 0.
        /// </summary>
        private int _nState; 

        public UpdateFWDlg(UpdateFwFlashCallback updateBurn)
        {
            InitializeComponent();

            FormControlEx.ControlEx.UpdateFormIcon(this);

            flashProgressCb = new FlashProgressCallback(this.FlashProgressHandler);
            updateFwFlash = updateBurn;
        }

        /// <summary>
        /// The status text is rewritten only when the state changes, so repeated callbacks for one
        /// state touch only the bar and the percent label.
        /// </summary>
        private void ProgressHandler(int State, int Percent)
        {
            if (State != _nState)
            {
                switch ((FlashStatus)State)
                {
                    case FlashStatus.Write:
                        labelState.Text = "Status - " + "Writing Data ...";
                        break;
                    case FlashStatus.Verify:
                        labelState.Text = "Status - " + "Verifying Data ...";
                        break;
                    case FlashStatus.EraseError:
                    case FlashStatus.UpdateError:
                    case FlashStatus.VerifyError:
                    case FlashStatus.ReConnectError:
                    case FlashStatus.ControlError:
                        // In these states the second argument is an error code rather than a
                        // percentage, so it is shown in the text.
                        labelState.Text = "Error: update failed (code: " + Percent.ToString() + ")";
                        labelPercent.Visible = false;
                        buttonOK.Visible = true;
                        break;
                    case FlashStatus.Update:
                        labelState.Text = "Status - " + "Updating Data ...";
                        break;
                    case FlashStatus.WaitReconnect:
                        labelState.Text = "Status - " + "Waiting Device Reconnecting ...";
                        break;
                    case FlashStatus.Completed:
                        labelState.Text = "Please reset the system to complete the update process.";
                        // Read by onOKClick to decide between exiting the application and just
                        // closing the dialog.
                        updateSuccess = true;
                        labelPercent.Visible = false;
                        buttonOK.Visible = true;
                        break;
                    default:
                        break;
                }
                _nState = State;
            }
            
            // Zero and negative values are skipped, and so is the error code of an error state, so
            // only a percentage reaches the bar.
            bool errorState = (FlashStatus)State == FlashStatus.ControlError || State >= (int)FlashStatus.EraseError;
            if (_nPercent != Percent && Percent > 0 && !errorState)
            {
                progressBar1.Value = Percent;
                labelPercent.Text = Percent.ToString() + "% Complete";

                _nPercent = Percent;
                // At 100 the percent label is hidden, while the bar stays full.
                if (Percent == 100)
                {
                    labelPercent.Visible = false;
                }
                else
                {
                    labelPercent.Visible = true;
                }
            }
        }

        /// <summary>
        /// Invoke blocks the flash thread until the UI thread has run ProgressHandler, so updates
        /// are applied in the order they were reported.
        /// </summary>
        private void FlashProgressHandler(int State, int Percent)
        {
            if (labelState.InvokeRequired)
            {
                this.Invoke(new ProgressCallback(ProgressHandler), new Object[] { State, Percent });
                return;
            }
            ProgressHandler(State, Percent);
        }

        /// <summary>
        /// The handle is copied into a local because a property cannot be passed by ref. It is
        /// written back afterwards so that MainForm keeps whatever handle the flash routine leaves.
        /// </summary>
        private void BurnFWThread()
        {
            IntPtr handle = MainForm.Instance.DeviceHandle;
            updateFwFlash(ref handle, flashProgressCb);
            MainForm.Instance.DeviceHandle = handle;
        }

        /// <summary>
        /// Starting from Shown means the window handle exists before the first callback reaches
        /// Invoke.
        /// </summary>
        private void onFormShown(object sender, EventArgs e)
        {
            try
            {
                flashThread = new Thread(new ThreadStart(BurnFWThread));
                flashThread.Priority = ThreadPriority.Highest;
                flashThread.Start();
            }
            catch (Exception except)
            {
                MessageBox.Show(except.ToString(), "Update Failed");
                Close();
            }
        }

        private void onOKClick(object sender, EventArgs e)
        {
            if (updateSuccess)
            {
                // Only a successful update ends the whole application; after an error, only this
                // dialog closes.
                Application.Exit();
                DialogResult = DialogResult.OK;
            }
            Close();
        }
    }
}
