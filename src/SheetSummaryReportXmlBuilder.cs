/*
 * Turns one sheet's measurement XML into a summary document. The new root copies the given project
 * and job names plus the Sheet, Side and Mode attributes of the input root. The input root's
 * direct Measurement children are grouped by their Attribute attribute, and each group becomes one
 * Attribute element holding its count, minimum, maximum and average. Groups come out in the order
 * of their first measurement.
 */
using System;
using System.Linq;
using System.Xml;

using ATSIICore.SheetReport;

namespace SheetSummaryReport
{
    /// <summary>
    /// Per attribute its count, minimum, maximum and average, under the project, job, sheet, side and mode.
    /// </summary>
    public class SheetSummaryReportXmlBuilder : ISheetReportXmlBuilder
    {
        public XmlDocument Build(string strJobName, string strProjectName, XmlDocument sheetData)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement root = xmlDocument.CreateElement("SheetSummaryReport");
            root.SetAttribute("Project", strProjectName);
            root.SetAttribute("Job", strJobName);
            foreach (string strName in new string[] { "Sheet", "Side", "Mode" })
            {
                root.SetAttribute(strName, sheetData.DocumentElement.GetAttribute(strName));
            }
            xmlDocument.AppendChild(root);

            // Each group holds at least one measurement, so Min, Max and Average below never see
            // an empty array; an input with no Measurement children gives a root with no Attribute
            // elements.
            foreach (IGrouping<string, XmlElement> measurements in sheetData.DocumentElement.SelectNodes("Measurement")
                .Cast<XmlElement>().GroupBy(measurement => measurement.GetAttribute("Attribute")))
            {
                // A Value that is not an XML decimal makes XmlConvert.ToDecimal throw, which
                // aborts the whole build.
                decimal[] values = measurements.Select(measurement => XmlConvert.ToDecimal(measurement.GetAttribute("Value"))).ToArray();
                XmlElement attribute = xmlDocument.CreateElement("Attribute");
                attribute.SetAttribute("Name", measurements.Key);
                attribute.SetAttribute("Count", XmlConvert.ToString(values.Length));
                // Minimum and maximum keep the scale of the input text, so a value of 1.50 is
                // written as 1.50.
                attribute.SetAttribute("Minimum", XmlConvert.ToString(values.Min()));
                attribute.SetAttribute("Maximum", XmlConvert.ToString(values.Max()));
                // Only the average is rounded, to three places with Math.Round's default banker's
                // rounding: Trap values 1, 2, 1 average 1.3333… and are written as 1.333.
                attribute.SetAttribute("Average", XmlConvert.ToString(Math.Round(values.Average(), 3)));
                root.AppendChild(attribute);
            }
            return xmlDocument;
        }
    }
}
