// Stand-in for the host application's libraries (ATSIICore, Report).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

using AlraLio.Localization;
using AlraLio.Utility.Application;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using AlraLio.Utility.Reporting;
using ATSIICore.Data;
using ATSIICore.Jobs;
using ATSIICore.Report.Data;
using ATSIICore.Sheets;
using ATSIICore.TargetTolerance;
using ATSIICore.UI;
using ATSIICore.UTIL;

namespace ATSIICore
{
    public class ApplicationTypeModel
    {
        public EApplicationType ApplicationType { get { return EApplicationType.ATSII; } }
    }

    public class ResourceBundleATSIICore : IResourceBundle
    {
        public string GetString(string strKey)
        {
            return strKey;
        }
    }

    public class ModelJobChooser
    {
        public ModelJobChooser(JobList.JobList jobList)
        {
            JobList = jobList;
        }

        public JobList.JobList JobList { get; private set; }
        public int JobID { get; set; }
    }
}

namespace ATSIICore.UTIL
{
    public class ATSIIAppsHelper
    {
        public static XmlDocument GetSqlConnection()
        {
            XmlDocument database = new XmlDocument();
            database.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ATSII.xml"));
            return database;
        }

        internal static XmlElement GetJob(int nJobID)
        {
            return (XmlElement)GetSqlConnection().SelectSingleNode("/ATSII/Job[@ID=" + nJobID + "]");
        }
    }

    public class FileFinder
    {
        public static string GetReportStylesFullPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportStyles");
        }
    }
}

namespace ATSIICore.Data
{
    public enum EAttributeType { Density, DotGain, Trap }
}

namespace ATSIICore.TargetTolerance
{
    public class RetargetContext
    {
    }
}

namespace ATSIICore.JobList
{
    public class JobList
    {
        private static IEnumerable<XmlElement> Jobs(string strProject)
        {
            return ATSIIAppsHelper.GetSqlConnection().SelectNodes("/ATSII/Job").Cast<XmlElement>()
                .Where(job => strProject == null || job.GetAttribute("Project") == strProject);
        }

        public string[] GetProjectNames()
        {
            return Jobs(null).Select(job => job.GetAttribute("Project")).Distinct().ToArray();
        }

        public string[] GetJobNames(string strProject)
        {
            return Jobs(strProject).Select(job => job.GetAttribute("Name")).ToArray();
        }

        public int GetJobID(string strProject, string strJob)
        {
            return int.Parse(Jobs(strProject).First(job => job.GetAttribute("Name") == strJob).GetAttribute("ID"));
        }
    }

    public class JobListFactory
    {
        public JobList CreateJobList()
        {
            return new JobList();
        }
    }
}

namespace ATSIICore.Jobs
{
    public interface IPerfecting
    {
        bool IsJobPerfecting(int nJobID);
    }

    public interface IJobDataSource
    {
        bool IsDensityOnly(int nJobID);
    }

    public interface IJobLocker
    {
        void Lock();
        void Unlock();
    }

    public class JobDataSource : IJobDataSource, IPerfecting
    {
        public bool IsJobPerfecting(int nJobID)
        {
            return XmlConvert.ToBoolean(ATSIIAppsHelper.GetJob(nJobID).GetAttribute("Perfecting"));
        }

        public bool IsDensityOnly(int nJobID)
        {
            return XmlConvert.ToBoolean(ATSIIAppsHelper.GetJob(nJobID).GetAttribute("DensityOnly"));
        }
    }

    public class JobDataSourceFactory
    {
        public IJobDataSource CreateJobDataSource()
        {
            return new JobDataSource();
        }

        public IPerfecting CreatePerfectingDataSource()
        {
            return new JobDataSource();
        }
    }

    // A plain stand-in for the host's job lock: only the wait cursor.
    public class JobLocker : IJobLocker
    {
        private readonly ShowerWaitDialog m_shower;

        public JobLocker(IJobDataSource jobDataSource, ShowerWaitDialog shower)
        {
            m_shower = shower;
        }

        public void Lock()
        {
            m_shower.ShowWaitCursor(true);
        }

        public void Unlock()
        {
            m_shower.ShowWaitCursor(false);
        }
    }
}

namespace ATSIICore.Sheets
{
    public class SheetDataSource
    {
        public List<int> GetOKSheetNumbers(int nJobID)
        {
            return ATSIIAppsHelper.GetJob(nJobID).SelectNodes("Sheet[@OK='true']/@Number").Cast<XmlNode>()
                .Select(number => XmlConvert.ToInt32(number.Value)).ToList();
        }
    }

    public class SheetsDataSourceFactory
    {
        public SheetDataSource CreateOKSheetDataSource()
        {
            return new SheetDataSource();
        }
    }
}

namespace ATSIICore.Report.Data
{
    public class DBSheetReportDataSource
    {
        private readonly XmlDocument m_database;
        private readonly IResourceBundle m_resourceBundle;

        public DBSheetReportDataSource(XmlDocument database, RetargetContext retargetContext, IResourceBundle resourceBundle)
        {
            m_database = database;
            m_resourceBundle = resourceBundle;
        }

        public XmlDocument Generate(int nJobID, bool bIsFront, int nSheet, Set setAttributes, bool bActualMode)
        {
            XmlDocument report = new XmlDocument();
            XmlElement root = (XmlElement)report.AppendChild(report.CreateElement("SheetReport"));
            root.SetAttribute("Sheet", XmlConvert.ToString(nSheet));
            root.SetAttribute("Side", m_resourceBundle.GetString(bIsFront ? "Top" : "Bottom"));
            root.SetAttribute("Mode", m_resourceBundle.GetString(bActualMode ? "Actual" : "Deviation"));
            foreach (XmlElement stored in m_database.SelectNodes(string.Format("/ATSII/Job[@ID={0}]/Sheet[@Number={1}]/Measurement[@Front='{2}']",
                nJobID, nSheet, XmlConvert.ToString(bIsFront))))
            {
                if (setAttributes.Contains(Enum.Parse(typeof(EAttributeType), stored.GetAttribute("Attribute"))))
                {
                    XmlElement measurement = (XmlElement)root.AppendChild(report.CreateElement("Measurement"));
                    measurement.SetAttribute("Attribute", stored.GetAttribute("Attribute"));
                    measurement.SetAttribute("Value", XmlConvert.ToString(XmlConvert.ToDecimal(stored.GetAttribute("Value"))
                        - (bActualMode ? 0 : XmlConvert.ToDecimal(stored.GetAttribute("Target")))));
                }
            }
            return report;
        }
    }
}

namespace ATSIICore.Report
{
    public interface IReport
    {
        string GetName();
        void Run(System.Windows.Forms.IWin32Window parent);
    }

    public class ResourceBundleReport
    {
        public static IResourceBundle GetResourceBundle()
        {
            return new ResourceBundleATSIICore();
        }
    }

    public abstract class ReportController
    {
        protected string m_strReportFilename;
        private readonly INIFile m_iniFile;

        protected ReportController(INIFileFactory iniFileFactory, string strIniName)
        {
            m_iniFile = iniFileFactory.CreateINIFile(strIniName);
        }

        protected abstract XmlDocument GetXmlReport(Set setAttributes);
        protected abstract Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap();
        protected abstract void DisplayPopUp();
        protected abstract void Close();

        protected bool GetOpenFileInBrowserFromIniFile()
        {
            return m_iniFile.Read("OpenFileInBrowser", true);
        }

        protected void SetOpenFileInBrowserFrominiFile(bool bOpenFileInBrowser)
        {
            m_iniFile.Write("OpenFileInBrowser", bOpenFileInBrowser);
        }

        protected void ShowReportResults(ShowerWaitDialog shower)
        {
            DisplayPopUp();
        }

        // Opens the last report once; xdg-open, as Mono opens no document itself.
        protected void LaunchReport()
        {
            if (m_strReportFilename != null && GetOpenFileInBrowserFromIniFile())
            {
                Process.Start("xdg-open", m_strReportFilename.Replace('\\', '/'));
            }
            m_strReportFilename = null;
        }
    }
}

namespace ATSIICore.Reporting.UI
{
    public class ReportDensityOnlyController
    {
        private readonly JobDataSourceFactory m_jobDataSourceFactory;

        public ReportDensityOnlyController(JobDataSourceFactory jobDataSourceFactory)
        {
            m_jobDataSourceFactory = jobDataSourceFactory;
        }

        public void UpdateDensityOnlyView(int nJobID)
        {
            global::Report.ReportBuilderHelper.DensityOnlyView = m_jobDataSourceFactory.CreateJobDataSource().IsDensityOnly(nJobID);
        }
    }
}

namespace ATSIICore.SheetReport
{
    public interface ISheetReportOptionsView
    {
        bool OpenFileInBrowser { get; set; }
    }

    public interface ISheetReportXmlBuilder
    {
        XmlDocument Build(string strJobName, string strProjectName, XmlDocument sheetData);
    }

    public class SheetReportGenerator
    {
        private readonly ReportGenerator m_reportGenerator;
        private readonly IJobLocker m_jobLocker;
        private readonly ISheetReportXmlBuilder m_xmlBuilder;
        private readonly IResourceBundle m_resourceBundle;

        public SheetReportGenerator(ReportGenerator reportGenerator, IJobDataSource jobDataSource, IJobLocker jobLocker,
            ISheetReportXmlBuilder xmlBuilder, IResourceBundle resourceBundle)
        {
            m_reportGenerator = reportGenerator;
            m_jobLocker = jobLocker;
            m_xmlBuilder = xmlBuilder;
            m_resourceBundle = resourceBundle;
        }

        public string ReportFileName { get; private set; }

        public void Generate(int nJobID, string strJobName, string strProjectName, int nSheet, bool bIsPerfecting, bool bIsFront,
            bool bActualMode, Dictionary<EAttributeType, bool> attributeToSelectedMap, string strLayoutFile, string strFileName,
            ShowerWaitDialog shower, bool bLock)
        {
            Set setAttributes = new Set();
            setAttributes.UnionWith(attributeToSelectedMap.Where(pair => pair.Value).Select(pair => (object)pair.Key));
            if (bLock)
            {
                m_jobLocker.Lock();
            }
            try
            {
                XmlDocument sheetData = new DBSheetReportDataSource(ATSIIAppsHelper.GetSqlConnection(), new RetargetContext(), m_resourceBundle)
                    .Generate(nJobID, bIsFront || !bIsPerfecting, nSheet, setAttributes, bActualMode);
                m_xmlBuilder.Build(strJobName, strProjectName, sheetData).Save(strFileName);
                ReportFileName = m_reportGenerator.Render(strFileName, strLayoutFile);
            }
            finally
            {
                if (bLock)
                {
                    m_jobLocker.Unlock();
                }
            }
        }
    }
}

namespace ATSIICore.SheetReport.SheetReportOptions.Data
{
    public class SheetReportOptionsModel
    {
        private readonly SheetDataSource m_sheetDataSource;
        private Dictionary<EAttributeType, bool> m_attributeToSelectedMap;

        public SheetReportOptionsModel(SheetDataSource sheetDataSource, ATS2IniFile ini)
        {
            m_sheetDataSource = sheetDataSource;
            ActualMode = ini.Read("ActualMode", true);
        }

        public int SheetNumber { get; set; }
        public bool IsFrontPerfecting { get; set; }
        public bool ActualMode { get; set; }

        public List<int> GetOKSheetNumbers(int nJobID)
        {
            return m_sheetDataSource.GetOKSheetNumbers(nJobID);
        }

        public void InitAttributeInfo(Dictionary<EAttributeType, bool> attributeToSelectedMap)
        {
            m_attributeToSelectedMap = new Dictionary<EAttributeType, bool>(attributeToSelectedMap);
        }

        public Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap()
        {
            return m_attributeToSelectedMap;
        }
    }
}

namespace Report
{
    public class ReportBuilderHelper
    {
        public static bool DensityOnlyView { get; set; }

        public static Dictionary<EAttributeType, bool> GetReportAttributeTypesFromLocalMachineConfiguration()
        {
            INIFile localMachine = new INIFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalMachine.ini"));
            return Enum.GetValues(typeof(EAttributeType)).Cast<EAttributeType>().ToDictionary(attributeType => attributeType,
                attributeType => localMachine.Read(attributeType.ToString(), true) && (!DensityOnlyView || attributeType == EAttributeType.Density));
        }
    }
}
