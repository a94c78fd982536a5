using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using ATSIICore;
using SheetSummaryReport;
using Xunit;

// Runs the report as the host does; a timer takes the steps on the dialogs, each retried until it holds.
public class SheetSummaryReportTests
{
    private static readonly string Dir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/");
    private const string Chooser = "FrmJobChooserView", Options = "FrmSheetReportOptions";
    private const string Database = "<ATSII DensityOnly='false'>"
        + "<Job ID='1' Name='Brochure' Project='Spring' Perfecting='true' DensityOnly='false'><Sheet Number='1' OK='true'>"
        + "<Measurement Front='true' Attribute='Density' Value='1.4' Target='1.5'/><Measurement Front='true' Attribute='Trap' Value='80' Target='75'/>"
        + "<Measurement Front='false' Attribute='Trap' Value='70' Target='75'/></Sheet><Sheet Number='2' OK='false'/></Job>"
        + "<Job ID='2' Name='Flyer' Project='Summer' Perfecting='false' DensityOnly='true'><Sheet Number='3' OK='true'>"
        + "<Measurement Front='true' Attribute='Density' Value='1.2' Target='1'/><Measurement Front='true' Attribute='DotGain' Value='14' Target='15'/></Sheet></Job>"
        + "<Job ID='3' Name='Empty' Project='Summer' Perfecting='false' DensityOnly='false'/></ATSII>";

    private static void Reset(string strDatabase)
    {
        if (Directory.Exists(Dir + "ATSII"))
        {
            Directory.Delete(Dir + "ATSII", true);
        }
        File.Delete(Dir + "LocalMachine.ini");
        File.Delete(Dir + "ATSII.xml");
        if (strDatabase != null)
        {
            File.WriteAllText(Dir + "ATSII.xml", strDatabase);
        }
    }

    private static void Run(params Action[] steps)
    {
        int nStep = 0, nTries = 0;
        Exception lastError = null;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            try
            {
                if (nStep < steps.Length)
                {
                    steps[nStep]();
                    nStep++;
                    return;
                }
            }
            catch (Exception e)
            {
                lastError = e;
                if (++nTries < 100)
                {
                    return;
                }
            }
            timer.Stop();
            foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                form.Close();
            }
        };
        timer.Start();
        new SheetSummaryReport.SheetSummaryReport().Run(null);
        timer.Stop();
        if (nStep < steps.Length)
        {
            throw lastError;
        }
    }

    private static Form Find(string strType)
    {
        return Application.OpenForms.Cast<Form>().Last(form => form.Visible && form.GetType().Name == strType);
    }

    private static T Get<T>(string strForm, string strText = null) where T : Control
    {
        return Find(strForm).Controls.OfType<T>().First(control => strText == null || control.Text == strText);
    }

    private static void Click(string strForm)
    {
        Button button = Get<Button>(strForm, "OK");
        button.BeginInvoke((Action)button.PerformClick);
    }

    private static string Message()
    {
        Form box = Find("MessageBoxForm");
        string strText = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        box.Close();
        return strText;
    }

    private static string Report()
    {
        return File.ReadAllText(Dir + "ATSII/SheetSummaryReport.xml");
    }

    // Brings the chooser back as a person would: from another window.
    private static void ReturnToChooser()
    {
        Form other = new Form();
        other.Show();
        other.Close();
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
        Reset(Database);
        Run(() => Assert.Equal(new object[] { "Spring", "Summer" }, Get<ComboBox>(Chooser).Items.Cast<object>()),
            () => Assert.Equal(new object[] { "Brochure" }, Get<ListBox>(Chooser).Items.Cast<object>()));
        Reset(null);
        Run(() => Assert.Contains("ATSII.xml", Message()));
    }

    [Fact]
    public void ProjectListsItsJobsAndIsWrittenIntoTheReport()
    {
        Reset(Database);
        Run(() => Get<ComboBox>(Chooser).SelectedIndex = 1,
            () => Assert.Equal(new object[] { "Flyer", "Empty" }, Get<ListBox>(Chooser).Items.Cast<object>()),
            () => Click(Chooser),
            () => Click(Options),
            () => Assert.Contains("Project=\"Summer\" Job=\"Flyer\"", Report()));
    }

    [Fact]
    public void JobPreparesTheOptionsOrShowsAnErrorBox()
    {
        Reset(Database);
        Directory.CreateDirectory(Dir + "ATSII");
        File.WriteAllText(Dir + "ATSII/ATS2.ini", "ActualMode=0");
        Run(() => Click(Chooser),
            () =>
            {
                Assert.Equal(new object[] { 1 }, Get<ComboBox>(Options).Items.Cast<object>());
                Assert.True(Get<CheckBox>(Options, "Top").Enabled);
                Assert.False(Get<CheckBox>(Options, "Actual").Checked);
                Find(Options).Close();
            },
            () => Get<ComboBox>(Chooser).SelectedIndex = 1,
            () => Click(Chooser),
            () =>
            {
                Assert.False(Get<CheckBox>(Options, "Top").Enabled);
                Find(Options).Close();
            },
            () => Get<ListBox>(Chooser).SelectedIndex = 1,
            () => Click(Chooser),
            () => Assert.NotEmpty(Message()),
            () => Assert.True(Find(Chooser).Enabled));
    }

    [Fact]
    public void AttributesFollowLocalMachineIniAndTheDensityOnlyJob()
    {
        Reset(Database);
        File.WriteAllText(Dir + "LocalMachine.ini", "Trap=0");
        Run(() => Click(Chooser),
            () => Click(Options),
            () => Assert.Contains("Name=\"Density\"", Message() + Report()),
            () => Assert.DoesNotContain("Trap", Report()),
            () => Get<ComboBox>(Chooser).SelectedIndex = 1,
            () => Click(Chooser),
            () => Click(Options),
            () => Assert.Contains("Flyer", Message() + Report()),
            () => Assert.DoesNotContain("DotGain", Report()));
    }

    [Fact]
    public void BrowserChoiceIsKeptForTheNextRun()
    {
        Reset(Database);
        Run(() => Click(Chooser),
            () =>
            {
                Assert.True(Get<CheckBox>(Options, "Open in browser").Checked);
                Get<CheckBox>(Options, "Open in browser").Checked = false;
            },
            () => Assert.Contains("OpenFileInBrowser=0", File.ReadAllText(Dir + "ATSII/SheetSummaryReport.ini")));
        Run(() => Click(Chooser),
            () => Assert.False(Get<CheckBox>(Options, "Open in browser").Checked));
    }

    [Fact]
    public void GenerateWritesTheSummaryAndShowsTheResult()
    {
        Reset(Database);
        Run(() => Click(Chooser),
            () =>
            {
                Get<CheckBox>(Options, "Top").Checked = false;
                Get<CheckBox>(Options, "Actual").Checked = false;
                Click(Options);
            },
            () => Assert.Equal("Successfully Generated Report For:\n\n        SheetNumber:  1\n        Perfecting Side:  Bottom", Message()),
            () => Assert.Contains("Sheet=\"1\" Side=\"Bottom\" Mode=\"Deviation\"><Attribute Name=\"Trap\" Count=\"1\" Minimum=\"-5\"", Report().Replace(Environment.NewLine, "").Replace("  ", "")),
            () => Assert.Throws<InvalidOperationException>(() => Find(Options)));
    }

    [Fact]
    public void ReportIsLaunchedOnceWhenTheChooserIsBack()
    {
        Reset(Database);
        File.WriteAllText(Dir + "xdg-open", "#!/bin/sh\necho \"$1\" >> \"$(dirname \"$0\")/launched.txt\"\n");
        Process.Start("chmod", "+x " + Dir + "xdg-open").WaitForExit();
        File.Delete(Dir + "launched.txt");
        Environment.SetEnvironmentVariable("PATH", Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        Run(() => Click(Chooser),
            () => Click(Options),
            () => Assert.NotEmpty(Message()),
            () => ReturnToChooser(),
            () => Assert.Equal(new[] { Dir + "ATSII/SheetSummaryReport.xml" }, File.ReadAllLines(Dir + "launched.txt")),
            () => Click(Chooser),
            () => Get<CheckBox>(Options, "Open in browser").Checked = false,
            () => Click(Options),
            () => Assert.NotEmpty(Message()),
            () => ReturnToChooser(),
            () => Thread.Sleep(500),
            () => Assert.Single(File.ReadAllLines(Dir + "launched.txt")));
    }

    [Fact]
    public void ModelNeedsBothModels()
    {
        Assert.Throws<ArgumentNullException>("modelJobChooser", () => new SheetSummaryReportModel(null, null));
        Assert.Throws<ArgumentNullException>("modelOptions", () => new SheetSummaryReportModel(new ModelJobChooser(null), null));
    }

    [Fact]
    public void BuilderSummarisesEachAttribute()
    {
        XmlDocument sheetData = new XmlDocument();
        sheetData.LoadXml("<SheetReport Sheet='2' Side='Top' Mode='Actual'><Measurement Attribute='Trap' Value='1'/>"
                          + "<Measurement Attribute='Density' Value='2'/><Measurement Attribute='Trap' Value='1'/><Measurement Attribute='Trap' Value='2'/></SheetReport>");
        Assert.Equal("<SheetSummaryReport Project=\"P\" Job=\"J\" Sheet=\"2\" Side=\"Top\" Mode=\"Actual\">"
                     + "<Attribute Name=\"Trap\" Count=\"3\" Minimum=\"1\" Maximum=\"2\" Average=\"1.333\" />"
                     + "<Attribute Name=\"Density\" Count=\"1\" Minimum=\"2\" Maximum=\"2\" Average=\"2\" /></SheetSummaryReport>",
                     new SheetSummaryReportXmlBuilder().Build("J", "P", sheetData).OuterXml);
    }
}
