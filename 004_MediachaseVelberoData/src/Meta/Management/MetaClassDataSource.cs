/*
 * Names a primary table and a list of extended tables. It reports changes through IChangeTracking
 * by combining its own flag, set by PrimaryTable, with the table list's tracking.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
	[Serializable]
	[XmlType("DataSource")]
    public class MetaClassDataSource : IChangeTracking
    {
		private bool _isChanged;

		private string _primaryTable = String.Empty;
		private StringCollection _tables = new StringCollection();

		public MetaClassDataSource()
		{
		}

		public string PrimaryTable
		{
			set { SetChanged(); _primaryTable = value; }
			get { return _primaryTable; }
		}

		public StringCollection ExtendedTables
		{
			get { return _tables; }
		}

		#region IChangeTracking Members
		private void SetChanged()
		{
			_isChanged = true;
		}

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			// This is true after any PrimaryTable assignment, even one to the same value, and
			// AcceptChanges clears both sources.
			get { return _isChanged || ((IChangeTracking)_tables).IsChanged; }
		}

		void IChangeTracking.AcceptChanges()
		{
			((IChangeTracking)_tables).AcceptChanges();
			_isChanged = false;
		}

		#endregion

		#endregion
	}
}
