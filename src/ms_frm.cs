/*
 * Edits a four-column table of specification rows in a fixed-size dialog and keeps it in ms_cfg.db
 * in the application's startup folder. On Load the grid is filled from that file, one line per
 * row, and OK writes the whole grid back to it. OK first checks that no two rows share a
 * first-column value and that no cell is empty. Both the read and the write use gb2312 text with a
 * backquote after each cell. The two static registry helpers work on values under
 * HKEY_CURRENT_USER\SOFTWARE\CPCAD and share no state with the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace cz_option
{
  public class ms_frm : System.Windows.Forms.Form
  {
    private DataGridView dgv1;
    private Button btAdd;
    private Button btDel;
    private Button OK;
    private Button Cancel;
    private DataGridViewTextBoxColumn colSpec;
    private DataGridViewTextBoxColumn colDiameter;
    private DataGridViewTextBoxColumn colTension;
    private DataGridViewTextBoxColumn colShear;
    private string sMSFile = Application.StartupPath + "\\ms_cfg.db";
    private System.ComponentModel.IContainer components = null;

    public ms_frm()
    {
      this.InitializeComponent();
    }

    private double atof(string text)
    {
      if (text == "")
        return 0.0;
      double value = 0.0;
      try
      {
        value = double.Parse(text);
      }
      catch
      {
      }
      return value;
    }

    private void ms_frm_Load(object sender, EventArgs e)
    {
      StreamReader streamReader = new StreamReader(this.sMSFile, Encoding.GetEncoding("gb2312"));
      try
      {
        string line = streamReader.ReadLine();
        int row = 0;
        while (line != null)
        {
          // Cells split on the backquote that the save writes after each cell, so a space stays
          // inside its cell; RemoveEmptyEntries drops the empty piece after the trailing backquote.
          string[] cells = line.Split(new string[1]
          {
            "`"
          }, StringSplitOptions.RemoveEmptyEntries);
          // Blank lines add no row, and row counts only added rows, so it always points at the
          // grid row just added.
          if (cells.Length > 0 && !string.IsNullOrEmpty(cells[0]))
          {
            this.dgv1.Rows.Add();
            // Pieces fill columns from left to right, so "M8`8`10`5`" fills all four cells. A line
            // with fewer pieces leaves the later cells empty, and OK then refuses to save until
            // they are filled.
            for (int col = 0;
            col < cells.Length;
            ++col)
              this.dgv1[col, row].Value = cells[col];
            ++row;
          }
          line = streamReader.ReadLine();
        }
        // With EditOnEnter the grid may begin editing the first cell at the first Rows.Add(),
        // before its value is set; refresh the editor so that it shows the loaded value.
        this.dgv1.RefreshEdit();
      }
      finally
      {
        streamReader.Close();
      }
    }

    /// <summary>
    /// Returns the value's string form, or an empty string when the key or value is absent. Any
    /// exception, including a null key when CPCAD does not exist, is caught and also gives an empty
    /// string.
    /// </summary>
    public static string read_reg(string sName)
    {
      string value = "";
      try
      {
        RegistryKey subKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\CPCAD", true);
        if (subKey.GetValue(sName) != null)
          value = subKey.GetValue(sName).ToString();
        subKey.Close();
      }
      catch
      {
      }
      return value;
    }

    /// <summary>
    /// CreateSubKey opens CPCAD or creates it under SOFTWARE, and sVal is stored as a string value.
    /// Any failure is swallowed, so the caller cannot tell whether the write happened.
    /// </summary>
    public static void status_to_reg(string sName, string sVal)
    {
      try
      {
        RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
        RegistryKey registryKey = softwareKey.CreateSubKey("CPCAD");
        softwareKey.Close();
        if (registryKey == null)
          return;
        registryKey.SetValue(sName, sVal);
        registryKey.Close();
      }
      catch
      {
      }
    }

    private void btDel_Click(object sender, EventArgs e)
    {
      try
      {
        if (MessageBox.Show("确定要删除吗?", "警告", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
          return;
        // With no current cell, CurrentCell is null, and the resulting exception shows the failure
        // message in the catch.
        this.dgv1.Rows.RemoveAt(this.dgv1.CurrentCell.RowIndex);
      }
      catch
      {
        MessageBox.Show("删除失败！", "警告");
      }
    }

    private void OK_Click(object sender, EventArgs e)
    {
      // First-column values are compared as exact strings, so "M8" and "M8 " count as different. A
      // null cell converts to "", so two fresh blank rows are reported as duplicates before the
      // empty-cell check runs.
      List<string> sizes = new List<string>();
      for (int row = 0; row < this.dgv1.RowCount; ++row)
      {
        string size = Convert.ToString(this.dgv1[0, row].Value);
        if (sizes.IndexOf(size) >= 0)
        {
          MessageBox.Show("存在两个相同的规格，请修改!", "警告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          return;
        }
        sizes.Add(size);
      }
      for (int row = 0; row < this.dgv1.RowCount; ++row)
      {
        for (int col = 0; col < this.dgv1.ColumnCount; ++col)
        {
          if (Convert.ToString(this.dgv1[col, row].Value) == "")
          {
            MessageBox.Show("表格内容不能为空！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
          }
        }
      }
      // Both checks return before this point, so a rejected table leaves the file untouched.
      // Passing false overwrites the file rather than appending to it.
      StreamWriter streamWriter = new StreamWriter(this.sMSFile, false, Encoding.GetEncoding("gb2312"));
      for (int row = 0; row < this.dgv1.RowCount; ++row)
      {
        string line = "";
        for (int col = 0; col < this.dgv1.ColumnCount; ++col)
          line = line + Convert.ToString(this.dgv1[col, row].Value) + "`";
        streamWriter.WriteLine(line);
      }
      streamWriter.Close();
      // This DialogResult lets a ShowDialog caller see that the table was saved. The Cancel
      // button's own DialogResult makes a cancelled dialog return Cancel.
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    private void Cancel_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void btAdd_Click(object sender, EventArgs e)
    {
      this.dgv1.Rows.Add();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The AddRange order of the columns decides which cell each file piece lands in and the order
    /// cells are written. Reordering the columns therefore changes the meaning of existing files.
    /// </summary>
    private void InitializeComponent()
    {
      DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
      DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
      this.dgv1 = new DataGridView();
      this.btAdd = new Button();
      this.btDel = new Button();
      this.OK = new Button();
      this.Cancel = new Button();
      this.colSpec = new DataGridViewTextBoxColumn();
      this.colDiameter = new DataGridViewTextBoxColumn();
      this.colTension = new DataGridViewTextBoxColumn();
      this.colShear = new DataGridViewTextBoxColumn();
      ((ISupportInitialize) this.dgv1).BeginInit();
      this.SuspendLayout();
      this.dgv1.AllowUserToAddRows = false;
      this.dgv1.AllowUserToDeleteRows = false;
      this.dgv1.AllowUserToResizeRows = false;
      this.dgv1.BackgroundColor = Color.AliceBlue;
      dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = Color.DarkGray;
      dataGridViewCellStyle1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
      this.dgv1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.dgv1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgv1.Columns.AddRange(new DataGridViewColumn[] {
        this.colSpec,
        this.colDiameter,
        this.colTension,
        this.colShear
      });
      dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = Color.White;
      dataGridViewCellStyle2.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
      dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
      this.dgv1.DefaultCellStyle = dataGridViewCellStyle2;
      this.dgv1.EditMode = DataGridViewEditMode.EditOnEnter;
      this.dgv1.Location = new Point(12, 12);
      this.dgv1.Name = "dgv1";
      this.dgv1.RowHeadersVisible = false;
      this.dgv1.RowTemplate.Height = 23;
      this.dgv1.SelectionMode = DataGridViewSelectionMode.CellSelect;
      this.dgv1.Size = new Size(362, 183);
      this.dgv1.TabIndex = 46;
      this.btAdd.Location = new Point(67, 209);
      this.btAdd.Name = "btAdd";
      this.btAdd.Size = new Size(55, 23);
      this.btAdd.TabIndex = 50;
      this.btAdd.Text = "增 加";
      this.btAdd.UseVisualStyleBackColor = true;
      this.btAdd.Click += new EventHandler(this.btAdd_Click);
      this.btDel.Location = new Point(133, 209);
      this.btDel.Name = "btDel";
      this.btDel.Size = new Size(55, 23);
      this.btDel.TabIndex = 49;
      this.btDel.Text = "删 除";
      this.btDel.UseVisualStyleBackColor = true;
      this.btDel.Click += new EventHandler(this.btDel_Click);
      this.OK.Location = new Point(199, 209);
      this.OK.Name = "OK";
      this.OK.Size = new Size(55, 23);
      this.OK.TabIndex = 47;
      this.OK.Text = "确 定";
      this.OK.UseVisualStyleBackColor = true;
      this.OK.Click += new EventHandler(this.OK_Click);
      this.Cancel.DialogResult = DialogResult.Cancel;
      this.Cancel.Location = new Point(265, 209);
      this.Cancel.Name = "Cancel";
      this.Cancel.Size = new Size(55, 23);
      this.Cancel.TabIndex = 48;
      this.Cancel.Text = "取 消";
      this.Cancel.UseVisualStyleBackColor = true;
      this.Cancel.Click += new EventHandler(this.Cancel_Click);
      this.colSpec.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      this.colSpec.HeaderText = "规格";
      this.colSpec.Name = "colSpec";
      this.colSpec.Resizable = DataGridViewTriState.True;
      this.colDiameter.HeaderText = "截面直径(mm)";
      this.colDiameter.Name = "colDiameter";
      this.colDiameter.Width = 90;
      this.colTension.HeaderText = "拉力允许值(kN)";
      this.colTension.Name = "colTension";
      this.colTension.Width = 90;
      this.colShear.HeaderText = "剪力允许值(kN)";
      this.colShear.Name = "colShear";
      this.colShear.Width = 90;
      this.AutoScaleDimensions = new SizeF(6f, 12f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(385, 243);
      this.Controls.Add(this.dgv1);
      this.Controls.Add(this.btAdd);
      this.Controls.Add(this.btDel);
      this.Controls.Add(this.OK);
      this.Controls.Add(this.Cancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ms_frm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "膨胀螺栓";
      this.TopMost = true;
      this.Load += new EventHandler(this.ms_frm_Load);
      ((ISupportInitialize) this.dgv1).EndInit();
      this.ResumeLayout(false);
    }
  }
}
