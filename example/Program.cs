/*
 * Prints the sheet summary report's name, then runs it with no owner window.
 */
using System;

static class Program
{
    [STAThread]
    static void Main()
    {
        SheetSummaryReport.SheetSummaryReport report = new SheetSummaryReport.SheetSummaryReport();
        Console.WriteLine(report.GetName());
        report.Run(null);
    }
}
