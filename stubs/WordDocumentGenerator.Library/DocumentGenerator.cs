// A stand-in for the Word document generation library, written from its callers over
// DocumentFormat.OpenXml: it fills a .docx template's content controls by tag and refreshes its
// line charts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordDocumentGenerator.Library
{
    public class DocumentMetadata
    {
        public string DocumentType { get; set; }
        public string DocumentVersion { get; set; }
    }

    public class DocumentGenerationInfo
    {
        public DocumentMetadata Metadata { get; set; }
        public object DataContext { get; set; }
        public byte[] TemplateData { get; set; }
        public bool IsDataBoundControls { get; set; }
    }

    /// <summary>
    /// How a content control's tag is handled; a tag missing from the collection is ignored.
    /// </summary>
    public enum PlaceHolderType
    {
        InLineContent,
        CheckBoxContentControl,
        Recursive,
        Container
    }

    public class OpenXmlElementDataContext
    {
        public OpenXmlElement Element { get; set; }
        public object DataContext { get; set; }
    }

    public abstract class DocumentGenerator
    {
        /// <summary>
        /// A tag holds the placeholder name, optionally followed by this separator and a
        /// description.
        /// </summary>
        private const string TagSeparator = ":";

        protected DocumentGenerationInfo GenerationInfo { get; set; }

        protected abstract Dictionary<string, PlaceHolderType> GetPlaceHolderTagToTypeCollection();
        protected abstract void IgnorePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext);
        protected abstract void CheckboxPlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext);
        protected abstract void NonRecursivePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext);
        protected abstract void RecursivePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext);
        protected abstract void ContainerPlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext);
        protected abstract void RefreshCharts(MainDocumentPart mainDocumentPart);
        protected abstract void SetDocumentProtection(WordprocessingDocument wordDocument);

        /// <summary>
        /// Fills a copy of the template: every tagged content control of the body goes to the
        /// handler of its placeholder type, then the charts are refreshed. Returns the .docx.
        /// </summary>
        public byte[] GenerateDocument()
        {
            Dictionary<string, PlaceHolderType> tagToType = GetPlaceHolderTagToTypeCollection();

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(GenerationInfo.TemplateData, 0, GenerationInfo.TemplateData.Length);

                using (WordprocessingDocument document = WordprocessingDocument.Open(stream, true))
                {
                    MainDocumentPart mainDocumentPart = document.MainDocumentPart;

                    foreach (SdtElement element in mainDocumentPart.Document.Body.Descendants<SdtElement>().ToList())
                    {
                        string tag, description;
                        GetTagValue(element, out tag, out description);
                        if (string.IsNullOrEmpty(tag))
                        {
                            continue;
                        }

                        OpenXmlElementDataContext context = new OpenXmlElementDataContext { Element = element, DataContext = GenerationInfo.DataContext };
                        PlaceHolderType type;
                        if (!tagToType.TryGetValue(tag, out type))
                        {
                            IgnorePlaceholderFound(tag, context);
                            continue;
                        }

                        switch (type)
                        {
                            case PlaceHolderType.InLineContent:
                                NonRecursivePlaceholderFound(tag, context);
                                break;
                            case PlaceHolderType.CheckBoxContentControl:
                                CheckboxPlaceholderFound(tag, context);
                                break;
                            case PlaceHolderType.Recursive:
                                RecursivePlaceholderFound(tag, context);
                                break;
                            case PlaceHolderType.Container:
                                ContainerPlaceholderFound(tag, context);
                                break;
                        }
                    }

                    RefreshCharts(mainDocumentPart);
                    SetDocumentProtection(document);
                    mainDocumentPart.Document.Save();
                }

                return stream.ToArray();
            }
        }

        protected void GetTagValue(SdtElement element, out string placeHolderTagName, out string description)
        {
            placeHolderTagName = null;
            description = null;

            Tag tag = element.SdtProperties == null ? null : element.SdtProperties.GetFirstChild<Tag>();
            if (tag == null || tag.Val == null)
            {
                return;
            }

            string value = tag.Val.Value;
            int separator = value.IndexOf(TagSeparator, StringComparison.Ordinal);
            placeHolderTagName = separator < 0 ? value : value.Substring(0, separator);
            description = separator < 0 ? string.Empty : value.Substring(separator + TagSeparator.Length);
        }

        protected string GetFullTagValue(string placeHolderTagName, string description)
        {
            return placeHolderTagName + TagSeparator + description;
        }

        protected void SetTagValue(SdtElement element, string fullTagValue)
        {
            Tag tag = element.SdtProperties.GetFirstChild<Tag>();
            if (tag == null)
            {
                tag = element.SdtProperties.AppendChild(new Tag());
            }
            tag.Val = fullTagValue;
        }

        /// <summary>
        /// Puts the text into the control's first text element and removes the other ones.
        /// </summary>
        protected void SetContentOfContentControl(SdtElement element, string content)
        {
            OpenXmlElement sdtContent = element.Elements().First(e => e.LocalName == "sdtContent");
            List<Text> texts = sdtContent.Descendants<Text>().ToList();

            if (texts.Count == 0)
            {
                Run run = new Run(new Text());
                texts.Add(run.GetFirstChild<Text>());
                sdtContent.AppendChild(sdtContent is SdtContentBlock ? (OpenXmlElement)new Paragraph(run) : run);
            }

            texts[0].Text = content ?? string.Empty;
            texts[0].Space = SpaceProcessingModeValues.Preserve;
            foreach (Text text in texts.Skip(1))
            {
                text.Remove();
            }
        }

        /// <summary>
        /// Sets the checkbox state and shows its checked or unchecked symbol.
        /// </summary>
        protected void ToggleCheckboxContentControl(OpenXmlCompositeElement element, bool isChecked)
        {
            SdtContentCheckBox checkBox = element.Descendants<SdtContentCheckBox>().FirstOrDefault();
            if (checkBox == null)
            {
                return;
            }

            if (checkBox.Checked == null)
            {
                checkBox.Checked = new DocumentFormat.OpenXml.Office2010.Word.Checked();
            }
            checkBox.Checked.Val = isChecked ? OnOffValues.One : OnOffValues.Zero;

            string symbol = isChecked
                ? (checkBox.CheckedState != null && checkBox.CheckedState.Val != null ? checkBox.CheckedState.Val.Value : "2612")
                : (checkBox.UncheckedState != null && checkBox.UncheckedState.Val != null ? checkBox.UncheckedState.Val.Value : "2610");

            Text shown = element.Descendants<Text>().FirstOrDefault();
            if (shown != null)
            {
                shown.Text = ((char)Convert.ToInt32(symbol, 16)).ToString();
            }
        }
    }
}
