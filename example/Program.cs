using System;

// The host's part: it lists the report by its name and starts it.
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
