// A stand-in for the Word document generation library's line chart refresh, over
// DocumentFormat.OpenXml.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;

namespace WordDocumentGenerator.Library
{
    /// <summary>
    /// Columns in insertion order: the first holds the category labels, each further one a series
    /// named by its key. An empty string leaves a gap in its series.
    /// </summary>
    public class LineChartData
    {
        public Dictionary<string, List<string>> columnNameToSeries = new Dictionary<string, List<string>>();
    }

    public class LineChartEx
    {
        private readonly ChartPart chartPart;
        private readonly LineChartData chartData;

        public LineChartEx(ChartPart chartPart, LineChartData chartData)
        {
            this.chartPart = chartPart;
            this.chartData = chartData;
        }

        /// <summary>
        /// Rewrites the first line chart's series from the data: names, categories and values are
        /// written as literals; the template's series keep their formatting, missing ones are
        /// added and surplus ones removed.
        /// </summary>
        public void Refresh()
        {
            LineChart lineChart = chartPart.ChartSpace.Descendants<LineChart>().First();
            List<KeyValuePair<string, List<string>>> columns = chartData.columnNameToSeries.ToList();
            List<string> categories = columns[0].Value;
            List<LineChartSeries> existing = lineChart.Elements<LineChartSeries>().ToList();

            foreach (LineChartSeries surplus in existing.Skip(columns.Count - 1))
            {
                surplus.Remove();
            }

            for (int i = 1; i < columns.Count; i++)
            {
                LineChartSeries series;
                if (i - 1 < existing.Count)
                {
                    series = existing[i - 1];
                }
                else
                {
                    series = new LineChartSeries(new Index(), new Order());
                    OpenXmlElement previous = (OpenXmlElement)lineChart.Elements<LineChartSeries>().LastOrDefault()
                        ?? (OpenXmlElement)lineChart.GetFirstChild<VaryColors>() ?? lineChart.GetFirstChild<Grouping>();
                    lineChart.InsertAfter(series, previous);
                }

                series.Index.Val = (uint)(i - 1);
                series.Order.Val = (uint)(i - 1);
                series.SeriesText = new SeriesText(new NumericValue(columns[i].Key));
                foreach (OpenXmlElement old in series.Elements().Where(e => e is CategoryAxisData || e is Values || e is Smooth || e.LocalName == "extLst").ToList())
                {
                    old.Remove();
                }

                StringLiteral labels = new StringLiteral(new PointCount { Val = (uint)categories.Count });
                for (int p = 0; p < categories.Count; p++)
                {
                    labels.AppendChild(new StringPoint(new NumericValue(categories[p])) { Index = (uint)p });
                }

                List<string> values = columns[i].Value;
                NumberLiteral numbers = new NumberLiteral(new FormatCode("General"), new PointCount { Val = (uint)values.Count });
                for (int p = 0; p < values.Count; p++)
                {
                    if (values[p] != string.Empty)
                    {
                        numbers.AppendChild(new NumericPoint(new NumericValue(values[p])) { Index = (uint)p });
                    }
                }

                series.Append(new CategoryAxisData(labels), new Values(numbers), new Smooth { Val = false });
            }
        }
    }
}
