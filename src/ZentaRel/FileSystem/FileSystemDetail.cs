/*
 * Shows the details of the node chosen in the file system list: a name with an icon, its type and
 * location, and for files also a duration, sample rate and a channel 0 waveform preview in the
 * upper panel. The list's SetDetail event stores the node in currentNodeData, and UpdateDetails
 * turns that node into label text, icons and the graph. The stored node is shared by the language
 * refresh, which redraws it, and by the disconnect handler, which clears it and hides every detail
 * label. Panel resizes re-fit the location label from the full path kept in its Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MivoZa;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace ZentaRel.FileSystem
{
    public class FileSystemDetail : UserControl
    {
        private static int CHANNEL_INDEX = 0;
        /// <summary>
        /// Backing field for DataType; the property setter also toggles the time and sample rate
        /// labels, so assign through the property.
        /// </summary>
        private FileSystemMain.DataType dataType;
        private ImageLabel imageNameLabel;
        private ZedGraphControl previewGraph;
        /// <summary>
        /// Node currently shown; null before any selection and again after a disconnect, in which
        /// case UpdateDetails does nothing.
        /// </summary>
        private FileSystemMain.CustomNodeData currentNodeData;
        /// <summary> 
        /// 必需的設計工具變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Label labelFPSValue;
        private System.Windows.Forms.Label labelFPS;
        private System.Windows.Forms.Label labelLocationValue;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.Label labelTypeValue;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.Label labelDetails;
        private System.Windows.Forms.Label labelTimeValue;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.ImageList imageListIcons;
        private System.Windows.Forms.Label labelName;

        public FileSystemDetail()
        {
            
            InitializeComponent();

            // Selection changes from the list reach this control only through this subscription.
            FileSystemList.Instance.SetDetail += onSetDetailsHandler;

            //Image + Label
            imageNameLabel = new ImageLabel();
            // The custom label takes the designer label's position, and the designer label is
            // hidden below so only one name is drawn.
            imageNameLabel.Location = this.labelName.Location;
            imageNameLabel.Size = new Size(290, 27);
            imageNameLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 12, FontStyle.Bold);
            // Setting Text runs ImageLabel.AdjustWidth, so the 290 px width set just above is
            // replaced by the measured text width plus icon space.
            imageNameLabel.Text = Utils.GetLangText("Name");

            imageNameLabel.Tag = FileSystemMain.DataType.FOLDER;

            this.splitContainer.Panel2.Controls.Add(this.imageNameLabel);
            this.labelName.Visible = false;

            //Preview
            
            previewGraph = new ZedGraphControl() { Dock = DockStyle.Fill };
    
            this.splitContainer.Panel1.Controls.Add(previewGraph);

            GraphPreviewInit();
            // The splitter cannot be dragged, so Panel1 changes size only when the whole control
            // resizes.
            this.splitContainer.IsSplitterFixed = true;
            this.splitContainer.Panel1.SizeChanged += onPanel1SizeChanged;

            // Without a MainForm instance the disconnect reset is never wired up.
            if(MainForm.Instance != null) MainForm.Instance.ConnectedHandle += onConnectedHandle;

            
        }
        public FileSystemMain.DataType DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                dataType = value;
                SetDataTypeUI();
            }

        }
        
        //UI

        public void UpdateLanguage()
        {
            var resources = new ComponentResourceManager(GetType());
            
            // Resources are re-applied through MainForm, then the name is reset to the
            // placeholder; UpdateDetails overwrites it only when a node is stored.
            MainForm.Instance.RefreshResources(this,resources);
            imageNameLabel.Text = Utils.GetLangText("Name");
            
            UpdateDetails();
        }

        /// <summary>
        /// Strips titles, axes, borders and all zoom and pan so the graph acts as a static
        /// thumbnail.
        /// </summary>
        private void GraphPreviewInit()
        {
            GraphPane pane = previewGraph.GraphPane;
            
            pane.CurveList.Clear();

            pane.Title.IsVisible = false;
            pane.XAxis.IsVisible = false;
            pane.YAxis.IsVisible = false;
            pane.Border.IsVisible = false;
            pane.Chart.Border.IsVisible = false;


            previewGraph.IsEnableWheelZoom = false;
            previewGraph.IsEnableHZoom = false;
            previewGraph.IsEnableVZoom = false;
            previewGraph.IsEnableHPan = false;
            previewGraph.IsEnableVPan = false;
            previewGraph.IsEnableZoom = false;
            

        }
        
        /// <summary>
        /// Plots channel 0 against time, with sample i at i / SampleRate seconds; for example 500
        /// samples at 250 Hz span 0 to 499 × 0.004 = 1.996 s.
        /// </summary>
        private void UpdateGraphPreviewData(WaveformDatabaseHECG100 waveform)
        {
            previewGraph.GraphPane.CurveList.Clear();

            double timePerSample = 1.0 / waveform.SampleRate;


            PointPairList ppl = new PointPairList();

            for(int i = 0; i < waveform.Size; i++)
            {
                double time = i * timePerSample;
                ppl.Add(time, waveform.GetChannel0[i]);
            }
            previewGraph.GraphPane.AddCurve("", ppl, Color.Blue, SymbolType.None);

            //set x axis to fit the data shown
            if(waveform.Size > 0)
            {
                previewGraph.GraphPane.XAxis.Scale.Min = 0;
                // Fixing Min and Max makes the x range match the data span exactly instead of a
                // rounded automatic range; with no samples the axis keeps its previous scale.
                previewGraph.GraphPane.XAxis.Scale.Max = (waveform.Size - 1) * timePerSample;
            }
            
            
            
            // AxisChange recomputes the scales for the new curve, and Invalidate schedules the
            // repaint.
            previewGraph.AxisChange();  
            previewGraph.Invalidate();
            
        }
            
            


        /// <summary>
        /// The time and FPS rows are shown only for FILE nodes; other types hide them.
        /// </summary>
        private void SetDataTypeUI()
        {
            bool isFile = dataType == FileSystemMain.DataType.FILE;
            this.labelTime.Visible = isFile;
            this.labelTimeValue.Visible = isFile;
            this.labelFPS.Visible = isFile;
            this.labelFPSValue.Visible = isFile;
        }
        /// <summary>
        /// Fits text to the label's current width by trimming one character at a time until the
        /// text plus "..." fits; if not even "..." fits, the loop empties the text and only "..."
        /// remains.
        /// </summary>
        private void TruncateLabelText(Label label, string fullText)
        {
            int labelWidth = label.Width;
            Font font = label.Font;

            Size textSize = TextRenderer.MeasureText(fullText, font);

            if (textSize.Width > labelWidth)
            {
                string truncatedText = fullText;

                while (TextRenderer.MeasureText(truncatedText + "...", font).Width > labelWidth && truncatedText.Length > 0)
                {
                    truncatedText = truncatedText.Substring(0, truncatedText.Length - 1);
                }

                label.Text = truncatedText + "...";
            }
            else
            {
                label.Text = fullText;
            }
        }
        /// <summary>
        /// Converts a sample count into hh:mm:ss, truncating rather than rounding; for example
        /// 1,000,000 samples at 250 Hz give 4000 s, which gives hours 1, minutes 400 / 60 = 6 and
        /// seconds 40, so "01:06:40". Zero or negative inputs yield "00:00:00".
        /// </summary>
        private static string CalculateDuration(double sampleRate, int dataLength)
        {
            if (sampleRate <= 0 || dataLength <= 0)
            {
                return "00:00:00";
            }

            double numSeconds = dataLength / sampleRate;

            int hours = (int)(numSeconds / 3600);
            int minutes = (int)((numSeconds % 3600) / 60);
            int seconds = (int)(numSeconds % 60);

            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        private void UpdateDetails()
        {
            if (this.currentNodeData == null) return;
            // Assigning the property also sets the time and FPS label visibility for this node's
            // type.
            DataType = currentNodeData.Type;

            //details visibility
            this.labelType.Visible = true;
            this.labelTypeValue.Visible = true;
            this.labelLocation.Visible = true;
            this.labelLocationValue.Visible = true;

            
            SetDataTypeUI();

            
            this.imageNameLabel.Text = currentNodeData.NodeHeader.Name;

            this.labelTypeValue.Text = currentNodeData.GetTypeString();

            // The full location is kept in Tag so later resizes can re-truncate from it instead of
            // from the already shortened text.
            this.labelLocationValue.Tag = currentNodeData.Location;
            TruncateLabelText(this.labelLocationValue, currentNodeData.Location);
            this.previewGraph.GraphPane.CurveList.Clear();

            if (this.currentNodeData.Type == FileSystemMain.DataType.FILE)
            {
                this.previewGraph.Visible = true;
                // Index 2 is the image keyed "fileName" in InitializeComponent.
                this.imageNameLabel.Image = imageListIcons.Images[2];
                // Duration and preview both come from the node's waveform, so a FILE node must
                // carry one.
                this.labelTimeValue.Text = CalculateDuration(this.currentNodeData.NodeHeader.Waveform.SampleRate, this.currentNodeData.NodeHeader.Waveform.Size);
                this.labelFPSValue.Text = this.currentNodeData.NodeHeader.Waveform.SampleRate.ToString();
                UpdateGraphPreviewData(this.currentNodeData.NodeHeader.Waveform);


            }
            else
            {
                this.imageNameLabel.Image = null;
                // The preview graph fills Panel1, so this folder background is seen only while the
                // graph is hidden.
                this.splitContainer.Panel1.BackgroundImage = Properties.Resources.HECG100_FileSystemFolder_Icon70px;
                this.previewGraph.Visible = false;
            }

            this.previewGraph.Invalidate();
        }
        public void onSetDetailsHandler(object sender, FileSystemMain.CustomNodeData e)
        {
            // The node is stored before redrawing, so UpdateLanguage and resizes later work from
            // the same node.
            this.currentNodeData = e;
            UpdateDetails();
        }
        
        //event Handlers

        private void onPanel1SizeChanged(object sender, System.EventArgs e)
        {
            // Stretches the location label to the split container's right edge, then re-truncates
            // from the full path in Tag.
            this.labelLocationValue.Width = this.splitContainer.Width - this.labelLocationValue.Location.X;
            TruncateLabelText(this.labelLocationValue, (string)this.labelLocationValue.Tag);
        }

        /// <summary>
        /// Only a disconnect changes the display; on connect the handler returns without touching
        /// anything.
        /// </summary>
        private void onConnectedHandle(Object sender, EventArgs e)
        {

            bool connected = MainForm.Instance.Connected;
            // On disconnect the labels are reset, the preview is hidden and the node is forgotten,
            // so a later UpdateLanguage shows nothing.
            if (!connected)
            {
                this.currentNodeData = null;
                this.previewGraph.Visible = false;
                this.imageNameLabel.Image = null;
                this.imageNameLabel.Text = Utils.GetLangText("Name");
                this.labelType.Visible = false;
                this.labelTypeValue.Visible = false;
                this.labelLocation.Visible = false;
                this.labelLocationValue.Visible = false;
                this.labelTime.Visible = false;
                this.labelTimeValue.Visible = false;
                this.labelFPS.Visible = false;
                this.labelFPSValue.Visible = false;
                
            }
            return;

        }
        

        
        /// <summary> 
        /// 清理任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; base.Dispose handles the child
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器
        /// 修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystemDetail));
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.labelName = new System.Windows.Forms.Label();
            this.labelTimeValue = new System.Windows.Forms.Label();
            this.labelTime = new System.Windows.Forms.Label();
            this.labelFPSValue = new System.Windows.Forms.Label();
            this.labelFPS = new System.Windows.Forms.Label();
            this.labelLocationValue = new System.Windows.Forms.Label();
            this.labelLocation = new System.Windows.Forms.Label();
            this.labelTypeValue = new System.Windows.Forms.Label();
            this.labelType = new System.Windows.Forms.Label();
            this.labelDetails = new System.Windows.Forms.Label();
            this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            resources.ApplyResources(this.splitContainer.Panel1, "splitContainer.Panel1");
            this.splitContainer.Panel1.BackColor = System.Drawing.Color.White;
            this.splitContainer.Panel1.BackgroundImage = Properties.Resources.HECG100_FileSystemFolder_Icon70px;
            resources.ApplyResources(this.splitContainer.Panel2, "splitContainer.Panel2");
            this.splitContainer.Panel2.Controls.Add(this.labelName);
            this.splitContainer.Panel2.Controls.Add(this.labelTimeValue);
            this.splitContainer.Panel2.Controls.Add(this.labelTime);
            this.splitContainer.Panel2.Controls.Add(this.labelFPSValue);
            this.splitContainer.Panel2.Controls.Add(this.labelFPS);
            this.splitContainer.Panel2.Controls.Add(this.labelLocationValue);
            this.splitContainer.Panel2.Controls.Add(this.labelLocation);
            this.splitContainer.Panel2.Controls.Add(this.labelTypeValue);
            this.splitContainer.Panel2.Controls.Add(this.labelType);
            this.splitContainer.Panel2.Controls.Add(this.labelDetails);
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            resources.ApplyResources(this.labelTimeValue, "labelTimeValue");
            this.labelTimeValue.Name = "labelTimeValue";
            resources.ApplyResources(this.labelTime, "labelTime");
            this.labelTime.Name = "labelTime";
            resources.ApplyResources(this.labelFPSValue, "labelFPSValue");
            this.labelFPSValue.Name = "labelFPSValue";
            resources.ApplyResources(this.labelFPS, "labelFPS");
            this.labelFPS.Name = "labelFPS";
            resources.ApplyResources(this.labelLocationValue, "labelLocationValue");
            this.labelLocationValue.Name = "labelLocationValue";
            resources.ApplyResources(this.labelLocation, "labelLocation");
            this.labelLocation.Name = "labelLocation";
            resources.ApplyResources(this.labelTypeValue, "labelTypeValue");
            this.labelTypeValue.Name = "labelTypeValue";
            resources.ApplyResources(this.labelType, "labelType");
            this.labelType.Name = "labelType";
            resources.ApplyResources(this.labelDetails, "labelDetails");
            this.labelDetails.Name = "labelDetails";
            this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
            this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListIcons.Images.SetKeyName(0, "file");
            this.imageListIcons.Images.SetKeyName(1, "folder");
            this.imageListIcons.Images.SetKeyName(2, "fileName");
            this.imageListIcons.Images.SetKeyName(3, "folderPreview");
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "FileSystemDetail";
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        /// <summary>
        /// Label that paints an optional icon before its text and sizes its width to fit the text.
        /// </summary>
        public class ImageLabel : Label
        {
            public Image Image { get; set; }

            /// <summary>
            /// With an image, the icon is drawn 22 × 22 at the top left and the text starts at x =
            /// 23; without one, the text starts at x = 0. In both cases the text is drawn 5 px
            /// down.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                using (SolidBrush brush = new SolidBrush(ForeColor))
                {
                    if (Image != null)
                    {
                        // Draws image next to the text
                        e.Graphics.DrawImage(Image, new Rectangle(0, 0, 22, 22));
                        e.Graphics.DrawString(Text, Font,
                                            brush,
                                            23, 5);
                    }
                    else
                    {
                        e.Graphics.DrawString(Text, Font,
                                            brush,
                                            0, 5);
                    }
                }
            }
            /// <summary>
            /// Every text change re-measures the width, so callers need not size this label
            /// themselves.
            /// </summary>
            protected override void OnTextChanged(EventArgs e)
            {
                base.OnTextChanged(e);
                AdjustWidth();
            }

            private void AdjustWidth()
            {
                // Empty or null text leaves the width unchanged.
                if (string.IsNullOrEmpty(Text)) return;

                using (Graphics graphics = CreateGraphics())
                {
                    SizeF textSize = graphics.MeasureString(Text, Font);
                    // The 23 px matches the text's x offset in OnPaint, so icon and text fit; the
                    // width includes it even when no image is set.
                    Width = (int)textSize.Width + 23/*image（icon）width*/;
                    
                }
            }
        }
        #endregion
    }
}
