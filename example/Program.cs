/*
 * Shows the ms_frm dialog modally and prints the result it returns.
 */
using System;
using cz_option;

namespace example
{
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      Console.WriteLine(new ms_frm().ShowDialog());
    }
  }
}
