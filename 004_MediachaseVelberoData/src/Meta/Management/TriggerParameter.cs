/*
 * Carries a MetaObject, a state and a transaction id as plain settable properties.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	public class TriggerParameter
	{
		private MetaObject _metaObject;
		private MetaObjectState _state;
		private Guid _tranId;

		public TriggerParameter()
		{

		}

		/// <summary>
		/// Reads State from metaObject.ObjectState at construction, so metaObject must not be null
		/// here.
		/// </summary>
		public TriggerParameter(MetaObject metaObject)
		{
			_metaObject = metaObject;
			_state = metaObject.ObjectState;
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

		public MetaObjectState State
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		public Guid TransactionId
		{
			get
			{
				return _tranId;
			}
			set
			{
				_tranId = value;
			}
		}
	}
}
