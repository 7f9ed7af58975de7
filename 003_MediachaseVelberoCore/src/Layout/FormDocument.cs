/*
 * Stores a named form layout for a meta class as one mcweb_FormDocumentRow, whose FormDocumentXml
 * column holds the FormTable serialized by McXmlSerializer. A document is found either by its Id
 * or by the pair of MetaClassName and Name, and Save uses the same order to decide which row to
 * update. GetXml and SaveXml work on the raw XML text, and GetFormDocuments lists every document
 * of a class. Edits to FormTable stay in memory until Save writes them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mediachase.Velbero.Core.Database;
using Mediachase.Velbero.Data;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Core.Layout
{
    [Serializable]
    [XmlRoot(ElementName = "FormDocument", Namespace = "TableLayout")]
    public class FormDocument
    {
        /// <summary>
        /// Backs the FormTable property, and holds the deserialized layout tree.
        /// </summary>
        private FormTable _tableLayout;
        private string _name;
        private string _metaClassName;
        /// <summary>
        /// Is null until the document is loaded or saved. Save uses it to pick the row, and Delete
        /// does nothing while it is null.
        /// </summary>
        private int? _id;
        private string _metaUITypeId;

        #region Constructor
        public FormDocument()
        { }
        #endregion

        #region Properties
        public int? Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string MetaClassName
        {
            get { return _metaClassName; }
            set { _metaClassName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string MetaUITypeId
        {
            get { return _metaUITypeId; }
            set { _metaUITypeId = value; }
        }

        public FormTable FormTable
        {
            get { return _tableLayout; }
            set { _tableLayout = value; }
        }
        #endregion

        /// <summary>
        /// Column name used in the name filters; the MetaClassName column is given as a literal in
        /// each filter.
        /// </summary>
        const string FD_Name = "FormDocumentName";

        #region Static Load
        /// <summary>
        /// Returns null when no row matches the class and name, unlike GetXml, which throws. If
        /// several rows match, only the first returned by List is used.
        /// </summary>
        public static FormDocument Load(string metaClassName, string formName)
        {
            if (metaClassName == null)
                throw new ArgumentNullException("metaClassName");
            if (formName == null)
                throw new ArgumentNullException("formName");

            mcweb_FormDocumentRow[] rowc = mcweb_FormDocumentRow.List(FilterElement.EqualElement("MetaClassName", metaClassName),
                                                                     FilterElement.EqualElement(FD_Name, formName));
            if (rowc.Length == 0)
                return null;

            FormDocument doc = new FormDocument();
            doc.Id = rowc[0].FormDocumentId;
            doc.MetaClassName = rowc[0].MetaClassName;
            doc.Name = rowc[0].FormDocumentName;
            doc.MetaUITypeId = rowc[0].MetaUITypeId;
            doc.FormTable = McXmlSerializer.GetObject<FormTable>(rowc[0].FormDocumentXml);
            return doc;
        }

        /// <summary>
        /// Reads the row through its constructor from the primary key. This overload has no null
        /// result of its own, so an unknown id is handled by the row constructor.
        /// </summary>
        public static FormDocument Load(int formDocumentId)
        {
            mcweb_FormDocumentRow row = new mcweb_FormDocumentRow(formDocumentId);
            FormDocument doc = new FormDocument();
            doc.Id = row.FormDocumentId;
            doc.MetaClassName = row.MetaClassName;
            doc.Name = row.FormDocumentName;
            doc.MetaUITypeId = row.MetaUITypeId;
            doc.FormTable = McXmlSerializer.GetObject<FormTable>(row.FormDocumentXml);
            return doc;
        }
        #endregion

        #region Save
        /// <summary>
        /// Picks the target row in three steps: by Id when set, otherwise the first row with the
        /// same class and name, otherwise a new row. Saving a new instance whose class and name
        /// already exist therefore overwrites that stored document instead of adding a second one.
        /// </summary>
        public void Save()
        {
            mcweb_FormDocumentRow row;
            if (Id != null)
            {
                row = new mcweb_FormDocumentRow(Id.Value);
            }
            else
            {
                mcweb_FormDocumentRow[] rowc = mcweb_FormDocumentRow.List(FilterElement.EqualElement("MetaClassName", MetaClassName),
                                                                          FilterElement.EqualElement(FD_Name, Name));
                if (rowc.Length > 0)
                {
                    row = rowc[0];
                }
                else
                    row = new mcweb_FormDocumentRow();
            }

            row.MetaClassName = MetaClassName;
            row.FormDocumentName = Name;
            row.MetaUITypeId = MetaUITypeId;
            // A null FormTable is stored as an empty string, not as serialized XML.
            if (this.FormTable != null)
                row.FormDocumentXml = McXmlSerializer.GetString<FormTable>(this.FormTable);
            else
                row.FormDocumentXml = string.Empty;
            
            // Id is written back here, so after a first save of a new document the instance
            // refers to its stored row.
            row.Update();
            _id = row.FormDocumentId;
        }
        #endregion

        #region Static GetXml
        /// <summary>
        /// Returns the stored XML exactly as saved, without deserializing it, and throws
        /// ArgumentOutOfRangeException when no matching document exists.
        /// </summary>
        public static string GetXml(string metaClassName, string formName)
        {
            if (metaClassName == null)
                throw new ArgumentNullException("metaClassName");
            if (formName == null)
                throw new ArgumentNullException("formName");

            mcweb_FormDocumentRow[] rowc = mcweb_FormDocumentRow.List(FilterElement.EqualElement("MetaClassName", metaClassName),
                                                                         FilterElement.EqualElement(FD_Name, formName));
            if (rowc.Length == 0)
                throw new ArgumentOutOfRangeException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Cannot load FormDocument(metaClassName = '{0}', formName = '{1}')", metaClassName, formName));

            return rowc[0].FormDocumentXml;
        }
        #endregion

        #region Static SaveXml
        public static void SaveXml(string metaClassName, string formName, string xmlString)
        {
            if (metaClassName == null)
                throw new ArgumentNullException("metaClassName");
            if (formName == null)
                throw new ArgumentNullException("formName");
            if (xmlString == null)
                throw new ArgumentNullException("xmlString");

            // Load returns null when no document exists; this method only updates an existing
            // document, so a missing one throws as in GetXml.
            FormDocument doc = Load(metaClassName, formName);
            if (doc == null)
                throw new ArgumentOutOfRangeException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Cannot load FormDocument(metaClassName = '{0}', formName = '{1}')", metaClassName, formName));
            // The text is parsed into a FormTable and serialized again by Save, so the stored XML
            // is the serializer's output and not the exact input string. Name, MetaUITypeId and Id
            // keep their loaded values.
            doc.FormTable = McXmlSerializer.GetObject<FormTable>(xmlString);
            doc.Save();
        }
        #endregion

        #region GetFormTableXml
        public string GetFormTableXml()
        {
            return McXmlSerializer.GetString<FormTable>(this.FormTable);
        }
        #endregion

        #region LoadFormTableFromXml
        /// <summary>
        /// Replaces only the in-memory layout; Save must be called to write it to the row.
        /// </summary>
        public void LoadFormTableFromXml(string xmlString)
        {
            this.FormTable = McXmlSerializer.GetObject<FormTable>(xmlString);
        }
        #endregion

        #region GetFormDocumentNames()
        /// <summary>
        /// Gets the form document names.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <returns></returns>
        [Obsolete]
        public static string[] GetFormDocumentNames(string metaClassName)
        {
            List<string> docNames = new List<string>();

            // Collects the name of every row for the class, in the order that List returns them.
            foreach (mcweb_FormDocumentRow row in mcweb_FormDocumentRow.List(FilterElement.EqualElement("MetaClassName", metaClassName)))
                docNames.Add(row.FormDocumentName);

            return docNames.ToArray();
        }

        public static FormDocument[] GetFormDocuments(string metaClassName)
        {
            List<FormDocument> docNames = new List<FormDocument>();

            // Each listed row is read again by id through Load(int), so every document is built
            // from a fresh read of its row.
            foreach (mcweb_FormDocumentRow row in mcweb_FormDocumentRow.List(FilterElement.EqualElement("MetaClassName", metaClassName)))
                docNames.Add(FormDocument.Load(row.FormDocumentId));

            return docNames.ToArray();
        }
        #endregion

        #region Delete()
        /// <summary>
        /// Deletes this object.
        /// </summary>
        public void Delete()
        {
            // A document that was never loaded or saved has no id, so nothing is deleted. _id is
            // left as it was after the call.
            if (_id.HasValue)
            {
                mcweb_FormDocumentRow.Delete(_id.Value);    
            }
        }
        #endregion
    }
}
