/*
 * Shows the logs held by a LogWorker in a grid, with a header bar holding a close button, Paging
 * and Filter menus, and a bottom strip with a Cancel button, a status label and a progress bar.
 * Other threads report through the public CrossThread methods and LogsLoadingProgressCallback.
 * These use Invoke when called off the UI thread, then run private Update methods that change
 * controls or the worker's BindedLogs list. Load wires the handlers once and binds the grid to
 * BindedLogs. Menu handlers forward to LogWorker methods, and the filter dialog hands back a
 * FilterCollection that is stored on the worker.
 */
using Log_DataNet2;
using Log_DataNet2.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Log_DataNet2.Control
{
    /// <summary>
    /// Declares IFormCrossThread. A view built with the parameterless constructor has no worker, so
    /// the handlers that call into _logWorker need the two-argument constructor.
    /// </summary>
    public class LogWorkerView : UserControl, IFormCrossThread
    {
        /// <summary>
        /// Bound to BindedLogs in Load. Users cannot add, delete or edit rows, and only one full
        /// row can be selected at a time.
        /// </summary>
        private System.Windows.Forms.DataGridView dtgTotaal;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsBtnCancel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// The status label and progress bar are written only by UpdateStatusText.
        /// </summary>
        private System.Windows.Forms.ToolStripLabel tslblStatus;
        private System.Windows.Forms.ToolStripProgressBar tspgbStatus;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label mnuTxtHeader;
        private System.Windows.Forms.Button mnuBtnClose;
        /// <summary>
        /// Its text and colour are set by UpdateLiveConnectionStatus, and it is visible only in
        /// Live mode.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem mnuBtnStatus;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mnuPageBack;
        private System.Windows.Forms.ToolStripMenuItem mnuPageForward;
        private System.Windows.Forms.ToolStripMenuItem mnuBtnSetFilter;
        private System.Windows.Forms.ToolStripMenuItem mnuBtnSetFilterIncoming;
        private System.Windows.Forms.ToolStripMenuItem mnuBtnSetFilterLoaded;

        /// <summary>
        /// InitializeComponent never assigns this, so the null check in Dispose leaves only
        /// base.Dispose to run.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each grid add sets this to true and ClearGrid resets it. EnableDisableSetFilterButtons
        /// reads it to decide whether to offer the Loaded Data filter.
        /// </summary>
        bool _hasLoadedSomething;
        /// <summary>
        /// Makes the body of Load run only once. It also gates CrossThreadChangeStatusText, so
        /// status updates that arrive before the first Load are dropped.
        /// </summary>
        private bool _userControlHasLoadedBefore = false;

        private LogWorker _logWorker;
        /// <summary>
        /// Set once a filter dialog returns OK. While it is false, CheckFilter replaces the
        /// worker's FilterCollection with a new one.
        /// </summary>
        private bool _filterActive;

        /// <summary>
        /// Raised by the close button, which passes the worker and true.
        /// </summary>
        public event LogWorkerViewCloseDelegate LogWorkerViewCloseEvent
        {
            add { _logWorkerViewCloseEvent += value; }
            remove { _logWorkerViewCloseEvent -= value; }
        }
        private LogWorkerViewCloseDelegate _logWorkerViewCloseEvent; //This is a delegate refering to the delegate: LogWorkerViewCloseDelegate

        private Point? _rightClickLocation; //Location of the last right click

        private string _header;

        /// <summary>
        /// Used without a worker. Load then wires the handlers but binds no data and sets no
        /// columns.
        /// </summary>
        public LogWorkerView()
        {
            Console.WriteLine("Test 1");
            InitializeComponent();
            this.Load += LogWorkerView_Load;
        }

        /// <summary>
        /// The worker must be stored before Load runs, because Load binds the grid to its
        /// BindedLogs.
        /// </summary>
        public LogWorkerView(String centralName, LogWorker lw)
        {
            Console.WriteLine("Test 2");
            InitializeComponent();
            this.Header = centralName;
            Console.WriteLine("Header:" + Header);
            _logWorker = lw;
            this.Load += LogWorkerView_Load;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is added to Controls first, so it is docked last and fills whatever space the
        /// top panel, the menu strip and the bottom tool strip leave. No event handlers are
        /// attached here; Load attaches them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogWorkerView));
            this.dtgTotaal = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsBtnCancel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tslblStatus = new System.Windows.Forms.ToolStripLabel();
            this.tspgbStatus = new System.Windows.Forms.ToolStripProgressBar();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPageBack = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPageForward = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBtnSetFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBtnSetFilterIncoming = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBtnSetFilterLoaded = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBtnStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mnuBtnClose = new System.Windows.Forms.Button();
            this.mnuTxtHeader = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dtgTotaal)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dtgTotaal
            // 
            this.dtgTotaal.AllowUserToAddRows = false;
            this.dtgTotaal.AllowUserToDeleteRows = false;
            this.dtgTotaal.AllowUserToOrderColumns = true;
            this.dtgTotaal.AllowUserToResizeRows = false;
            this.dtgTotaal.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dtgTotaal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtgTotaal.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dtgTotaal.Location = new System.Drawing.Point(0, 56);
            this.dtgTotaal.MultiSelect = false;
            this.dtgTotaal.Name = "dtgTotaal";
            this.dtgTotaal.RowHeadersVisible = false;
            this.dtgTotaal.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dtgTotaal.Size = new System.Drawing.Size(445, 250);
            this.dtgTotaal.TabIndex = 2;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsBtnCancel,
            this.toolStripSeparator2,
            this.tslblStatus,
            this.tspgbStatus});
            this.toolStrip1.Location = new System.Drawing.Point(0, 306);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(445, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsBtnCancel
            // 
            this.tsBtnCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsBtnCancel.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnCancel.Image")));
            this.tsBtnCancel.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.tsBtnCancel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsBtnCancel.ImageTransparentColor = System.Drawing.Color.White;
            this.tsBtnCancel.Name = "tsBtnCancel";
            this.tsBtnCancel.Size = new System.Drawing.Size(47, 22);
            this.tsBtnCancel.Text = "Cancel";
            this.tsBtnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tslblStatus
            // 
            this.tslblStatus.Name = "tslblStatus";
            this.tslblStatus.Size = new System.Drawing.Size(42, 22);
            this.tslblStatus.Text = "Status:";
            // 
            // tspgbStatus
            // 
            this.tspgbStatus.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tspgbStatus.Name = "tspgbStatus";
            this.tspgbStatus.Size = new System.Drawing.Size(200, 22);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.mnuBtnSetFilter,
            this.mnuBtnStatus});
            this.menuStrip1.Location = new System.Drawing.Point(0, 32);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(445, 24);
            this.menuStrip1.TabIndex = 6;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPageBack,
            this.mnuPageForward});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(56, 20);
            this.toolStripMenuItem1.Text = "Paging";
            // 
            // mnuPageBack
            // 
            this.mnuPageBack.Name = "mnuPageBack";
            this.mnuPageBack.Size = new System.Drawing.Size(133, 22);
            this.mnuPageBack.Text = "Go back";
            // 
            // mnuPageForward
            // 
            this.mnuPageForward.Name = "mnuPageForward";
            this.mnuPageForward.Size = new System.Drawing.Size(133, 22);
            this.mnuPageForward.Text = "Go forward";
            // 
            // mnuBtnSetFilter
            // 
            this.mnuBtnSetFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuBtnSetFilterIncoming,
            this.mnuBtnSetFilterLoaded});
            this.mnuBtnSetFilter.Name = "mnuBtnSetFilter";
            this.mnuBtnSetFilter.Size = new System.Drawing.Size(45, 20);
            this.mnuBtnSetFilter.Text = "Filter";
            // 
            // mnuBtnSetFilterIncoming
            // 
            this.mnuBtnSetFilterIncoming.Name = "mnuBtnSetFilterIncoming";
            this.mnuBtnSetFilterIncoming.Size = new System.Drawing.Size(152, 22);
            this.mnuBtnSetFilterIncoming.Text = "Incoming Data";
            this.mnuBtnSetFilterIncoming.ToolTipText = "Will filter data added after setting the filter.";
            // 
            // mnuBtnSetFilterLoaded
            // 
            this.mnuBtnSetFilterLoaded.Name = "mnuBtnSetFilterLoaded";
            this.mnuBtnSetFilterLoaded.Size = new System.Drawing.Size(152, 22);
            this.mnuBtnSetFilterLoaded.Text = "Loaded Data";
            this.mnuBtnSetFilterLoaded.ToolTipText = "Will filter data that is loaded.\r\nThis option is only available when there is no incoming data.";
            // 
            // mnuBtnStatus
            // 
            this.mnuBtnStatus.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.mnuBtnStatus.Enabled = false;
            this.mnuBtnStatus.Name = "mnuBtnStatus";
            this.mnuBtnStatus.Size = new System.Drawing.Size(95, 20);
            this.mnuBtnStatus.Text = "Online/Offline";
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.mnuBtnClose);
            this.panel1.Controls.Add(this.mnuTxtHeader);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.MinimumSize = new System.Drawing.Size(32, 32);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(445, 32);
            this.panel1.TabIndex = 7;
            // 
            // mnuBtnClose
            // 
            this.mnuBtnClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mnuBtnClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.mnuBtnClose.FlatAppearance.BorderSize = 0;
            this.mnuBtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.mnuBtnClose.Location = new System.Drawing.Point(413, 0);
            this.mnuBtnClose.Margin = new System.Windows.Forms.Padding(0);
            this.mnuBtnClose.MaximumSize = new System.Drawing.Size(32, 32);
            this.mnuBtnClose.MinimumSize = new System.Drawing.Size(32, 32);
            this.mnuBtnClose.Name = "mnuBtnClose";
            this.mnuBtnClose.Size = new System.Drawing.Size(32, 32);
            this.mnuBtnClose.TabIndex = 1;
            this.mnuBtnClose.UseVisualStyleBackColor = true;
            // 
            // mnuTxtHeader
            // 
            this.mnuTxtHeader.AutoSize = true;
            this.mnuTxtHeader.Dock = System.Windows.Forms.DockStyle.Left;
            this.mnuTxtHeader.Location = new System.Drawing.Point(0, 0);
            this.mnuTxtHeader.Margin = new System.Windows.Forms.Padding(3);
            this.mnuTxtHeader.MaximumSize = new System.Drawing.Size(0, 32);
            this.mnuTxtHeader.MinimumSize = new System.Drawing.Size(0, 32);
            this.mnuTxtHeader.Name = "mnuTxtHeader";
            this.mnuTxtHeader.Size = new System.Drawing.Size(42, 32);
            this.mnuTxtHeader.TabIndex = 0;
            this.mnuTxtHeader.Text = "Header";
            this.mnuTxtHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LogWorkerView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dtgTotaal);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.panel1);
            this.Name = "LogWorkerView";
            this.Size = new System.Drawing.Size(445, 331);
            ((System.ComponentModel.ISupportInitialize)(this.dtgTotaal)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        private void LogWorkerView_Load(object sender, EventArgs e)
        {
            // Without this early return, a second Load would subscribe every handler again, and
            // each click would then run its action twice.
            if (_userControlHasLoadedBefore)
                return;

            if (_logWorker != null && _logWorker.BindedLogs != null)
                Console.WriteLine("Load: " + _logWorker.BindedLogs.Count);
            else
                Console.WriteLine("Load: null");

            this.mnuBtnClose.Image = Resources.img_Close;
            this.mnuBtnClose.Click += new EventHandler(this.mnuBtnClose_Click);

            this.mnuTxtHeader.Text = this.Header;

            // Fills the parent, whatever size the designer gave.
            this.Dock = DockStyle.Fill;

            this.mnuPageBack.Click += mnuPageBack_Click;
            this.mnuPageForward.Click += mnuPageForward_Click;

            // Recomputes which filter items are enabled every time the Filter menu opens, so they
            // follow the worker's current thread state.
            this.mnuBtnSetFilter.DropDownOpening += mnuBtnSetFilter_DropDownOpening;
            this.mnuBtnSetFilterLoaded.Click += mnuBtnSetFilterLoaded_Click;
            this.mnuBtnSetFilterIncoming.Click += mnuBtnSetFilterIncoming_Click;

            this.tsBtnCancel.Click += tsBtnCancel_Click;

            // Columns are generated from Log's public properties, so the indexes used below follow
            // that property order.
            this.dtgTotaal.AutoGenerateColumns = true;
            this.dtgTotaal.MouseClick += new MouseEventHandler(Datagrid_MouseClick);
            this.dtgTotaal.CellMouseClick += new DataGridViewCellMouseEventHandler(dtgTotaal_CellMouseClick);

            if (_logWorker != null)
            {
                // Creates an empty list when the worker has none, so the grid has a source and
                // UpdateGridWithLog can add to it.
                if (_logWorker.BindedLogs == null)
                    _logWorker.BindedLogs = new BindingList<Log>();

                dtgTotaal.DataSource = _logWorker.BindedLogs;
                dtgTotaal.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

                // At least nine columns must have been generated, or these indexes throw. The
                // first column is hidden. The visible weights add up to 100, so in Fill mode
                // column 3 gets 35 of 100 parts, roughly a third of the width.
                dtgTotaal.Columns[0].Visible = false;
                dtgTotaal.Columns[1].FillWeight = 10;
                dtgTotaal.Columns[2].FillWeight = 05;
                dtgTotaal.Columns[3].FillWeight = 35;
                dtgTotaal.Columns[4].FillWeight = 10;
                dtgTotaal.Columns[5].FillWeight = 10;
                dtgTotaal.Columns[6].FillWeight = 10;
                dtgTotaal.Columns[7].FillWeight = 10;
                dtgTotaal.Columns[8].FillWeight = 10;
            }
            _userControlHasLoadedBefore = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends the whole process with exit code 2, not just one form.
            System.Environment.Exit(2);
        }

        /*************************************/
        /* **    E V E N T S              */
        /*************************************/
        private void mnuBtnClose_Click(object sender, EventArgs e)
        {
            // This throws if nobody has subscribed to LogWorkerViewCloseEvent, because its delegate
            // is null until a handler is added.
            _logWorkerViewCloseEvent(_logWorker, true);
        }

        private void mnuBtnSetFilter_DropDownOpening(object sender, EventArgs e)
        {
            EnableDisableSetFilterButtons();
        }

        private void mnuBtnSetFilter_Click(object sender, EventArgs e)
        {
            EnableDisableSetFilterButtons();
        }

        /// <summary>
        /// Both filter items open the same dialog. They differ only in when
        /// EnableDisableSetFilterButtons enables them.
        /// </summary>
        private void mnuBtnSetFilterIncoming_Click(object sender, EventArgs e)
        {
            ShowFilterForm();
        }

        private void mnuBtnSetFilterLoaded_Click(object sender, EventArgs e)
        {
            ShowFilterForm();
        }

        private void mnuPageBack_Click(object sender, EventArgs e)
        {
            _logWorker.StepBackward();
        }

        private void mnuPageForward_Click(object sender, EventArgs e)
        {
            _logWorker.StepForward();
        }

        /// <summary>
        /// Stops the live download when its thread is active; otherwise restarts it.
        /// </summary>
        private void mnuBtnStatus_Click(object sender, EventArgs e)
        {
            if (_logWorker.ThreadLiveActive == true)
            {
                this._logWorker.StopDownloadLive();
            }
            else
            {
                this._logWorker.RestartDownloadLive();
            }
        }

        private void mnuBtnStatus_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void mnuBtnStatus_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Stops only the central download, not the live, file or directory loads.
        /// </summary>
        private void tsBtnCancel_Click(object sender, EventArgs e)
        {
            _logWorker.StopDownloadCentral();
        }

        /// <summary>
        /// On a right-click over a data row, selects that row and shows its log line as the only
        /// item of a context menu.
        /// </summary>
        private void dtgTotaal_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DataGridView dtg = sender as DataGridView;
                int row = e.RowIndex;
                
                // RowIndex is -1 for the column header, so header clicks are ignored.
                if (row > -1 && row < dtg.Rows.Count)
                {
                    DataGridViewRow dgvr = dtg.Rows[row];
                    if (dgvr != null && dgvr.DataBoundItem != null)
                    {
                        dgvr.Selected = true;
                        Log l = dgvr.DataBoundItem as Log;
                        Console.WriteLine(l.GetLogLine());

                        System.Windows.Forms.ContextMenu cmstrip = new System.Windows.Forms.ContextMenu(
                        new System.Windows.Forms.MenuItem[] { new System.Windows.Forms.MenuItem(l.GetLogLine()) });

                            // The menu shows where this click was, from the cell's place in the
                            // grid. Show returns once the menu has closed, so it is disposed then.
                            Rectangle cell = dtg.GetCellDisplayRectangle(e.ColumnIndex, row, false);
                            cmstrip.Show(dtg, new Point(cell.X + e.X, cell.Y + e.Y));
                            cmstrip.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Any button other than the right one sets the stored location back to null.
        /// </summary>
        private void Datagrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Stores the position of the last right click. A left click clears it.
                _rightClickLocation = e.Location;
            }
            else
            {
                _rightClickLocation = null;
            }
        }

        private void dtg_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Hides or shows the top panel, which holds both the title and the close button.
        /// </summary>
        public void ShowHeader(bool mustShow)
        {
            this.panel1.Visible = mustShow;
        }

        /******************************/
        /* **     PROPERTIES         **/
        /******************************/
        public string Header
        {
            get { return _header; }
            set
            {
                this._header = value;
                // LogWorker sets the header from its loading threads.
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(() => this.mnuTxtHeader.Text = value));
                else
                    this.mnuTxtHeader.Text = value;
            }
        }

        /***************************************/
        /* ***   Cross Thread Calls            */
        /***************************************/
        public void CrossThreadChangeLiveConnection(Boolean isConnected)
        {
            // Passes the text "Online" or "Offline". UpdateLiveConnectionStatus both displays that
            // text and compares it to choose a colour.
            if (InvokeRequired && isConnected == true)
            {
                var d = new UpdateStatusLiveConnectionDelegate(UpdateLiveConnectionStatus);
                this.Invoke(d, new object[] {"Online"});
            }
            else if (InvokeRequired && isConnected == false)
            {
                var d = new UpdateStatusLiveConnectionDelegate(UpdateLiveConnectionStatus);
                this.Invoke(d, new object[] { "Offline" });
            }
            else if (!InvokeRequired && isConnected == true)
                UpdateLiveConnectionStatus("Online");

            else if (!InvokeRequired && isConnected == false)
                UpdateLiveConnectionStatus("Offline");
        }

        /// <summary>
        /// Progress defaults to 0, so a call with only a status text also resets the bar.
        /// </summary>
        public void CrossThreadChangeStatusText(string status, int progress = 0)
        {
            if (_userControlHasLoadedBefore)
            {
                if (this.InvokeRequired)
                    this.Invoke(new UpdateStatusTextDelegate(UpdateStatusText), new object[] { status, progress });
                else
                    UpdateStatusText(status, progress);
            }
        }

        /// <summary>
        /// Invoke waits until the UI thread has cleared the grid, so the list is empty when this
        /// returns.
        /// </summary>
        public void CrossThreadClearDatagrid()
        {
            if (this.InvokeRequired)
                this.Invoke(new ClearDatagridDelegate(ClearGrid));
            else
                ClearGrid();
        }


        /// <summary>
        /// Appends each log in order, with one Invoke per log.
        /// </summary>
        public void CrossThreadAddList(List<Log> logs)
        {
            foreach(Log l in logs)
                CrossThreadAddLog(l, true);
        }

        /// <summary>
        /// isToAdd true appends the log; false inserts it at the top. Invoke blocks until the UI
        /// thread has added it, and Sleep(0) then gives up the rest of the time slice.
        /// </summary>
        public void CrossThreadAddLog(Log log, Boolean isToAdd = false)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateGridWithLogDelegate(UpdateGridWithLog), log, isToAdd);
                System.Threading.Thread.Sleep(0);
            }
            else
                UpdateGridWithLog(log, isToAdd);
        }

        public void CrossThreadUpdateGUI(LogWorker.LoadType? type)
        {
            // A null type changes nothing.
            if (type != null)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new UpdateGUIWithTypeDelegate(UpdateGUIWithType), type.Value);    
                }
                else
                    UpdateGUIWithType(type.Value);
            }
        }

        /************************************/
        /* ***    PRIVATE METHODS         ***/
        /************************************/
        private void UpdateLiveConnectionStatus(string status)
        {
            // Any text other than exactly "Online" turns the item red.
            if (status == "Online")
            {
                this.mnuBtnStatus.BackColor = Color.LightGreen;
            }
            else
            {
                this.mnuBtnStatus.BackColor = Color.Red;
            }

            mnuBtnStatus.Text = status;
        }

        private void UpdateStatusText(string status, int progress = 0)
        {
            // An empty status leaves the label as it is. The listing-failure message does not
            // overwrite the stopped-loading message.
            if (status != "")
                if (!(status == "Failed to get list of log files." && tslblStatus.Text == "Status: Loading from central has stopped"))
                    tslblStatus.Text = String.Format("Status: {0}", status);

            // A progress of -1 leaves the bar untouched, and values over 100 are clamped. For
            // example, ("", 130) keeps the label and sets the bar to 100.
            if (progress != -1)
            {
                if (progress > 100)
                    progress = 100;
                tspgbStatus.Value = progress;
            }
        }

        /// <summary>
        /// BindedLogs is the grid's DataSource, so a change shows at once. That is why this must
        /// run on the UI thread, via CrossThreadAddLog.
        /// </summary>
        private void UpdateGridWithLog(Log log, Boolean isToAdd)
        {
            if (isToAdd)
                _logWorker.BindedLogs.Add(log);
            else
                _logWorker.BindedLogs.Insert(0, log);

            _hasLoadedSomething = true;
        }

        /************************/
        /*   LOADING CALLBACK   */
        /************************/
        
        private void UpdateGUIWithType(LogWorker.LoadType type)
        {
            // Live mode disables Paging, hides the bottom strip and the close button, and shows
            // the status item disabled. Central, File and Directory all set the same state.
            switch(type)
            {
                case LogWorker.LoadType.Live:
                    this.toolStripMenuItem1.Enabled = false;
                    this.toolStrip1.Visible = false;
                    this.mnuBtnClose.Visible = false;
                    this.mnuBtnStatus.Visible = true;
                    this.mnuBtnStatus.Enabled = false;
                    break;

                case LogWorker.LoadType.Central:
                    this.toolStripMenuItem1.Enabled = true;
                    this.toolStrip1.Visible = true;
                    this.mnuBtnClose.Visible = true;
                    this.mnuBtnStatus.Visible = false;
                    this.mnuBtnStatus.Enabled = false;
                    break;

                case LogWorker.LoadType.File:
                    this.toolStripMenuItem1.Enabled = true;
                    this.toolStrip1.Visible = true;
                    this.mnuBtnClose.Visible = true;
                    this.mnuBtnStatus.Visible = false;
                    this.mnuBtnStatus.Enabled = false;
                    break;

                case LogWorker.LoadType.Directory:
                    this.toolStripMenuItem1.Enabled = true;
                    this.toolStrip1.Visible = true;
                    this.mnuBtnClose.Visible = true;
                    this.mnuBtnStatus.Visible = false;
                    this.mnuBtnStatus.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// The key is the status text and the value is the progress percentage.
        /// </summary>
        public void LogsLoadingProgressCallback(KeyValuePair<string, int> progress)
        {
            CrossThreadChangeStatusText(progress.Key, progress.Value);
        }
        
        /*FILTER*/
        private void CheckFilter()
        {
            if (_filterActive == false)
            {
                _logWorker.FilterCollection = new FilterCollection();
            }
        }

        private void ShowFilterForm()
        {
            // The dialog is given the worker's DoipTable and its current filters.
            FilterForm f = new FilterForm(_logWorker.DoipTable, _logWorker.FilterCollection);
            DialogResult dr = f.ShowDialog(this);

            // Only OK stores the dialog's FilterColl on the worker. Abort or any other result
            // leaves the worker's filters unchanged.
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                _filterActive = true;
                _logWorker.FilterCollection = f.FilterColl;
            }
            else if (dr == System.Windows.Forms.DialogResult.Abort)
            {
                Console.WriteLine("aborted");
            }
            // A modal form is not disposed when it closes.
            f.Dispose();
        }

        private void ResetAll()
        {
            // Calls the worker's StopAll before emptying the grid.
            StopThreads();
            ClearGrid();
        }

        
        private void EnableDisableSetFilterButtons()
        {
            //in live data
            if (_logWorker.ThreadLiveActive || _logWorker.ThreadDownloadActive || _logWorker.ThreadDirectoryActive || _logWorker.ThreadFilesActive)
            {
                mnuBtnSetFilterIncoming.Enabled = true;
                mnuBtnSetFilterLoaded.Enabled = false;
            }
            else if (_hasLoadedSomething)
            {
                mnuBtnSetFilterIncoming.Enabled = false;
                mnuBtnSetFilterLoaded.Enabled = true;
            }
            else if (!_hasLoadedSomething)
            {
                mnuBtnSetFilterIncoming.Enabled = false;
                mnuBtnSetFilterLoaded.Enabled = false;
            }
        }

        /******************/
        /* **  CLEANUP  ***/
        /******************/
        private void StopThreads()
        {
            _logWorker.StopAll();
        }

        private void ClearGrid()
        {
            _hasLoadedSomething = false;
                // Clearing the bound list also empties the grid.
                _logWorker.BindedLogs.Clear();

                // Forces a collection and then blocks the caller until pending finalizers have
                // run.
                GC.Collect();
                GC.WaitForPendingFinalizers();
        }
    }
}
