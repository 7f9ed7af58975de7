using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta.Management
{
	public class TriggerContext
	{
		#region Properties

		/// <summary>
		/// One context per thread; a thread where no context was set sees null.
		/// </summary>
		[ThreadStatic]
		private static TriggerContext _current = null;
		/// <summary>
		/// Gets the <see cref="TriggerContext"/> associated with the current thread
		/// </summary>
		/// <value>The trigger context.</value>
		public static TriggerContext Current
		{
			get
			{
				return _current;
			}
			internal set
			{
				_current = value;
			}
		}

		private Guid _transactionId;

		private Trigger _trigger = null;
		public Trigger Trigger
		{
			get
			{
				return _trigger;
			}
			set
			{
				_trigger = value;
			}
		}

		private TriggerParameter _param = null;
		public TriggerParameter Parameter
		{
			get
			{
				return _param;
			}
			set
			{
				_param = value;
			}
		}

		public Guid TransactionId
		{
			get
			{
				return _transactionId;
			}
			set
			{
				_transactionId = value;
			}
		}

		/// <summary>
		/// Free-form storage shared by code running under the same trigger context; a missing key
		/// gives null.
		/// </summary>
		private Hashtable _innerDic = new Hashtable();
		/// <summary>
		/// Gets the <see cref="System.Object"/> with the specified key.
		/// </summary>
		/// <value></value>
		public object this[string key]
		{
			get
			{
				return _innerDic[key];
			}
			set
			{
				_innerDic[key] = value;
			}
		}

		#endregion

		public TriggerContext(Guid transactionUid)
		{
			_transactionId = transactionUid;
		}
	}
}
