/*
 * Drives the report end to end through its Windows Forms dialogs. xUnit builds a new instance per
 * test, so the constructor resets the data and ini files before each one. A test queues UI steps
 * for Run, which starts a Windows Forms timer and then runs the report on the test thread; the
 * timer ticks only while that thread pumps messages, so the steps act on the report's open
 * dialogs. Find, Get, Box and Click reach controls on the topmost visible form, Message reads and
 * closes a message box, and Report and Attributes read the summary file a run wrote. The name,
 * model and builder tests bypass the dialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using ATSIICore;
using SheetSummaryReport;
using Xunit;

using Timer = System.Windows.Forms.Timer;

// Runs the report as the host does, on the example's data; a timer tries each step until it holds.
public class SheetSummaryReportTests
{
    /// <summary>
    /// Ends with a slash so the paths below can be built by plain concatenation.
    /// </summary>
    private static readonly string Dir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/");
    /// <summary>
    /// Type names of the chooser and options forms, matched by Find.
    /// </summary>
    private const string Chooser = "FrmJobChooserView", Options = "FrmSheetReportOptions";

    public SheetSummaryReportTests()
    {
        // CreateDirectory followed by Delete(true) removes the ATSII folder whether or not it
        // existed, dropping ini files, reports and the launch log from earlier tests.
        Directory.CreateDirectory(Dir + "ATSII").Delete(true);
        File.Delete(Dir + "LocalMachine.ini");
        // ATSII.xml is the data file the code under test loads, so every test starts from a fresh
        // copy of Sample.xml.
        File.Copy(Dir + "Sample.xml", Dir + "ATSII.xml", true);
    }

    private static void Run(params Action[] steps)
    {
        // nStep indexes the next step to try; nTicks caps the wait at 200 ticks of 100 ms, about
        // 20 seconds.
        int nStep = 0, nTicks = 0;
        Exception lastError = null;
        Timer timer = new Timer { Interval = 100, Enabled = true };
        timer.Tick += delegate
        {
            try
            {
                // A step that throws is kept and retried on the next tick, so a step can wait for
                // its form to appear; only success advances nStep.
                steps[nStep]();
                nStep++;
            }
            catch (Exception e)
            {
                lastError = e;
            }
            // Closing the open forms newest first ends the nested dialogs from the top down, so
            // the report's Run call below can return.
            if (nStep == steps.Length || ++nTicks == 200)
            {
                timer.Stop();
                Application.OpenForms.Cast<Form>().Reverse().ToList().ForEach(form => form.Close());
            }
        };
        new SheetSummaryReport.SheetSummaryReport().Run(null);
        // Passes only if every step succeeded; otherwise the last caught exception is the failure
        // message, or empty text if none was caught.
        Assert.True(nStep == steps.Length, lastError + "");
    }

    // The form on top, of this type.
    private static Form Find(string strType)
    {
        // The most recently opened visible form; if it is of another type, the assert fails the
        // step and Run retries it on the next tick.
        Form form = Application.OpenForms.Cast<Form>().Last(open => open.Visible);
        Assert.Equal(strType, form.GetType().Name);
        return form;
    }

    private static T Get<T>(string strForm, string strText = null) where T : Control
    {
        // First control of type T on that form, or the first whose Text matches when strText is
        // given.
        return Find(strForm).Controls.OfType<T>().First(control => strText == null || control.Text == strText);
    }

    private static CheckBox Box(string strText)
    {
        return Get<CheckBox>(Options, strText);
    }

    private static void Click(string strForm)
    {
        Button button = Get<Button>(strForm, "OK");
        // The click is posted rather than performed, so this step counts as done before any dialog
        // the click opens starts its own message loop and the timer ticks again inside it.
        button.BeginInvoke((Action)button.PerformClick);
    }

    private static string Message()
    {
        // MessageBoxForm and its msgbox_text field are private to Mono's message box and are read
        // by reflection; Close is posted for the same reason as in Click.
        Form box = Find("MessageBoxForm");
        box.BeginInvoke((Action)box.Close);
        return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
    }

    private static XmlDocument Report()
    {
        XmlDocument report = new XmlDocument();
        report.Load(Dir + "ATSII/SheetSummaryReport.xml");
        return report;
    }

    private static string Attributes()
    {
        // The values of all Name attributes in the report, in document order and joined by spaces,
        // for example "Density DotGain".
        return string.Join(" ", Report().SelectNodes("//@Name").Cast<XmlNode>().Select(name => name.Value));
    }

    // Away to another window and back, as a person would.
    private static void Away()
    {
        // A plain Form shown over the chooser; Back then disposes it and activates the chooser
        // again.
        new Form().Show();
    }

    private static void Back()
    {
        // Find("Form") also asserts that the top form is exactly a plain Form and not one of the
        // report's dialogs.
        Find("Form").Dispose();
        Find(Chooser).Activate();
    }

    [Fact]
    public void NameIsTheMenuText()
    {
        Assert.Equal("Sheet Summary Report", new SheetSummaryReport.SheetSummaryReport().GetName());
    }

    [Fact]
    public void StartShowsTheProjectsAndJobsOrAnErrorBox()
    {
        Run(() => Assert.Equal(new[] { "Spring", "Autumn" }, Get<ComboBox>(Chooser).Items.Cast<string>()));
        // With the data file gone, the second run expects a message box naming ATSII.xml instead
        // of the chooser.
        File.Delete(Dir + "ATSII.xml");
        Run(() => Assert.Contains("ATSII.xml", Message()));
    }

    [Fact]
    public void ProjectListsItsJobsAndIsWrittenIntoTheReport()
    {
        // Index 1 selects Autumn, whose only job is Leaflet; the report root must carry both names
        // with the default Top side and Actual mode.
        Run(() => Get<ComboBox>(Chooser).SelectedIndex = 1,
            () => Assert.Equal(new[] { "Leaflet" }, Get<ListBox>(Chooser).Items.Cast<string>()),
            () => Click(Chooser),
            () => Click(Options),
            () => Message(),
            () => Assert.Contains("Project=\"Autumn\" Job=\"Leaflet\" Sheet=\"1\" Side=\"Top\" Mode=\"Actual\"><Attribute Name=\"Density\" Count=\"1\" Minimum=\"1.50\"",
                Report().OuterXml));
    }

    [Fact]
    public void JobPreparesTheOptionsOrShowsAnErrorBox()
    {
        // An ini line ending in =0 reads as false, so Trap is deselected here and the options
        // below start with Actual unchecked.
        File.WriteAllText(Dir + "LocalMachine.ini", "Trap=0");
        File.WriteAllText(Directory.CreateDirectory(Dir + "ATSII").FullName + "/ATS2.ini", "ActualMode=0");
        // The final step rewrites ATSII.xml so that the job has no Sheet elements, and the next OK
        // is then expected to end in a message box rather than the options.
        Run(() => Click(Chooser),
            () => Assert.Equal(new[] { 1, 2 }, Get<ComboBox>(Options).Items.Cast<int>()),
            () => Assert.True(Box("Top").Enabled && !Box("Actual").Checked),
            () => Click(Options),
            () => Message(),
            () => Assert.Equal("Density DotGain", Attributes()),
            () => Get<ComboBox>(Chooser).SelectedIndex = 1,
            () => Click(Chooser),
            () => Assert.False(Box("Top").Enabled),
            () => Click(Options),
            () => Message(),
            () => Assert.Equal("Density", Attributes()),
            () => File.WriteAllText(Dir + "ATSII.xml", "<ATSII><Job ID='3' Name='Leaflet' Project='Autumn' DensityOnly='false'/></ATSII>"),
            () => Click(Chooser),
            () => Message());
    }

    [Fact]
    public void BrowserChoiceIsKeptForTheNextRun()
    {
        // The first run toggles Open in browser and closes; the second expects it unchecked, which
        // holds only if the choice was stored, because the ini read defaults to true.
        Run(() => Click(Chooser),
            () => Box("Open in browser").Checked = !Box("Open in browser").Checked);
        Run(() => Click(Chooser),
            () => Assert.False(Box("Open in browser").Checked));
    }

    [Fact]
    public void GenerateWritesTheSummaryAndShowsTheResult()
    {
        // With Top and Actual unchecked, the data comes from the Bottom side in Deviation mode,
        // where each value has its target subtracted, hence the negative minimum.
        Run(() => Click(Chooser),
            () => Box("Top").Checked = Box("Actual").Checked = false,
            () => Click(Options),
            () => Assert.Equal("Successfully Generated Report For:\n\n        SheetNumber:  1\n        Perfecting Side:  Bottom", Message()),
            () => Assert.Contains("Side=\"Bottom\" Mode=\"Deviation\"><Attribute Name=\"Density\" Count=\"1\" Minimum=\"-0.05\"", Report().OuterXml),
            () => Find(Chooser));
    }

    [Fact]
    public void ReportIsLaunchedWhenTheChooserIsBack()
    {
        // A fake xdg-open put first on PATH appends its argument to ATSII/log, so each launch of
        // the report leaves one line.
        File.WriteAllText(Dir + "xdg-open", "#!/bin/sh\necho $1 >> ${0%/*}/ATSII/log");
        System.Diagnostics.Process.Start("chmod", "+x " + Dir + "xdg-open").WaitForExit();
        Environment.SetEnvironmentVariable("PATH", Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        // The log must hold exactly one path. The first report is made with Open in browser off,
        // so it is not opened; the second is opened on the first return to the chooser, and the
        // later return launches nothing because LaunchReport clears the file name after use.
        Run(() => Click(Chooser),
            () => Box("Open in browser").Checked = false,
            () => Click(Options),
            () => Message(),
            Away,
            Back,
            () => Click(Chooser),
            () => Box("Open in browser").Checked = true,
            () => Click(Options),
            () => Message(),
            Away,
            Back,
            Away,
            Back,
            () => System.Threading.Thread.Sleep(500),
            () => Assert.Equal(new[] { Dir + "ATSII/SheetSummaryReport.xml" }, File.ReadAllLines(Dir + "ATSII/log")));
    }

    [Fact]
    public void ModelNeedsBothModels()
    {
        // Assert.Throws also checks ParamName; the second call passes a real chooser model so that
        // only the options model is missing.
        Assert.Throws<ArgumentNullException>("modelJobChooser", () => new SheetSummaryReportModel(null, null));
        Assert.Throws<ArgumentNullException>("modelOptions", () => new SheetSummaryReportModel(new ModelJobChooser(null), null));
    }

    [Fact]
    public void BuilderSummarisesEachAttribute()
    {
        XmlDocument sheetData = new XmlDocument();
        // Trap has values 1, 2 and 1 and Density has one value; Trap's group comes first because
        // its first measurement comes first.
        sheetData.LoadXml("<R><Measurement Attribute='Trap' Value='1'/><Measurement Attribute='Density' Value='2'/>"
            + "<Measurement Attribute='Trap' Value='2'/><Measurement Attribute='Trap' Value='1'/></R>");
        Assert.Equal("<Attribute Name=\"Trap\" Count=\"3\" Minimum=\"1\" Maximum=\"2\" Average=\"1.333\" />",
            new SheetSummaryReportXmlBuilder().Build("J", "P", sheetData).DocumentElement.FirstChild.OuterXml);
    }
}
