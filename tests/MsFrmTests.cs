/*
 * Drives the ms_frm dialog end to end against a temporary gb2312 data file. The tests check how
 * file lines become grid rows, and how the add, delete, OK and Cancel buttons change the rows and
 * the file. Each test goes through Open, which writes the file, points the form at it, runs the
 * test body from the Shown handler and uses a timer to answer and record message boxes. The fields
 * said, answer and stayedOpen carry that state from Open to the assertions, and Dispose removes
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using cz_option;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cz_option.Tests
{
  public class MsFrmTests : IDisposable
  {
    /// <summary>
    /// The fixture is written and the saved bytes are compared with this same encoding, so a save
    /// in any other encoding fails those checks.
    /// </summary>
    private static readonly Encoding gb2312 = Encoding.GetEncoding("gb2312");
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temp file.
    /// </summary>
    private readonly string sFile = Path.GetTempFileName();
    /// <summary>
    /// Holds one entry per message box, in the order the timer found them.
    /// </summary>
    private readonly List<string> said = new List<string>();
    private DialogResult answer = DialogResult.Yes;
    /// <summary>
    /// Set when the test body returns with the form still open, as after a refused OK.
    /// </summary>
    private bool stayedOpen;

    public void Dispose()
    {
      File.Delete(this.sFile);
    }

    private static string Lines(params string[] lines)
    {
      // Ends every line, the last one included, with Environment.NewLine.
      return string.Concat(lines.Select(line => line + Environment.NewLine));
    }

    private static DataGridView Grid(ms_frm form)
    {
      return (DataGridView) form.Controls["dgv1"];
    }

    private static void Click(ms_frm form, string name)
    {
      ((Button) form.Controls[name]).PerformClick();
    }

    private static string Cell(ms_frm form, int column, int row)
    {
      // Convert.ToString gives an empty string for a null cell value, so a new row reads as "".
      return Convert.ToString(Grid(form)[column, row].Value);
    }

    // Opens the dialog as a host does, on a data file holding sData, and runs act once it is
    // shown. Each message box is answered with this.answer and its text is kept in this.said; a
    // dialog that act leaves open is noted in this.stayedOpen and then closed.
    private DialogResult Open(string sData, Action<ms_frm> act)
    {
      File.WriteAllText(this.sFile, sData, gb2312);
      using (ms_frm form = new ms_frm())
      using (Timer timer = new Timer { Interval = 100 })
      {
        // Set before ShowDialog, since the rows must already be loaded from this file when Shown
        // fires.
        typeof(ms_frm).GetField("sMSFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, this.sFile);
        Exception failure = null;
        // A message box blocks the click that opened it, so the test body cannot answer it. The
        // timer keeps ticking on the UI thread, records every other open form and closes it
        // through DialogResult.
        timer.Tick += (sender, e) =>
        {
          foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
          {
            // All private string fields are joined, so a Contains check finds the message
            // whichever field holds it.
            this.said.Add(string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
              .Where(f => f.FieldType == typeof(string)).Select(f => (string) f.GetValue(box))));
            box.DialogResult = this.answer;
          }
        };
        form.Shown += (sender, e) =>
        {
          try
          {
            act(form);
          }
          catch (Exception ex)
          {
            // Kept and rethrown after ShowDialog returns, with its original stack trace.
            failure = ex;
          }
          // Close ends ShowDialog so a test cannot hang, and the result then reads Cancel.
          this.stayedOpen = form.DialogResult == DialogResult.None;
          if (this.stayedOpen)
            form.Close();
        };
        timer.Start();
        DialogResult result = form.ShowDialog();
        if (failure != null)
          ExceptionDispatchInfo.Capture(failure).Throw();
        return result;
      }
    }

    [Fact]
    public void Open_ShowsEachLineOfTheFileAsARow()
    {
      // Three lines with a blank middle one give two rows. Each line's backtick-separated fields
      // fill the first four columns, with spaces kept as in "M10 A".
      this.Open(Lines("M8`8`5`3`", "", "M10 A`10`8`5`"), form =>
      {
        Assert.Equal(2, Grid(form).RowCount);
        Assert.Equal(new[] { "M8", "8", "5", "3", "M10 A", "10", "8", "5" },
          new[] { 0, 1 }.SelectMany(row => Enumerable.Range(0, 4).Select(column => Cell(form, column, row))));
      });
    }

    [Fact]
    public void Add_AppendsOneEmptyRow()
    {
      this.Open(Lines("M8`8`5`3`"), form =>
      {
        Click(form, "btAdd");
        Assert.Equal(2, Grid(form).RowCount);
        Assert.Equal("", Cell(form, 0, 1));
      });
    }

    [Fact]
    public void Delete_AnsweredYesRemovesTheCurrentRow()
    {
      this.Open(Lines("M8`8`5`3`", "M10`10`8`5`", "M12`12`9`6`"), form =>
      {
        DataGridView dgv1 = Grid(form);
        // The current row is 1, so M10 is removed and M12 moves up to row 1.
        dgv1.CurrentCell = dgv1[2, 1];
        Click(form, "btDel");
        Assert.Equal(2, dgv1.RowCount);
        Assert.Equal("M12", Cell(form, 0, 1));
      });
      Assert.Contains("确定要删除吗?", Assert.Single(this.said));
    }

    [Fact]
    public void Delete_AnsweredNoKeepsRows_AndFailsOnAnEmptyGrid()
    {
      this.answer = DialogResult.No;
      this.Open(Lines("M8`8`5`3`"), form =>
      {
        Click(form, "btDel");
        Assert.Equal(1, Grid(form).RowCount);
      });
      Assert.Contains("确定要删除吗?", Assert.Single(this.said));

      this.said.Clear();
      this.answer = DialogResult.Yes;
      // On an empty grid the answer Yes brings a second box, whose text is the failure message.
      this.Open("", form =>
      {
        Click(form, "btDel");
        Assert.Equal(0, Grid(form).RowCount);
      });
      Assert.Equal(2, this.said.Count);
      Assert.Contains("删除失败！", this.said[1]);
    }

    [Fact]
    public void Ok_SavesEveryRowInGb2312AndCloses()
    {
      // The non-ASCII size checks that saving writes back the same gb2312 bytes that were read.
      string sData = Lines("M8`8`5`3`", "锚栓`10`8`5`");
      DialogResult result = this.Open(sData, form =>
      {
        // Commits any pending cell edit before OK reads the grid.
        Grid(form).EndEdit();
        Click(form, "OK");
      });
      Assert.Equal(DialogResult.OK, result);
      Assert.Empty(this.said);
      Assert.Equal(gb2312.GetBytes(sData), File.ReadAllBytes(this.sFile));
    }

    [Theory]
    [InlineData("M8`8`5`3`\nM8`9`6`4`\n", false, "存在两个相同的规格，请修改!")]
    [InlineData("M8`8`5`3`\n", true, "表格内容不能为空！")]
    public void Ok_RefusesADuplicateSizeOrAnEmptyCellAndWritesNothing(string sData, bool add, string message)
    {
      this.Open(sData, form =>
      {
        if (add)
          Click(form, "btAdd");
        Grid(form).EndEdit();
        Click(form, "OK");
      });
      Assert.True(this.stayedOpen);
      Assert.Contains(message, Assert.Single(this.said));
      Assert.Equal(gb2312.GetBytes(sData), File.ReadAllBytes(this.sFile));
    }

    [Fact]
    public void Cancel_ClosesWithoutWriting()
    {
      string sData = Lines("M8`8`5`3`");
      Assert.Equal(DialogResult.Cancel, this.Open(sData, form => Click(form, "Cancel")));
      Assert.Equal(gb2312.GetBytes(sData), File.ReadAllBytes(this.sFile));
    }

    [Fact]
    public void Registry_GivesBackAStoredValue_AndEmptyForANameNeverStored()
    {
      string sName = "test_" + Guid.NewGuid().ToString("N");
      string sVal = Guid.NewGuid().ToString("N");
      ms_frm.status_to_reg(sName, sVal);
      Assert.Equal(sVal, ms_frm.read_reg(sName));
      // A name never stored reads back as an empty string.
      Assert.Equal("", ms_frm.read_reg(sName + "_never"));
      // Removes the test value from HKCU\SOFTWARE\CPCAD.
      Registry.CurrentUser.OpenSubKey("SOFTWARE\\CPCAD", true).DeleteValue(sName);
    }
  }
}
