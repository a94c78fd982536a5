// Stand-in for the host application's libraries (ATSIICore UI, GenericGUI): only what the report calls.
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

        // Puts the controls one under the other, the first on top.
        internal static void Lay(Form form, params Control[] controls)
        {
            for (int i = controls.Length - 1; i >= 0; i--)
            {
                controls[i].Dock = DockStyle.Top;
                form.Controls.Add(controls[i]);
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
            MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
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

        private readonly ComboBox m_cboProjects = new ComboBox();
        private readonly ListBox m_lstJobs = new ListBox();

        public FrmJobChooserView()
        {
            Text = "Choose a Job";
            Button btnOk = new Button();
            btnOk.Text = "OK";
            m_cboProjects.DropDownStyle = ComboBoxStyle.DropDownList;
            m_cboProjects.SelectedIndexChanged += delegate { ProjectSelected((string)m_cboProjects.SelectedItem); };
            btnOk.Click += delegate { JobSelected((string)m_lstJobs.SelectedItem); };
            Shower.Lay(this, m_cboProjects, m_lstJobs, btnOk);
        }

        internal void SetProjects(string[] projectNames)
        {
            m_cboProjects.Items.AddRange(projectNames);
            m_cboProjects.SelectedIndex = 0;
        }

        internal void SetJobs(string[] jobNames)
        {
            m_lstJobs.Items.Clear();
            m_lstJobs.Items.AddRange(jobNames);
            m_lstJobs.SelectedIndex = 0;
        }
    }

    public class ControllerJobChooser
    {
        public event Action<string> eJobSelectedDelegate;

        private readonly FrmJobChooserView m_view;
        private readonly ModelJobChooser m_model;
        private string m_strProject;

        // The projects are filled when the view loads, after every ProjectSelected listener is attached.
        public ControllerJobChooser(FrmJobChooserView view, ModelJobChooser model, Shower shower)
        {
            m_view = view;
            m_model = model;
            view.Load += delegate { view.SetProjects(model.JobList.GetProjectNames()); };
            view.ProjectSelected += OnProjectSelected;
            view.JobSelected += OnJobSelected;
        }

        private void OnProjectSelected(string strProject)
        {
            m_strProject = strProject;
            m_view.SetJobs(m_model.JobList.GetJobNames(strProject));
        }

        private void OnJobSelected(string strJob)
        {
            m_model.JobID = m_model.JobList.GetJobID(m_strProject, strJob);
            eJobSelectedDelegate(strJob);
        }
    }
}

namespace ATSIICore.SheetReport.SheetReportOptions
{
    public class FrmSheetReportOptions : Form, ISheetReportOptionsView, IShowDialog
    {
        internal readonly ComboBox m_cboSheet = new ComboBox();
        internal readonly CheckBox m_chkTop = new CheckBox();
        internal readonly CheckBox m_chkActual = new CheckBox();
        internal readonly CheckBox m_chkOpenFileInBrowser = new CheckBox();
        internal readonly Button m_btnOk = new Button();

        public FrmSheetReportOptions(bool bIsMultiSheet)
        {
            Text = "Sheet Report Options";
            m_cboSheet.DropDownStyle = ComboBoxStyle.DropDownList;
            m_chkTop.Text = "Top";
            m_chkTop.Checked = true;
            m_chkActual.Text = "Actual";
            m_chkOpenFileInBrowser.Text = "Open in browser";
            m_btnOk.Text = "OK";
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

        // A job with no OK sheet has nothing to select and fails here.
        public void ReInit(int nJobID, bool bIsPerfecting)
        {
            m_view.m_cboSheet.Items.Clear();
            foreach (int nSheet in m_model.GetOKSheetNumbers(nJobID))
            {
                m_view.m_cboSheet.Items.Add(nSheet);
            }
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
