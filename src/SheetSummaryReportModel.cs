/*
 * Holds the state the sheet summary controller reads while building a report. The job ID comes
 * from the job chooser model, while actual mode, sheet number, perfecting side and attribute
 * selections come from the options model. The project name, job name and open-in-browser flag are
 * stored here. Members are virtual so a subclass can replace them.
 */
using ATSIICore;
using ATSIICore.Data;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using System;
using System.Collections.Generic;

namespace SheetSummaryReport
{
    public class SheetSummaryReportModel
    {
        public SheetSummaryReportModel(ModelJobChooser modelJobChooser,
                                                SheetReportOptionsModel modelOptions)
        {
            // Both models are required because the forwarding members dereference them.
            if (modelJobChooser == null)
            {
                throw new ArgumentNullException("modelJobChooser");
            }
            if (modelOptions == null)
            {
                throw new ArgumentNullException("modelOptions");
            }

            m_modelJobChooser = modelJobChooser;
            m_modelOptions = modelOptions;
        }

        /// <summary>
        /// Leaves both model references null, so forwarding members fail unless a subclass
        /// overrides them.
        /// </summary>
        protected SheetSummaryReportModel()
        { }


        //
        // Job Id
        //

        public virtual int JobID { get { return m_modelJobChooser.JobID; } }


        //
        // Options Dialog Stuff
        //

        public virtual bool ActualMode { get { return m_modelOptions.ActualMode; } }
        public virtual int SheetNumber { get { return m_modelOptions.SheetNumber; } }
        /// <summary>
        /// Maps the options model's IsFrontPerfecting; the report popup shows true as Top.
        /// </summary>
        public virtual bool IsPerfectingFront { get { return m_modelOptions.IsFrontPerfecting; } }


        public virtual string ProjectNameSelected
        {
            get { return m_ProjectNameSelected; }
            set { m_ProjectNameSelected = value; }
        }


        public virtual string JobNameSelected
        {
            get { return m_JobNameSelected; }
            set { m_JobNameSelected = value; }
        }

        public virtual bool OpenFileInBrowser
        {
            get { return m_bIsOpenFileInBrowser; }
            set { m_bIsOpenFileInBrowser = value; }
        }

        public virtual void InitAttributeInfo(Dictionary<EAttributeType, bool> hashAttrToSelectionMap)
        {
            m_modelOptions.InitAttributeInfo(hashAttrToSelectionMap);
        }

        public virtual Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap()
        {
            return m_modelOptions.GetAttributeTypeToSelectedStateMap();
        }

        private readonly ModelJobChooser m_modelJobChooser;
        private readonly SheetReportOptionsModel m_modelOptions;

        private string m_ProjectNameSelected;
        private string m_JobNameSelected;

        /// <summary>
        /// Defaults to true until the controller copies the dialog's value into it.
        /// </summary>
        private bool m_bIsOpenFileInBrowser = true;
    }
}
