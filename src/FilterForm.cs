/*
 * Shows a FilterCollection's values in a checkbox and two date pickers, and on OK builds a new
 * FilterCollection from them. The form closes with DialogResult.OK only when the check passes, so
 * FilterColl is set only by a valid OK and otherwise keeps its earlier value, which is null unless
 * the setter was used.
 */
using System;
using System.Windows.Forms;
using be.teletask.nbtfile.doip;

namespace Log_DataNet2
{
    /// <summary>
    /// Lets the user set the date filter; after OK, FilterColl holds the chosen values.
    /// </summary>
    public class FilterForm : Form
    {
        private System.Windows.Forms.CheckBox chkDateFilter;
        private System.Windows.Forms.Label lblFrom;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.Label lblUntil;
        private System.Windows.Forms.DateTimePicker dtpUntil;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        private FilterCollection _filterColl;

        public FilterForm(DoipTable doip, FilterCollection filter)
        {
            InitializeComponent();
            // The controls start from the given filter, and that object itself is never written
            // here.
            this.chkDateFilter.Checked = filter.IsDateFilterActive;
            this.dtpFrom.Value = filter.DateFrom;
            this.dtpUntil.Value = filter.DateUntil;
            // InitializeComponent gives btnOk no DialogResult, so OK can close the form only
            // through this handler.
            this.btnOk.Click += btnOk_Click;
        }

        public FilterCollection FilterColl
        {
            get
            {
                return _filterColl;
            }
            set
            {
                _filterColl = value;
            }
        }

        private void InitializeComponent()
        {
            this.chkDateFilter = new System.Windows.Forms.CheckBox();
            this.lblFrom = new System.Windows.Forms.Label();
            this.dtpFrom = new System.Windows.Forms.DateTimePicker();
            this.lblUntil = new System.Windows.Forms.Label();
            this.dtpUntil = new System.Windows.Forms.DateTimePicker();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkDateFilter
            // 
            this.chkDateFilter.AutoSize = true;
            this.chkDateFilter.Location = new System.Drawing.Point(12, 12);
            this.chkDateFilter.Name = "chkDateFilter";
            this.chkDateFilter.Size = new System.Drawing.Size(100, 17);
            this.chkDateFilter.TabIndex = 0;
            this.chkDateFilter.Text = "Filter op datum";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(12, 42);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(26, 13);
            this.lblFrom.Text = "Van";
            // 
            // dtpFrom
            // 
            this.dtpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpFrom.Location = new System.Drawing.Point(60, 38);
            this.dtpFrom.Name = "dtpFrom";
            this.dtpFrom.Size = new System.Drawing.Size(120, 20);
            this.dtpFrom.TabIndex = 1;
            // 
            // lblUntil
            // 
            this.lblUntil.AutoSize = true;
            this.lblUntil.Location = new System.Drawing.Point(12, 72);
            this.lblUntil.Name = "lblUntil";
            this.lblUntil.Size = new System.Drawing.Size(23, 13);
            this.lblUntil.Text = "Tot";
            // 
            // dtpUntil
            // 
            this.dtpUntil.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpUntil.Location = new System.Drawing.Point(60, 68);
            this.dtpUntil.Name = "dtpUntil";
            this.dtpUntil.Size = new System.Drawing.Size(120, 20);
            this.dtpUntil.TabIndex = 2;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(24, 104);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(105, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Annuleren";
            // 
            // FilterForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(204, 141);
            this.Controls.Add(this.chkDateFilter);
            this.Controls.Add(this.lblFrom);
            this.Controls.Add(this.dtpFrom);
            this.Controls.Add(this.lblUntil);
            this.Controls.Add(this.dtpUntil);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A date filter whose start lies after its end is refused, and the form stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Only calendar days are compared: From 5 March 14:00 with Until 5 March 09:00
                // passes, but From 6 March with Until 5 March is refused.
                if (chkDateFilter.Checked && dtpFrom.Value.Date > dtpUntil.Value.Date)
                    throw new DateTimeException("De begindatum ligt na de einddatum.");
                _filterColl = new FilterCollection();
                _filterColl.IsDateFilterActive = chkDateFilter.Checked;
                // The time of day is stored as well, but IsLogValidToFilterCollection compares
                // only .Date, so it has no effect.
                _filterColl.DateFrom = dtpFrom.Value;
                _filterColl.DateUntil = dtpUntil.Value;
                this.DialogResult = DialogResult.OK;
            }
            catch (DateTimeException ex)
            {
                MessageBox.Show(ex.ErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
