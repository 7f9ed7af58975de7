/*
 * Holds an integer handle and an editable string value, and marks itself changed only when the
 * value is set through IAggregatedValue.
 */
namespace Mediachase.Velbero.Data.Meta
{
	public class MetaIdentifierValue : IAggregatedValue, IChangeTracking
	{
		private int _id;
		private string _value;
		private bool _isChanged = false;

		public MetaIdentifierValue(int id, string value)
		{
			_id = id;
			_value = value;
		}

		public int Handle
		{
			get { return _id; }
		}

		public string Value
		{
			get { return _value; }
			// Setting Value directly leaves IsChanged untouched; only IAggregatedValue.SetValue
			// raises the flag.
			set { _value = value; }
		}

		#region IAggregatedValue
		object IAggregatedValue.GetValue()
		{
			return _value;
		}

		void IAggregatedValue.SetValue(object value)
		{
			_isChanged = true;
			_value = (string)value;
		}
		#endregion

		#region IChangeTracking Members

		public bool IsChanged
		{
			get { return _isChanged; }
		}

		public void AcceptChanges()
		{
			// Clears the flag only; the value is neither restored nor saved.
			_isChanged = false;
		}

		#endregion
	}
}
