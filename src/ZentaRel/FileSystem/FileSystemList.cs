/*
 * Shows a device's SD card file system as a WinForms tree under a fixed root node and keeps the
 * tree and the device in step. When MainForm reports a connection, the device's byte map is parsed
 * into folder and file nodes, and a disconnect resets the tree to the bare root. Adding, deleting,
 * renaming and drag-moving each call a Device method with the node's FullPath. A tree change stays
 * only when that call succeeds; adds put the node in first and take it out on failure. The
 * selected node drives the rest: NodeSelected sets button state, fetches a file's samples from the
 * device once, and raises SetDetail.
 */
using FileSystemMain;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MivoZa;
using ZentaRel;
using PelbeNor;

namespace ZentaRel.FileSystem
{
    public class FileSystemList : UserControl
    {
        /// <summary>
        /// Set by the constructor, so it holds whichever instance was built last; it is null until
        /// one is built.
        /// </summary>
        static FileSystemList fileSystemList = null;

        /// <summary>
        /// Signature of the progress callback handed to Device.GetFileData; FileProgressHandler
        /// matches it and re-posts itself through it.
        /// </summary>
        private delegate void FileProgressHandlerCallback(System.IntPtr handle, int totalLength, int percent);

        private static int CMD_LEN = 43;
        private static int CMD_NAME_LEN = 41;
        /// <summary>
        /// MAX_LAYER limits depth. CheckLimit allows a new folder only under a node with at most
        /// MAX_LAYER - 2 = 1 ancestor, so folders sit at most two levels below the root. Files put
        /// into such folders end up at most three levels down.
        /// </summary>
        private static int MAX_LAYER = 3;
        private static int MAX_FILE_NAME_LEN = 36;
        private static int MAX_FOLDER_NAME_LEN = 40;
        /// <summary>
        /// Most children a folder may take; the add and drop checks use Count + 1 &gt; 100, so a
        /// folder that already has 100 children refuses one more.
        /// </summary>
        private static int MAX_LAYER_ITEM = 100;
        private static string ROOT_NAME = "HECGG100";
        /// <summary>
        /// Names must be one or more of A-Z, 0-9, brackets, space, underscore, dot, comma, hash and
        /// hyphen, and lowercase fails. The brackets and space let a de-duplicated name such as
        /// "WAVE [1]" pass.
        /// </summary>
        private static string NAME_PATTERN = "^[A-Z0-9\\[\\] _.,#-]+$";
        /// <summary>
        /// FileProgressHandler shows a progress window only for transfers whose totalLength exceeds
        /// this; shorter ones show nothing.
        /// </summary>
        private static int SHOW_PROGRESS_BAR_LEN_MIN = 5000;

        /// <summary>
        /// Raised by NodeSelected with the selected node's CustomNodeData once its Location is set
        /// and, for a file, once its samples are loaded and non-empty.
        /// </summary>
        public EventHandler<FileSystemMain.CustomNodeData> SetDetail;

        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem addFolderMenu;
        private ToolStripMenuItem addFileMenu;
        private ToolStripMenuItem deleteMenu;
        private ToolStripMenuItem renameMenu;
        private ToolStripMenuItem saveMenu;

        /// <summary>
        /// Kept in a field so the same delegate is both passed to Device.GetFileData and used by
        /// FileProgressHandler to re-post itself onto the UI thread.
        /// </summary>
        private FileProgressCallback fileDataCb;
        /// <summary>
        /// Non-null only while a large transfer is under way: FileProgressHandler creates it on the
        /// first report, then closes and clears it at 100 percent.
        /// </summary>
        private FileDataProgressBar fileDataProgressBar;

        private IContainer components;
        private TreeView treeView;
        private Button btnAddFolder;
        private Button btnDelete;
        private Button btnAddFile;
        private ImageList imageListTree;
        private Panel panelTop;
        private Panel panelLeft;
        private Panel panelRight;
        private Panel panelButtom;

        public static FileSystemList Instance
        {
            get
            {
                return fileSystemList;
            }
        }

        /// <summary>
        /// Base name for AddFolder; CreateFolderNode appends " [n]" when a sibling already has it.
        /// </summary>
        private string defaultFolderName = "NEW FOLDER";

        /// <summary>
        /// Source FullPath captured when a drag starts; onTreeDragDrop sends it to Device.MoveItem
        /// as the path to move from, since the node itself moves only afterwards.
        /// </summary>
        private string prepath = "";
        /// <summary>
        /// Text of the node at the start of a label edit, set by onTreeBeforeLabelEdit.
        /// </summary>
        private string preName = "";

        /// <summary>
        /// The single top-level node: it cannot be renamed, deleted or dragged, and InitTreeView
        /// replaces it on every call.
        /// </summary>
        private TreeNode RootNode;

        /// <summary>
        /// The tree, the menu and the handlers exist before InitTreeView adds the root, and the
        /// buttons and dropping start disabled until onConnectedHandle sees a connection.
        /// Connection changes are subscribed only if MainForm.Instance already exists when this
        /// control is built.
        /// </summary>
        public FileSystemList()
        {
            fileSystemList = this;
            this.InitializeComponent();

            // 우클릭 컨텍스트 메뉴
            this.contextMenu = new ContextMenuStrip();
            this.addFolderMenu = new ToolStripMenuItem("Add Folder", null, onAddFolderClick);
            this.addFileMenu = new ToolStripMenuItem("Add File", null, onAddFileClick);
            this.deleteMenu = new ToolStripMenuItem("Delete", null, onDeleteClick);
            this.renameMenu = new ToolStripMenuItem("Rename", null, RenameNode);
            this.saveMenu = new ToolStripMenuItem("Save", null, onSaveClick);

            this.contextMenu.Items.AddRange(new ToolStripItem[] { this.addFolderMenu, this.addFileMenu, this.deleteMenu, this.renameMenu, this.saveMenu });
            this.treeView.ContextMenuStrip = this.contextMenu;

            // The image list holds "folder" at index 0 and "file" at index 1; each node picks its
            // icon by casting its DataType to an index.
            this.treeView.ImageList = this.imageListTree;

            // Clicking a node with any mouse button makes it the selected node, which every action
            // here reads, and refreshes the buttons and the detail view.
            treeView.NodeMouseClick += (s, e) =>
            {
                treeView.SelectedNode = e.Node;
                NodeSelected();
            };
            treeView.ItemDrag += onTreeItemDrag;
            treeView.DragEnter += onTreeDragEnter;
            treeView.DragDrop += onTreeDragDrop;
            treeView.BeforeLabelEdit += onTreeBeforeLabelEdit;
            treeView.AfterLabelEdit += onTreeAfterLabelEdit;
            treeView.KeyDown += onTreeKeyDown;
            treeView.NodeMouseDoubleClick += onTreeNodeMouseDoubleClick;
            treeView.AfterSelect += onTreeAfterSelect;

            if (MainForm.Instance != null)
            {
                MainForm.Instance.ConnectedHandle += onConnectedHandle;
            }

            this.InitTreeView();

            // InitializeComponent turned AllowDrop on; it is switched off here and follows the
            // connection state from then on.
            this.btnAddFile.Enabled = false;
            this.btnAddFolder.Enabled = false;
            this.btnDelete.Enabled = false;
            this.treeView.AllowDrop = false;

            this.fileDataCb = FileProgressHandler;
        }

        public string RootName
        {
            get { return ROOT_NAME; }
        }

        /// <summary>
        /// Re-reads this control's resources through a fresh ComponentResourceManager and hands
        /// them to MainForm.RefreshResources.
        /// </summary>
        public void UpdateLanguage()
        {
            ComponentResourceManager resources = new ComponentResourceManager(this.GetType());
            MainForm.Instance.RefreshResources(this, resources);
        }

        /// <summary>
        /// Resets the tree to a lone root node and selects it; every load and every disconnect
        /// starts from here.
        /// </summary>
        private void InitTreeView()
        {
            this.treeView.Nodes.Clear();

            Header rootHeader = new Header(ROOT_NAME);

            RootNode = CreateFolderNode(DataType.FOLDER, rootHeader);
            this.treeView.Nodes.Add(RootNode);
            this.treeView.SelectedNode = RootNode;
        }

        /// <summary>
        /// Parses the device map into nodes in two passes. The first turns every record into a node
        /// keyed by its ID, and the second attaches each node to its parent by ID, so a child may
        /// come before its parent in the data.
        /// </summary>
        private void LoadFileSystem(Byte[] data, int size)
        {
            InitTreeView();

            // 상태 복원용
            Dictionary<int, TreeNode> cache = new Dictionary<int, TreeNode>();

            // Record layout: byte 0 is the type (0x00 folder, anything else file), byte 1 the
            // parent ID and byte 3 the record's own ID; bytes 2 and 4 are not read, and the name
            // bytes run up to a zero byte. Example: 00 00 xx 07 xx 41 42 00 gives folder "AB" with
            // ID 7 and parent 0, and the next record starts 8 bytes later.
            for (int offset = 0; offset < size; offset++)
            {
                DataType type = data[offset] == 0x00 ? DataType.FOLDER : DataType.FILE;
                int parentID = data[offset + 1];
                int uniqueID = data[offset + 3];
                String name = null;
                int length = 0;

                // Each byte becomes one char directly, so names are read as single-byte
                // characters.
                for (; !(data[offset + 5 + length]).Equals((byte)0x00); length++)
                {
                    int byteValue = data[offset + 5 + length];
                    if (byteValue == 0) break;
                    name += ((char)byteValue).ToString();
                }
                // Moves offset onto the terminating zero; the loop's offset++ then steps past it
                // to the next record.
                offset += 5 + length;

                // Every ".prd" in the name is removed, not only a trailing one.
                if (name.Contains(".prd"))
                {
                    name = name.Replace(".prd", "");
                }
                Header header = new Header(name);

                // Both types go through CreateFolderNode. The root has no children during this
                // pass, so names are kept exactly as read.
                TreeNode node = CreateFolderNode(type, header);
                ((CustomNodeData)node.Tag).ParentID = parentID;

                // IDs must be unique within the map, since Dictionary.Add throws on a repeat.
                cache.Add(uniqueID, node);
            }

            // SelectedNode serves as the attach point. Parent ID 0 means the root and a known ID
            // means that node; an unknown ID leaves the point where the previous entry put it.
            foreach (var entry in cache)
            {
                CustomNodeData customNodeData = (CustomNodeData)entry.Value.Tag;

                if (customNodeData.ParentID == 0x00)
                {
                    this.treeView.SelectedNode = RootNode;
                }
                else if (cache.TryGetValue(customNodeData.ParentID, out var parent))
                {
                    this.treeView.SelectedNode = parent;
                }
                this.treeView.SelectedNode.Nodes.Add(entry.Value);
                this.treeView.SelectedNode.Expand();
            }
            // The root is selected again so the load ends with NodeSelected showing the root.
            this.treeView.SelectedNode = RootNode;
            NodeSelected();
        }

        // 레벨 제한 확인
        private bool CheckLimit(DataType dataType)
        {
            // Answers whether a new folder may go under the selected node. No selection or the
            // root always allows it; otherwise the node may have at most MAX_LAYER - 2 ancestors.
            // Example: a folder at ROOT\A\B has 2 ancestors, so the answer is false.
            if (this.treeView.SelectedNode == null || this.treeView.SelectedNode.Parent == null) return true;

            if (GetAllParentCount(this.treeView.SelectedNode) > MAX_LAYER - 2) return false;

            return true;
        }

        /// <summary>
        /// Sets each toolbar button and its context-menu twin to the same state. The root allows
        /// adds but not delete, and a file allows only delete. A folder allows a file add and
        /// delete, with folder add subject to CheckLimit. Rename and Save are not touched.
        /// </summary>
        private void EnableEditButton()
        {
            if (this.treeView.SelectedNode.Parent == null)
            {
                addFolderMenu.Enabled = this.btnAddFolder.Enabled = true;
                addFileMenu.Enabled = this.btnAddFile.Enabled = true;
                deleteMenu.Enabled = this.btnDelete.Enabled = false;
            }
            else
            {
                bool isFile = ((CustomNodeData)this.treeView.SelectedNode.Tag).Type == DataType.FILE;
                if (isFile)
                {
                    addFolderMenu.Enabled = this.btnAddFolder.Enabled = false;
                    addFileMenu.Enabled = this.btnAddFile.Enabled = false;

                    deleteMenu.Enabled = this.btnDelete.Enabled = true;
                }
                else
                {
                    addFolderMenu.Enabled = this.btnAddFolder.Enabled = CheckLimit(DataType.MAX);
                    addFileMenu.Enabled = this.btnAddFile.Enabled = true;

                    deleteMenu.Enabled = this.btnDelete.Enabled = true;
                }
            }
        }

        /// <summary>
        /// True when child is parent or lies anywhere beneath it, found by walking up child's
        /// ancestors.
        /// </summary>
        private bool IsChildNode(TreeNode parent, TreeNode child)
        {
            while (child != null)
            {
                if (child == parent) return true;
                child = child.Parent;
            }
            return false;
        }

        /// <summary>
        /// Counts ancestors: 0 for the root, 1 for a node directly under it, and so on.
        /// </summary>
        private int GetAllParentCount(TreeNode selectedNode)
        {
            if (selectedNode == null || selectedNode.Parent == null) return 0;

            int parentCount = 0;
            for (TreeNode parentNode = selectedNode.Parent; parentNode != null; parentNode = parentNode.Parent)
            {
                parentCount++;
            }
            return parentCount;
        }

        /// <summary>
        /// Looks only at direct children and ignores case, so "wave" clashes with "WAVE".
        /// </summary>
        private bool NodeExists(TreeNode parentNode, string name)
        {
            foreach (TreeNode node in parentNode.Nodes)
            {
                if (node.Text.Equals(name, StringComparison.OrdinalIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a node whose Text is the header name, made unique among the selected node's
        /// children by appending " [1]", " [2]" and so on; the header's own Name keeps the base
        /// name. Example: with NEW FOLDER and NEW FOLDER [1] present, the result is NEW FOLDER [2].
        /// With nothing selected, no check is made.
        /// </summary>
        private TreeNode CreateFolderNode(DataType datatype, Header header)
        {
            int i = 1;
            string nodeName = header.Name;

            if (this.treeView.SelectedNode != null)
            {
                while (NodeExists(this.treeView.SelectedNode, nodeName))
                {
                    nodeName = header.Name + " [" + (i).ToString() + "]";
                    i++;
                }
            }

            TreeNode newNode = new TreeNode(nodeName) { ImageIndex = (int)datatype, SelectedImageIndex = (int)datatype };
            newNode.Tag = new CustomNodeData(datatype, header);

            return newNode;
        }

        /// <summary>
        /// Same as CreateFolderNode except that a node must be selected, because NodeExists reads
        /// its children.
        /// </summary>
        private TreeNode CreateFileNode(DataType datatype, Header header)
        {
            int i = 1;
            string nodeName = header.Name;

            while (NodeExists(this.treeView.SelectedNode, nodeName))
            {
                nodeName = header.Name + " [" + (i).ToString() + "]";
                i++;
            }

            TreeNode newNode = new TreeNode(nodeName) { ImageIndex = (int)datatype, SelectedImageIndex = (int)datatype };
            newNode.Tag = new CustomNodeData(datatype, header);

            return newNode;
        }

        /// <summary>
        /// Adds a NEW FOLDER node under the selected folder, starts a label edit so the user can
        /// name it, and asks the device to create the folder under that first name. A later rename
        /// goes through onTreeAfterLabelEdit. Depth is not checked here; it is held by the Add
        /// Folder button and menu state that EnableEditButton sets.
        /// </summary>
        private void AddFolder()
        {
            if (this.treeView.SelectedNode == null)
            {
                MessageBox.Show("Select location", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            bool isFile = ((CustomNodeData)this.treeView.SelectedNode.Tag).Type == DataType.FILE;
            if (isFile)
            {
                MessageBox.Show("Select folder", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // With 100 children already present, 101 > MAX_LAYER_ITEM and the add is refused.
            if (this.treeView.SelectedNode.Nodes.Count + 1 > MAX_LAYER_ITEM)
            {
                MessageBox.Show(string.Format("Over {0} item", MAX_LAYER_ITEM), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Header folderHeader = new Header(defaultFolderName);

            TreeNode newNode = CreateFolderNode(DataType.FOLDER, folderHeader);
            this.treeView.SelectedNode.Nodes.Add(newNode);
            this.treeView.SelectedNode.Expand();
            this.treeView.SelectedNode = newNode;
            newNode.BeginEdit();


            // FullPath joins the node texts from the root down with treeView.PathSeparator, so the
            // device receives the whole path including the root name.
            if (!Device.AddFolder(MainForm.Instance.DeviceHandle, newNode.FullPath))
            {
                MessageBox.Show("Fail to add folder", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // DeleteItem clears anything the failed call may have left. The new node is still
                // the selected one, so removing SelectedNode removes it.
                Device.DeleteItem(MainForm.Instance.DeviceHandle, (int)DataType.FOLDER, newNode.FullPath);
                this.treeView.SelectedNode.Remove();
            }
        }

        /// <summary>
        /// Imports one or more text waveform files into the selected folder. Each file is checked,
        /// added to the tree and then written to the device, and a failed write takes its node back
        /// out. A failed check returns at once, which leaves the files already handled in place and
        /// skips the rest.
        /// </summary>
        private void AddFile()
        {
            if (this.treeView.SelectedNode == null)
            {
                MessageBox.Show("Select folder", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            bool isFile = ((CustomNodeData)this.treeView.SelectedNode.Tag).Type == DataType.FILE;
            if (isFile)
            {
                MessageBox.Show("Select folder", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.treeView.SelectedNode.Nodes.Count + 1 > MAX_LAYER_ITEM)
            {
                MessageBox.Show(string.Format("Over {0} item", MAX_LAYER_ITEM), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "Select Waveform Data",
                Filter = "MivoZa format (*.txt)|*.txt",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = true
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;
                int i = 0;
                foreach (string fileName in dialog.FileNames)
                {
                    // The upper-cased file name without its extension becomes the node name, e.g.
                    // wave_01.txt becomes WAVE_01.
                    string name = Path.GetFileNameWithoutExtension(fileName);
                    Header newHeader = new Header(name.ToUpper());

                    WaveformDatabaseMivoZa waveformDatabase = new WaveformDatabaseMivoZa(fileName);
                    if(!waveformDatabase.IsValid)
                    {
                        MessageBox.Show("Only support MivoZa format", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    newHeader.Waveform.LoadFromMivoZa(waveformDatabase);

                    // The node is made before the checks so the length and pattern test sees the
                    // final de-duplicated text, e.g. WAVE_01 [1].
                    TreeNode newNode = CreateFileNode(DataType.FILE, newHeader);
                    if (newHeader.Waveform.Size == 0)
                    {
                        MessageBox.Show("File is empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The name must pass the checks that a rename makes.
                    if (newNode.Text.Length > MAX_FILE_NAME_LEN || !Regex.IsMatch(newNode.Text, NAME_PATTERN))
                    {
                        MessageBox.Show("Invalid name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The node joins the tree before the device write so that FullPath yields the
                    // full path under the folder.
                    this.treeView.SelectedNode.Nodes.Add(newNode);
                    // Only the last file is selected and opened for editing; earlier ones just
                    // stay under the folder.
                    if(i == dialog.FileNames.Length - 1)
                    {
                        this.treeView.SelectedNode.Expand();
                        this.treeView.SelectedNode = newNode;
                        newNode.BeginEdit();
                    }


                    // Only channel 0 is sent, converted to float, with the sample rate truncated
                    // to an int.
                    int ret = Device.AddFile(MainForm.Instance.DeviceHandle, newNode.FullPath, (int)newHeader.Waveform.SampleRate, newHeader.Waveform.Size,
                        Array.ConvertAll(newHeader.Waveform.Signal[0], x => (float)x));
                    // A return of 0 is success and 1 means the card is full; any other value is a
                    // failure.
                    if (ret == 1)
                    {
                        MessageBox.Show("SD card full", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Device.DeleteItem(MainForm.Instance.DeviceHandle, (int)DataType.FILE, newNode.FullPath);
                        newNode.Remove();
                    }
                    else if (ret != 0)
                    {
                        MessageBox.Show("Fail to add file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // For FileNameEmpty no DeleteItem is sent; in every failure case the node
                        // is removed.
                        if (ret != (int)FlashStatus.FileNameEmpty)
                        {
                            Device.DeleteItem(MainForm.Instance.DeviceHandle, (int)DataType.FILE, newNode.FullPath);
                        }
                        newNode.Remove();
                    }
                    i++;
                }

                // Refreshes the buttons and the detail view for whatever node is selected after
                // the loop.
                NodeSelected();
                Cursor.Current = Cursors.Default;
            }
            else
            {
                treeView.Focus();
            }
        }

        /// <summary>
        /// Deletes on the device first and touches the tree only when that succeeds, then selects
        /// the parent.
        /// </summary>
        private void DeleteNode()
        {
            if (this.treeView.SelectedNode == null)
            {
                MessageBox.Show("Select a folder or file", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.treeView.SelectedNode.Parent == null)
            {
                MessageBox.Show("Cannot delete the root node", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (MessageBox.Show("Delete this?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                CustomNodeData customNodeData = (CustomNodeData)this.treeView.SelectedNode.Tag;
                if (!Device.DeleteItem(MainForm.Instance.DeviceHandle, (int)customNodeData.Type, this.treeView.SelectedNode.FullPath))
                {
                    MessageBox.Show("Fail to delete", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                TreeNode parentNode = this.treeView.SelectedNode.Parent;
                this.treeView.SelectedNode.Remove();
                this.treeView.SelectedNode = parentNode; // 부모 노드 선택
                NodeSelected();
            }
        }

        /// <summary>
        /// Only starts the edit; validation and the device rename happen in onTreeAfterLabelEdit.
        /// </summary>
        private void RenameNode()
        {
            if (this.treeView.SelectedNode == null)
            {
                MessageBox.Show("Select a folder or file", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.treeView.SelectedNode.Parent == null)
            {
                MessageBox.Show("Cannot rename the root node", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            this.treeView.SelectedNode.BeginEdit();
        }

        /// <summary>
        /// Guards the start of any edit. The root never edits, and a name already longer than its
        /// type's limit (40 for folders, 36 for files) cannot be edited at all. The add buttons are
        /// turned off while editing; onTreeAfterLabelEdit restores them.
        /// </summary>
        private void onTreeBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                e.CancelEdit = true; // 루트 노드인 경우 편집 금지
            }
            else
            {
                addFolderMenu.Enabled = this.btnAddFolder.Enabled = false;
                addFileMenu.Enabled = this.btnAddFile.Enabled = false;

                preName = e.Node.Text;

                int maxNameLen = ((CustomNodeData)this.treeView.SelectedNode.Tag).Type == DataType.FOLDER ? MAX_FOLDER_NAME_LEN : MAX_FILE_NAME_LEN;

                if(e.Node.Text.Length > maxNameLen)
                {
                    MessageBox.Show(string.Format("Over {0} 40 characters", maxNameLen), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.CancelEdit = true;
                }
            }
        }

        /// <summary>
        /// Applies an edited name only after every check and the device rename pass, and setting
        /// CancelEdit keeps the old text. The checks run in order: empty, sibling clash, length,
        /// allowed characters.
        /// </summary>
        private void onTreeAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Runs first so that the buttons disabled in onTreeBeforeLabelEdit come back whatever
            // the outcome.
            EnableEditButton();

            // Label is null when the edit ends without a change, which is treated as a cancel; the
            // warning shows only if the node's text is itself empty.
            if (string.IsNullOrWhiteSpace(e.Label))
            {
                e.CancelEdit = true;
                if (this.treeView.SelectedNode.Text.Length == 0)
                {
                    MessageBox.Show("Node name cannot be empty", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            // 같은 레벨에 동일한 이름이 있는지 확인
            if (NodeExists(e.Node.Parent, e.Label))
            {
                // The check includes the node itself, so re-entering its current name in a
                // different case, e.g. WAVE to Wave, is reported as a clash.
                MessageBox.Show("Name exited", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.CancelEdit = true;
                return;
            }


            CustomNodeData customNodeData = (CustomNodeData)e.Node.Tag;
            int maxNameLen = customNodeData.Type == DataType.FOLDER ? MAX_FOLDER_NAME_LEN : MAX_FILE_NAME_LEN;

            // Example: a 37-character file name is refused while the same folder name would pass,
            // because files allow 36 characters and folders 40.
            if (e.Label.Length > maxNameLen)
            {
                MessageBox.Show(string.Format("Over {0} characters", maxNameLen), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.CancelEdit = true;
                return;
            }

            // 허용된 문자만 체크 (알파벳, 숫자, 공백 허용) - device 규격
            if (!Regex.IsMatch(e.Label, NAME_PATTERN))
            {
                MessageBox.Show("Invalid name", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                e.CancelEdit = true;
                return;
            }

            // The new path is built from the parent's FullPath, so only its last part changes; the
            // device receives both the old and the new full paths.
            string newPath = e.Node.Parent.FullPath + this.treeView.PathSeparator + e.Label;
            if (!Device.RenameItem(MainForm.Instance.DeviceHandle, (int)customNodeData.Type, e.Node.FullPath, newPath))
            {
                MessageBox.Show("Fail to rename", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.CancelEdit = true;
                return;
            }
            // The header follows the device's new name; the TreeView applies the label to the
            // node's text itself because CancelEdit stays false.
            customNodeData.NodeHeader.Name = e.Label;
        }

        /// <summary>
        /// Progress reports may arrive off the UI thread. They are re-posted with BeginInvoke
        /// through the same delegate, so the window work runs on the UI thread.
        /// </summary>
        private void FileProgressHandler(System.IntPtr handle, int totalLength, int percent)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(fileDataCb, new object[] { handle, totalLength, percent });
            }
            else
            {
                if (totalLength > SHOW_PROGRESS_BAR_LEN_MIN)
                {
                    if (fileDataProgressBar == null)
                    {
                        fileDataProgressBar = new FileDataProgressBar();
                        fileDataProgressBar.Show();
                        fileDataProgressBar.SetStartPosition(this.FindForm());
                    }

                    fileDataProgressBar.SetPercent(percent);
                    
                    // Closing and clearing the window at 100 lets the next large transfer open a
                    // fresh one.
                    if (percent == 100)
                    {
                        fileDataProgressBar.Close();
                        fileDataProgressBar = null;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless a node is selected and MainForm reports a connection. It stores the
        /// node's FullPath in Location and reads a file's samples from the device while channel 0
        /// is still null. It then raises SetDetail, except for a file whose read fails or whose
        /// size is 0.
        /// </summary>
        private void NodeSelected()
        {
            if (this.treeView.SelectedNode == null) return;
            if (MainForm.Instance == null) return;
            if (MainForm.Instance.Connected == false) return;

            EnableEditButton();

            CustomNodeData customNodeData = (CustomNodeData)this.treeView.SelectedNode.Tag;
            customNodeData.Location = this.treeView.SelectedNode.FullPath;

            if (customNodeData.NodeHeader.Waveform.GetChannel0 == null && customNodeData.Type == DataType.FILE)
            {
                Cursor.Current = Cursors.WaitCursor;
                int sampleRate = 0;
                int size = 0;
                float[] data = new float[0];
                // Passes fileDataCb so that large reads report progress through
                // FileProgressHandler.
                if (!Device.GetFileData(MainForm.Instance.DeviceHandle, this.treeView.SelectedNode.FullPath,
                    ref sampleRate, ref size, ref data, fileDataCb))
                {
                    MessageBox.Show("Fail to get file data", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Cursor.Current = Cursors.Default;
                    return;
                }

                customNodeData.NodeHeader.Waveform.SampleRate = sampleRate;
                customNodeData.NodeHeader.Waveform.Size = size;                
                customNodeData.NodeHeader.Waveform.UpdateSignalData(data);
                Cursor.Current = Cursors.Default;
            }

            if (customNodeData.Type == DataType.FILE)
            {
                // An empty file raises no SetDetail.
                if (customNodeData.NodeHeader.Waveform.Size == 0) return;
            }

            SetDetail?.Invoke(this, customNodeData);
        }

        private void onTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Keeps the selected icon the same as the normal one, so a selected folder still shows
            // the folder image.
            e.Node.SelectedImageIndex = e.Node.ImageIndex;
        }


        // 컨텍스트 메뉴에서 Rename 실행 시 호출
        private void RenameNode(object sender, EventArgs e)
        {
            RenameNode();
        }

        // 키보드 이벤트 처리
        private void onTreeKeyDown(object sender, KeyEventArgs e)
        {
            // Nothing here applies to the root or to an empty selection; in those cases the
            // TreeView's own key handling runs.
            if (this.treeView.SelectedNode == null || this.treeView.SelectedNode.Parent == null) return;

            if (e.KeyCode == Keys.F2)
            {
                this.treeView.SelectedNode.BeginEdit();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                DeleteNode();
            }

            //화살표 이동인 경우
            if (e.KeyCode == Keys.Down)
            {
                // Arrow moves are done here and marked handled so that NodeSelected runs for the
                // new node; NextVisibleNode skips the children of collapsed folders.
                if (this.treeView.SelectedNode.NextVisibleNode != null)
                {
                    this.treeView.SelectedNode = this.treeView.SelectedNode.NextVisibleNode;
                    NodeSelected();
                    e.Handled = true;
                }
            }

            if (e.KeyCode == Keys.Up)
            {
                if (this.treeView.SelectedNode.PrevVisibleNode != null)
                {
                    this.treeView.SelectedNode = this.treeView.SelectedNode.PrevVisibleNode;
                    NodeSelected();
                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// Any node may be double-clicked into editing; onTreeBeforeLabelEdit cancels the edit for
        /// the root.
        /// </summary>
        private void onTreeNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                e.Node.BeginEdit();
            }
        }

        private void onAddFolderClick(object sender, EventArgs e)
        {
            AddFolder();
        }

        private void onAddFileClick(object sender, EventArgs e)
        {
            AddFile();
        }

        private void onDeleteClick(object sender, EventArgs e)
        {
            DeleteNode();
        }

        // 드래그 시작
        private void onTreeItemDrag(object sender, ItemDragEventArgs e)
        {
            // The root cannot be dragged, and the source path is saved now, before the node moves.
            TreeNode sourceNode = (TreeNode)e.Item;
            if (sourceNode.Parent == null) return; // 루트 변경 불가

            this.prepath = sourceNode.FullPath;
            DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void onTreeDragEnter(object sender, DragEventArgs e)
        {
            // Every drag over the tree is shown as a move; the real checks happen on drop.
            e.Effect = DragDropEffects.Move;
        }

        // 드래그 드롭

        private void onTreeDragDrop(object sender, DragEventArgs e)
        {
            // Drop coordinates are screen-based, so they are converted to tree client coordinates
            // to find the node under the pointer.
            TreeNode sourceNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
            TreeNode targetNode = this.treeView.GetNodeAt(this.treeView.PointToClient(new Point(e.X, e.Y)));

            if (sourceNode == null || targetNode == null || sourceNode == targetNode) return;

            // 하위 노드 이동 방지
            if (IsChildNode(sourceNode, targetNode)) return;

            // A folder may go only under a node with at most 1 ancestor, and a file only under one
            // with at most 2. Example: dropping onto ROOT\A\B (2 ancestors) is refused for a
            // folder and accepted for a file.
            int targetParentCount = GetAllParentCount(targetNode);
            CustomNodeData customNodeData = (CustomNodeData)sourceNode.Tag;
            if ((customNodeData.Type == DataType.FOLDER && targetParentCount > MAX_LAYER - 2) || customNodeData.Type == DataType.FILE && targetParentCount > MAX_LAYER - 1)
            {
                MessageBox.Show("Only support 3 layers.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (targetNode.Nodes.Count + 1 > MAX_LAYER_ITEM)
            {
                MessageBox.Show(string.Format("Over {0} item", MAX_LAYER_ITEM), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Dropping onto a file does nothing and shows no message.
            if (targetNode != null && sourceNode != null && ((CustomNodeData)targetNode.Tag).Type == DataType.FOLDER) // 폴더에만 추가 가능
            {
                // A folder that already holds an item of this name keeps the node where it is.
                if (NodeExists(targetNode, sourceNode.Text))
                {
                    // Dropping a node onto its own parent finds the node itself, so the method
                    // returns quietly without a warning.
                    if (sourceNode.Parent != targetNode)
                    {
                        MessageBox.Show("Name exited", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return;
                }

                // The device path uses a backslash, not treeView.PathSeparator. The tree follows
                // only a move that the device made.
                if (!Device.MoveItem(MainForm.Instance.DeviceHandle, (int)customNodeData.Type, this.prepath, targetNode.FullPath + "\\" + sourceNode.Text))
                {
                    MessageBox.Show("Fail to move", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // 기존 노드 제거 후 새로운 위치에 추가
                sourceNode.Remove();
                // Remove followed by Add moves the node together with its whole subtree.
                targetNode.Nodes.Add(sourceNode);
                targetNode.Expand();
            }
        }

        // TreeView의 구조를 텍스트로 출력하는 함수
        void PrintNode(TreeNode node, StringBuilder sb, int level)
        {
            // Each level indents four more spaces, e.g. a child of the root prints as "    -
            // NAME".
            sb.AppendLine(new string(' ', level * 4) + "- " + node.Text);

            // 하위 노드가 있다면 재귀적으로 출력
            foreach (TreeNode child in node.Nodes)
            {
                PrintNode(child, sb, level + 1); // 깊이를 하나 늘림
            }
        }

        /// <summary>
        /// Writes the tree outline to standard output only; nothing is sent to the device or saved
        /// to disk.
        /// </summary>
        private void onSaveClick(object sender, EventArgs e)
        {
            // StringBuilder를 사용하여 텍스트 구성
            StringBuilder sb = new StringBuilder();

            // 루트 노드부터 재귀적으로 텍스트 생성
            foreach (TreeNode node in this.treeView.Nodes)
            {
                PrintNode(node, sb, 0);
            }

            Console.WriteLine(sb.ToString());
        }

        // device를 통해 받아온 fileSystem 로딩 시 호출
        private void onConnectedHandle(object sender, EventArgs e)
        {
            // Runs on every connection change. When connected, a missing SD card ends the
            // application; otherwise the device map is read and loaded. When disconnected, the
            // tree drops to the bare root. The add, delete and drop controls then follow the
            // connection state.
            bool connected = MainForm.Instance.Connected;
            if (connected)
            {
                if(!Device.SDCardExists(MainForm.Instance.DeviceHandle))
                {
                    MessageBox.Show("Confirm SD card connection. Need to restart system.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Application.Exit();
                    return;
                }

                byte[] data = null;
                int size = 0;
                // InitMap fills data and size by reference, and LoadFileSystem parses the first
                // size bytes of data.
                Device.InitMap(MainForm.Instance.DeviceHandle, ref data, ref size);

                // A map shorter than 4 bytes leaves the tree as it was; the buttons below are
                // enabled all the same.
                if(size >= 4 && data.Length >= 4)
                {
                    this.LoadFileSystem(data, size);
                    treeView.Focus();
                }
            }
            else
            {
                InitTreeView();
            }

            this.btnAddFile.Enabled = connected;
            this.btnAddFolder.Enabled = connected;
            this.btnDelete.Enabled = connected;
            this.treeView.AllowDrop = connected;
        }

        /// <summary>
        /// Standard designer disposal of the components container, which owns the image list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from the control's resource file; the AllowDrop value set here is
        /// overridden by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FileSystemList));
            this.treeView = new TreeView();
            this.btnAddFolder = new Button();
            this.btnDelete = new Button();
            this.btnAddFile = new Button();
            this.imageListTree = new ImageList(this.components);
            this.panelTop = new Panel();
            this.panelLeft = new Panel();
            this.panelRight = new Panel();
            this.panelButtom = new Panel();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.AllowDrop = true;
            this.treeView.LabelEdit = true;
            this.treeView.Name = "treeView";
            this.treeView.ShowRootLines = false;
            // 
            // btnAddFolder
            // 
            resources.ApplyResources(this.btnAddFolder, "btnAddFolder");
            this.btnAddFolder.Name = "btnAddFolder";
            this.btnAddFolder.UseVisualStyleBackColor = true;
            this.btnAddFolder.Click += new EventHandler(this.onAddFolderClick);
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.onDeleteClick);
            // 
            // btnAddFile
            // 
            resources.ApplyResources(this.btnAddFile, "btnAddFile");
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.UseVisualStyleBackColor = true;
            this.btnAddFile.Click += new EventHandler(this.onAddFileClick);
            // 
            // imageListTree
            // 
            this.imageListTree.ImageStream = ((ImageListStreamer)(resources.GetObject("imageListTree.ImageStream")));
            this.imageListTree.TransparentColor = Color.Transparent;
            this.imageListTree.Images.SetKeyName(0, "folder");
            this.imageListTree.Images.SetKeyName(1, "file");
            // 
            // panelTop
            // 
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.Controls.Add(this.btnAddFile);
            this.panelTop.Controls.Add(this.btnDelete);
            this.panelTop.Controls.Add(this.btnAddFolder);
            this.panelTop.Name = "panelTop";
            // 
            // panelLeft
            // 
            resources.ApplyResources(this.panelLeft, "panelLeft");
            this.panelLeft.Name = "panelLeft";
            // 
            // panelRight
            // 
            resources.ApplyResources(this.panelRight, "panelRight");
            this.panelRight.Name = "panelRight";
            // 
            // panelButtom
            // 
            resources.ApplyResources(this.panelButtom, "panelButtom");
            this.panelButtom.Name = "panelButtom";
            // 
            // FileSystemList
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.panelButtom);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.panelTop);
            this.Name = "FileSystemList";
            this.panelTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
