// Stand-in for the host application's libraries (AlraLio).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using AlraLio.Utility.Application;

namespace AlraLio.Utility.Application
{
    public enum EApplicationType { ATSII, Belrero }
}

namespace AlraLio.Utility
{
    public interface IConfigurationSettings
    {
        bool IsDensityOnly();
    }

    public class ConfigurationSettingsFactory : IConfigurationSettings
    {
        public static IConfigurationSettings GetConfigurationSettings(EApplicationType appType)
        {
            return new ConfigurationSettingsFactory();
        }

        public bool IsDensityOnly()
        {
            return XmlConvert.ToBoolean(ATSIICore.UTIL.ATSIIAppsHelper.GetSqlConnection().DocumentElement.GetAttribute("DensityOnly"));
        }
    }
}

namespace AlraLio.Utility.Collections
{
    public class Set : HashSet<object>
    {
    }
}

namespace AlraLio.Utility.IniFile
{
    public class FileLocationHelper
    {
        internal readonly string m_strDirectory;

        public FileLocationHelper(bool bIsBelrero, EApplicationType appType, bool bDensityOnly)
        {
            m_strDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                (bIsBelrero ? "Belrero" : appType.ToString()) + (bDensityOnly ? "DensityOnly" : ""));
        }
    }

    public class INIFileFactory
    {
        private readonly FileLocationHelper m_fileLocationHelper;

        public INIFileFactory(FileLocationHelper fileLocationHelper)
        {
            m_fileLocationHelper = fileLocationHelper;
        }

        public string GetDefaultFileWriterDirectory()
        {
            return Directory.CreateDirectory(m_fileLocationHelper.m_strDirectory).FullName;
        }

        public INIFile CreateINIFile(string strName)
        {
            return new INIFile(Path.Combine(GetDefaultFileWriterDirectory(), strName));
        }
    }

    public class INIFile
    {
        private readonly string m_strPath;

        public INIFile(string strPath)
        {
            m_strPath = strPath;
        }

        public bool Read(string strKey, bool bDefault)
        {
            string strLine = ReadLines().LastOrDefault(line => line.StartsWith(strKey + "="));
            return strLine == null ? bDefault : strLine != strKey + "=0";
        }

        public void Write(string strKey, bool bValue)
        {
            File.WriteAllLines(m_strPath, ReadLines().Where(line => !line.StartsWith(strKey + "="))
                .Concat(new[] { strKey + (bValue ? "=1" : "=0") }));
        }

        private string[] ReadLines()
        {
            return File.Exists(m_strPath) ? File.ReadAllLines(m_strPath) : new string[0];
        }
    }

    public class ATS2IniFile : INIFile
    {
        public ATS2IniFile(INIFileFactory iniFileFactory)
            : base(Path.Combine(iniFileFactory.GetDefaultFileWriterDirectory(), "ATS2.ini"))
        {
        }
    }
}

namespace AlraLio.Localization
{
    public interface IResourceBundle
    {
        string GetString(string strKey);
    }
}

namespace AlraLio.UI
{
    public class BelreroApplicationLevel
    {
    }

    public class AUIUtility
    {
        private readonly EApplicationType m_appType;

        public AUIUtility(BelreroApplicationLevel level, EApplicationType appType)
        {
            m_appType = appType;
        }

        public bool IsBelreroApplication()
        {
            return m_appType == EApplicationType.Belrero;
        }
    }
}

namespace AlraLio.Utility.Reporting
{
    public class ReportGenerator
    {
        public ReportGenerator(string strName)
        {
        }

        public string Render(string strXmlFile, string strLayoutFile)
        {
            return strXmlFile;
        }
    }
}
