// Stand-in for the host application's libraries (ATSIICore.UI, GenericGUI).
using System;
using System.Windows.Forms;

using ATSIICore.SheetReport;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using GenericGUI;

namespace GenericGUI
{
    public interface IShowDialog
    {
        DialogResult ShowDialog(IWin32Window owner);
    }
}

namespace ATSIICore.UI
{
    public class Shower
    {
        protected readonly Form m_owner;

        public Shower(Form owner)
        {
            m_owner = owner;
        }

        public static void PopupErrorMessageBox(string strMessage, Exception e)
        {
            MessageBox.Show(strMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        internal static void Lay(Form form, params Control[] controls)
        {
            foreach (Control control in controls)
            {
                control.Dock = DockStyle.Top;
                form.Controls.Add(control);
                control.BringToFront();
            }
        }
    }

    public class ShowerWaitDialog : Shower
    {
        public ShowerWaitDialog(Form owner)
            : base(owner)
        {
        }

        public void ShowWaitCursor(bool bWait)
        {
            m_owner.UseWaitCursor = bWait;
        }

        public void PopupErrorMessageBox(Exception e)
        {
            PopupErrorMessageBox(e.Message, e);
        }

        public void PopupMessageBoxWithTitle(string strText, string strTitle)
        {
            MessageBox.Show(m_owner, strText, strTitle);
        }
    }

    public class FrmJobChooserView : Form
    {
        public event Action<string> ProjectSelected;
        public event Action<string> JobSelected;

        internal readonly ComboBox m_cboProjects = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ListBox m_lstJobs = new ListBox();

        public FrmJobChooserView()
        {
            Text = "Choose a Job";
            Button btnOk = new Button { Text = "OK" };
            m_cboProjects.SelectedIndexChanged += delegate { ProjectSelected((string)m_cboProjects.SelectedItem); };
            btnOk.Click += delegate { JobSelected((string)m_lstJobs.SelectedItem); };
            Shower.Lay(this, m_cboProjects, m_lstJobs, btnOk);
        }
    }

    public class ControllerJobChooser
    {
        public event Action<string> eJobSelectedDelegate;

        // The projects are filled when the view loads, so every ProjectSelected listener hears the first.
        public ControllerJobChooser(FrmJobChooserView view, ModelJobChooser model, Shower shower)
        {
            view.Load += delegate
            {
                view.m_cboProjects.Items.AddRange(model.JobList.GetProjectNames());
                view.m_cboProjects.SelectedIndex = 0;
            };
            view.ProjectSelected += delegate(string strProject)
            {
                view.m_lstJobs.Items.Clear();
                view.m_lstJobs.Items.AddRange(model.JobList.GetJobNames(strProject));
                view.m_lstJobs.SelectedIndex = 0;
            };
            view.JobSelected += delegate(string strJob)
            {
                model.JobID = model.JobList.GetJobID((string)view.m_cboProjects.SelectedItem, strJob);
                eJobSelectedDelegate(strJob);
            };
        }
    }
}

namespace ATSIICore.SheetReport.SheetReportOptions
{
    public class FrmSheetReportOptions : Form, ISheetReportOptionsView, IShowDialog
    {
        internal readonly ComboBox m_cboSheet = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly CheckBox m_chkTop = new CheckBox { Text = "Top", Checked = true };
        internal readonly CheckBox m_chkActual = new CheckBox { Text = "Actual" };
        internal readonly CheckBox m_chkOpenFileInBrowser = new CheckBox { Text = "Open in browser" };
        internal readonly Button m_btnOk = new Button { Text = "OK" };

        public FrmSheetReportOptions(bool bIsMultiSheet)
        {
            Text = "Sheet Report Options";
            ATSIICore.UI.Shower.Lay(this, m_cboSheet, m_chkTop, m_chkActual, m_chkOpenFileInBrowser, m_btnOk);
        }

        public bool OpenFileInBrowser
        {
            get { return m_chkOpenFileInBrowser.Checked; }
            set { m_chkOpenFileInBrowser.Checked = value; }
        }
    }

    public class SheetReportOptionsController
    {
        public event Action eOkButtonClicked;
        public event Action eOpenFileBrowser;

        private readonly SheetReportOptionsModel m_model;
        private readonly FrmSheetReportOptions m_view;

        public SheetReportOptionsController(SheetReportOptionsModel model, FrmSheetReportOptions view)
        {
            m_model = model;
            m_view = view;
            view.m_chkOpenFileInBrowser.CheckedChanged += delegate { eOpenFileBrowser(); };
            view.m_btnOk.Click += delegate
            {
                model.SheetNumber = (int)view.m_cboSheet.SelectedItem;
                model.IsFrontPerfecting = view.m_chkTop.Checked;
                model.ActualMode = view.m_chkActual.Checked;
                eOkButtonClicked();
            };
        }

        public void ReInit(int nJobID, bool bIsPerfecting)
        {
            m_view.m_cboSheet.Items.Clear();
            m_view.m_cboSheet.Items.AddRange(m_model.GetOKSheetNumbers(nJobID).ConvertAll(nSheet => (object)nSheet).ToArray());
            m_view.m_cboSheet.SelectedIndex = 0;
            m_view.m_chkTop.Enabled = bIsPerfecting;
            m_view.m_chkActual.Checked = m_model.ActualMode;
        }

        public void Close()
        {
            m_view.Close();
        }
    }
}
