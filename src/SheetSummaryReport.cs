/*
 * Builds and runs the sheet summary report: an entry class wires up a job chooser, an options
 * dialog, a shared model and a report generator, and a controller drives them through events.
 * Picking a job in the chooser opens the options dialog for that job. Clicking OK there generates
 * the report file through the generator and shows the results. Activating the chooser form
 * launches the report through the base controller. The model is shared by all handlers and
 * supplies the job ID, sheet, perfecting side, mode and attribute selections at each step.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using ATSIICore.Jobs;
using ATSIICore.JobList;
using ATSIICore;
using ATSIICore.Reporting.UI;
using ATSIICore.SheetReport;
using ATSIICore.Sheets;
using ATSIICore.SheetReport.SheetReportOptions;
using ATSIICore.UI;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.Data;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.TargetTolerance;
using ATSIICore.UTIL;
using GenericGUI;
using AlraLio.Localization;
using AlraLio.UI;
using AlraLio.Utility;
using AlraLio.Utility.Collections;
using AlraLio.Utility.Reporting;
using AlraLio.Utility.IniFile;

using Microsoft.Win32;

namespace SheetSummaryReport
{
    /// <summary>
    /// Report entry point exposed through IReport; it builds the object graph and hands control to
    /// the controller.
    /// </summary>
    public class SheetSummaryReport : IReport
    {
        public string GetName()
        {
            // The name is looked up as a resource key, so the text shown depends on the current
            // localization bundle.
            return ATSIICore.Report.ResourceBundleReport.GetResourceBundle().GetString("Sheet Summary Report");
        }

        /// <summary>
        /// Composes every collaborator by hand before showing anything. The same INIFileFactory
        /// feeds both the ini wrapper used by the options model and the controller's own ini file.
        /// The same job data source factory supplies the perfecting checks and the density-only
        /// updates. Any exception during construction or during the dialog session is caught and
        /// shown in an error message box instead of reaching the caller.
        /// </summary>
        public void Run(System.Windows.Forms.IWin32Window parent)
        {
            try
            {
                ApplicationTypeModel applicationTypeModel = new ApplicationTypeModel();
                AlraLio.Utility.Application.EApplicationType appType = applicationTypeModel.ApplicationType;
                AUIUtility auiUtility = new AUIUtility(new BelreroApplicationLevel(), appType);
                bool bIsBelreroApp = auiUtility.IsBelreroApplication();
                IConfigurationSettings configurationSettings = ConfigurationSettingsFactory.GetConfigurationSettings(appType);

                // File locations depend on whether this is the Belrero application, on the
                // application type and on whether the configuration is density-only.
                INIFileFactory iniFileFactory = new INIFileFactory(new FileLocationHelper(bIsBelreroApp, appType, configurationSettings.IsDensityOnly()));

                ATS2IniFile ini = new ATS2IniFile(iniFileFactory);

                ModelJobChooser modelJobChooser = new ModelJobChooser(new JobListFactory().CreateJobList());
                FrmJobChooserView frmJobChooser = new FrmJobChooserView();
                Shower shower = new Shower(frmJobChooser);
                ControllerJobChooser controllerJobChooser = new ControllerJobChooser(frmJobChooser, modelJobChooser,
                                                                                        shower);
                SheetReportOptionsModel modelOptions = new SheetReportOptionsModel(new SheetsDataSourceFactory().CreateOKSheetDataSource(),
                                                                                    ini);
                FrmSheetReportOptions dlgOptions = new FrmSheetReportOptions(false);
                // The wait dialog is bound to the options dialog and is shared by the job locker,
                // the controller's popups and the generator.
                ShowerWaitDialog waitShower = new ShowerWaitDialog(dlgOptions);
                SheetReportOptionsController controllerOptions = new SheetReportOptionsController(modelOptions, dlgOptions);

                // One model reads the job ID from the chooser model and the sheet options from the
                // options model, so both controllers feed it.
                SheetSummaryReportModel model = new SheetSummaryReportModel(modelJobChooser, modelOptions);

                JobDataSourceFactory jobFactory = new JobDataSourceFactory();
                IPerfecting perfecting = jobFactory.CreatePerfectingDataSource();
                ReportDensityOnlyController controllerDensityOnly = new ReportDensityOnlyController(jobFactory);

                ReportGenerator rptGen = new ReportGenerator("SheetSummaryReport");
                IJobDataSource jobDataSource = jobFactory.CreateJobDataSource();
                // The locker works on the same job data source that is passed to the generator.
                IJobLocker jobLocker = new JobLocker(jobDataSource, waitShower);
                IResourceBundle resourceBundle = new ResourceBundleATSIICore();
                ISheetReportXmlBuilder sheetSummaryReportXmlBuilder = new SheetSummaryReportXmlBuilder();
                SheetReportGenerator generator = new SheetReportGenerator(rptGen, jobDataSource, jobLocker, sheetSummaryReportXmlBuilder, resourceBundle);

                SheetSummaryReportController controller = new SheetSummaryReportController(
                            frmJobChooser,
                            dlgOptions,
                            controllerJobChooser,
                            controllerOptions,
                            model,
                            perfecting,
                            controllerDensityOnly,
                            waitShower,
                            generator,
                            FileFinder.GetReportStylesFullPath(),
                            iniFileFactory);
                // Blocks until the job chooser dialog closes; the whole report session happens
                // inside that modal dialog.
                controller.Run();
            }
            catch (Exception ex)
            {
                Shower.PopupErrorMessageBox(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Mediates between the job chooser, the options dialog and the generator by reacting to their
    /// events, and stores the open-in-browser choice in SheetSummaryReport.ini through the base
    /// class.
    /// </summary>
    public class SheetSummaryReportController : ReportController
    {
        private readonly SheetSummaryReportModel m_model;
        private readonly ATSIICore.UI.FrmJobChooserView m_frmJobChooser;
        private readonly ATSIICore.SheetReport.ISheetReportOptionsView m_dlgOptions;
        private readonly ControllerJobChooser m_controllerJobChooser;
        private readonly SheetReportOptionsController m_controllerOptions;
        private readonly ShowerWaitDialog m_shower;
        private readonly SheetReportGenerator m_generator;
        private readonly IPerfecting m_perfecting;
        private readonly ReportDensityOnlyController m_reportDensityOnlyController;

        private readonly string _reportsDirectory;
        private readonly INIFileFactory _iniFileFactory;
        /// <summary>
        /// Starts as a document holding only a UTF-16 declaration and is replaced by each
        /// GetXmlReport call.
        /// </summary>
        private XmlDocument _xmlDocument;

        public SheetSummaryReportController(
                FrmJobChooserView frmJobChooser,
                ISheetReportOptionsView dlgOptions,
                ControllerJobChooser controllerJobChooser,
                SheetReportOptionsController controllerOptions,
                SheetSummaryReportModel model,
                IPerfecting perfecting,
                ReportDensityOnlyController reportDensityOnlyController,
                ShowerWaitDialog shower,
                SheetReportGenerator generator,
                string reportsDirectory,
                INIFileFactory iniFileFactory)
            :
                base(iniFileFactory, "SheetSummaryReport.ini")
        {
            m_frmJobChooser = frmJobChooser;
            m_dlgOptions = dlgOptions;
            m_controllerJobChooser = controllerJobChooser;
            m_controllerOptions = controllerOptions;
            m_model = model;
            m_perfecting = perfecting;
            m_reportDensityOnlyController = reportDensityOnlyController;
            m_shower = shower;
            m_generator = generator;
            this._reportsDirectory = reportsDirectory;
            this._iniFileFactory = iniFileFactory;

            _xmlDocument = new XmlDocument();
            _xmlDocument.AppendChild(_xmlDocument.CreateXmlDeclaration("1.0", "UTF-16",
                                                                       null));

            // Listeners are attached in the constructor so every handler is wired before Run shows
            // the chooser.
            AttachListeners();
        }

        public void Run()
        {
            m_frmJobChooser.ShowDialog();
        }


        /// <summary>
        /// Runs when a job is chosen. It refreshes the density-only view for the chooser's current
        /// job ID, loads attribute selections from the local machine configuration into the options
        /// model and records the job name. It then reinitializes the options for this job and its
        /// perfecting state, restores the browser flag from the ini file and shows the options
        /// dialog owned by the chooser. Failures in any of these steps are shown through the
        /// wait-dialog shower instead of escaping the event.
        /// </summary>
        private void OnJobNameSelected(String strJobName)
        {
            m_reportDensityOnlyController.UpdateDensityOnlyView(m_model.JobID);

            try
            {
                Dictionary<EAttributeType, bool> hashAttrToSelectionMap = Report.ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration();

                m_model.InitAttributeInfo(hashAttrToSelectionMap);

                m_model.JobNameSelected = strJobName;

                // The options are reinitialized before the dialog opens so that the sheet and
                // perfecting choices match the newly selected job.
                m_controllerOptions.ReInit(m_model.JobID, m_perfecting.IsJobPerfecting(m_model.JobID));

                m_dlgOptions.OpenFileInBrowser = GetOpenFileInBrowserFromIniFile();

                ((IShowDialog)m_dlgOptions).ShowDialog(m_frmJobChooser);
            }
            catch (Exception e)
            {
                this.m_shower.PopupErrorMessageBox(e);
            }
        }

        private void OnProjectSelected(String strProjectName)
        {
            m_model.ProjectNameSelected = strProjectName;
        }

        /// <summary>
        /// Virtual so a subclass can supply another data source; this version builds one on the
        /// application SQL connection with a new retarget context.
        /// </summary>
        protected virtual DBSheetReportDataSource CreateDBSheetReportDataSource(XmlDocument xmlDoc)
        {
            return new DBSheetReportDataSource(ATSIIAppsHelper.GetSqlConnection(), new RetargetContext(), ResourceBundleReport.GetResourceBundle());
        }

        protected override void Close()
        {
            // Closing is delegated to the options controller.
            m_controllerOptions.Close();
        }

        // when the options dialog OK button is clicked this will execute
        void OnGenerateReportClicked()
        {
            // The report is rendered with this layout file and written as SheetSummaryReport.xml
            // into the default writer directory; the job, sheet, side, mode and attribute
            // selections are all read from the model at click time.
            string strStylesheetToUse = "SheetSummaryReport.rdlx";

            string filename = _iniFileFactory.GetDefaultFileWriterDirectory() + "\\" + "SheetSummaryReport.xml";

            // generate the report
            m_generator.Generate(m_model.JobID, m_model.JobNameSelected, m_model.ProjectNameSelected,
                                                     m_model.SheetNumber, m_perfecting.IsJobPerfecting(m_model.JobID),
                                                          m_model.IsPerfectingFront, m_model.ActualMode,
                                                     GetAttributeTypeToSelectedMap(),
                                                     strStylesheetToUse, filename, m_shower, true);

            ShowReportResults(m_shower);

            // The generated file name is read from the generator only after Generate has run, and
            // it is kept in the base class field.
            m_strReportFilename = m_generator.ReportFileName;

            Close();
        }

        void OnFrmJobChooserActivated(object sender, System.EventArgs e)
        {
            // Each activation of the chooser form triggers the base class LaunchReport.
            LaunchReport();
        }

        /// <summary>
        /// Generates report XML for the model's current job, side, sheet and mode, limited to the
        /// given attribute set, and keeps the result in the field so later calls hand it to
        /// CreateDBSheetReportDataSource.
        /// </summary>
        protected override XmlDocument GetXmlReport(AlraLio.Utility.Collections.Set setAttributes)
        {
            DBSheetReportDataSource dataSource = CreateDBSheetReportDataSource(_xmlDocument);

            _xmlDocument = dataSource.Generate(m_model.JobID, m_model.IsPerfectingFront, m_model.SheetNumber, setAttributes, m_model.ActualMode);
            return _xmlDocument;
        }

        protected override Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap()
        {
            return m_model.GetAttributeTypeToSelectedStateMap();
        }

        protected override void DisplayPopUp()
        {
            // Builds a localized multi-line message: a heading, a blank line, then indented sheet
            // number and perfecting side lines. For example, sheet 4 on the front side gives the
            // sheet line formatted with 4 and the side text Top.
            string strText = ResourceBundleReport.GetResourceBundle().GetString("Successfully Generated Report For:") + "\n\n        " + 
                                string.Format(ResourceBundleReport.GetResourceBundle().GetString("SheetNumber:  {0}"), m_model.SheetNumber) + "\n        " + 
                                ResourceBundleReport.GetResourceBundle().GetString("Perfecting Side:") + "  ";

            if(m_model.IsPerfectingFront)
            {
                strText += ResourceBundleReport.GetResourceBundle().GetString("Top");
            }
            else
            {
                // Any side that is not the front, including a job that does not use perfecting, is
                // reported as Bottom.
                strText += ResourceBundleReport.GetResourceBundle().GetString("Bottom");
            }

            m_shower.PopupMessageBoxWithTitle(strText, ResourceBundleReport.GetResourceBundle().GetString("Report Generated"));
        }

        /// <summary>
        /// Wires five handlers: job selection, options OK, project selection, the open-in-browser
        /// toggle and chooser activation.
        /// </summary>
        protected void AttachListeners()
        {
            m_controllerJobChooser.eJobSelectedDelegate += OnJobNameSelected;
            m_controllerOptions.eOkButtonClicked += OnGenerateReportClicked;
            m_frmJobChooser.ProjectSelected += OnProjectSelected;
            m_controllerOptions.eOpenFileBrowser += OnOpenFileBrowser;
            m_frmJobChooser.Activated += OnFrmJobChooserActivated;
        }


        void OnOpenFileBrowser()
        {
            // Keeps the model and the ini file in step with the dialog's open-in-browser checkbox.
            m_model.OpenFileInBrowser = m_dlgOptions.OpenFileInBrowser;
            // Save off 'm_bIsOpenFileInBrowser' in 'SheetSummaryReport.ini'
            SetOpenFileInBrowserFrominiFile(m_dlgOptions.OpenFileInBrowser);
        }
    }
}
