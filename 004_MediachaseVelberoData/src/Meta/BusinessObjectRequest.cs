/*
 * Holds a request for a MetaObject, with a Uid that defaults to a fresh Guid and a string-keyed
 * form of loosely typed values. Typed helpers read and write form entries, and GetFormBlock builds
 * a new block initialized from this request.
 */
using System;

namespace Mediachase.Velbero.Data.Meta
{
	public class BusinessObjectRequest
	{
		private MetaObject _metaObject;
		private Guid _uid = Guid.NewGuid();
		private SerializableDictionary<string, object> _form = new SerializableDictionary<string, object>();

		public BusinessObjectRequest()
		{
			// do nothing
		}

		public Guid Uid
		{
			get
			{
				return _uid;
			}
			set
			{
				_uid = value;
			}
		}

		public MetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			set
			{
				_metaObject = value;
			}
		}

		public SerializableDictionary<string, object> Form
		{
			get
			{
				return _form;
			}
			set
			{
				_form = value;
			}
		}

		public T GetFormBlock<T>() where T:BusinessObjectRequestFormBlock, new()
		{
			T block = new T();
			block.Init(this);
			return block;
		}

		/// <summary>
		/// A missing key returns defaultValue, but a stored value of an incompatible type makes the
		/// cast throw InvalidCastException.
		/// </summary>
		public T GetFormItem<T>(string formItemName, T defaultValue)
		{
			object result;
			if (this.Form.TryGetValue(formItemName, out result))
				return (T)result;
			else
				return defaultValue;
		}

		public T GetFormItem<T>(string formItemName)
		{
			return this.GetFormItem<T>(formItemName, default(T));
		}

		public void SetFormItem<T>(string formItemName, T newValue)
		{
			this.Form[formItemName] = newValue;
		}
	}
}
