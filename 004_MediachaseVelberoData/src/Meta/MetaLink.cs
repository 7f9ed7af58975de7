using System;
using System.ComponentModel;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Reference from a property to another meta object by class name and id, with an optional Uid.
	/// It tracks changes for saving.
	/// </summary>
	public class MetaLink : IChangeTracking
	{
		private MetaObjectProperty _owner = null;
		private string _metaClassName = null;
		private int? _metaObjectId = null;
		private string _uid = null;
		/// <summary>
		/// Specifies whether target field is loaded
		/// </summary>
		private bool _isTargetLoaded = false;
		/// <summary>
		/// Target object
		/// </summary>
		private MetaObject _target = null;

		private bool _isChanged = false;

		#region Constructors
		internal MetaLink(MetaObjectProperty Owner)
		{
			_owner = Owner;
		}
		internal MetaLink(MetaObjectProperty Owner, int LinkId)
		{
			_owner = Owner;
			mcmd_MetaLinkRow row = new mcmd_MetaLinkRow(LinkId);
			_metaClassName = row.MetaClassName;
			_metaObjectId = row.MetaObjectId;
			_uid = row.Uid;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get
			{
				// Returns an empty string when TitleIndex is outside LinkedFieldList or the linked
				// field has no value.
				int idx = _owner.GetMetaType().LinkInformation.TitleIndex;
				if (idx < 0 || idx >= _owner.GetMetaType().LinkInformation.LinkedFieldList.Count)
					return String.Empty;

				return Convert.ToString(_owner.OwnerMetaObject.Properties[_owner.GetMetaType().LinkInformation.LinkedFieldList[idx]].Value);
			}
		}

		public string Uid
		{
			get
			{
				return _uid;
			}
			set
			{
				if (_uid != value)
				{
					_uid = value;
					RaiseChanged();
				}
			}
		}
		public string MetaClassName
		{
			get
			{
				return _metaClassName;
			}
			set
			{
				if (_metaClassName != value)
				{
					_metaClassName = value;
					_isTargetLoaded = false;
					RaiseChanged();
				}
			}
		}
		public int? MetaObjectId
		{
			get
			{
				return _metaObjectId;
			}
			set
			{
				if (_metaObjectId != value)
				{
					_metaObjectId = value;
					_isTargetLoaded = false;
					RaiseChanged();
				}
			}
		}
		/// <summary>
		/// True only when class name, object id and Uid are all null.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.MetaClassName == null && this.MetaObjectId == null && this.Uid == null;
			}
		}

		/// <summary>
		/// Shows whether the field value was exctracted from DB.
		/// </summary>
		public bool IsTargetLoaded
		{
			get
			{
				return _isTargetLoaded;
			}
		}

		/// <summary>
		/// Try to load target field
		/// </summary>
		protected virtual void TryLoadTarget()
		{
			if (this.HasTarget)
			{
				MetaClass metaClass = DataContext.Current.MetaModel.MetaClasses[_metaClassName];

				if (metaClass != null)
				{
					try
					{
						_target = MetaObjectActivator.CreateInstance(metaClass, _metaObjectId.Value);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine(ex);
					}
				}
			}
		}
		/// <summary>
		/// The Uid plays no part here; a class name and an object id are both required.
		/// </summary>
		public bool HasTarget
		{
			get
			{
				return this.MetaClassName != null && this.MetaObjectId != null;
			}
		}
		public MetaObject Target
		{
			get
			{
				// The target is loaded on the first read after the class name or id changes; later
				// reads use the stored object.
				if (!_isTargetLoaded)
				{
					this.TryLoadTarget();
					_isTargetLoaded = true;
				}

				return _target;
			}
			// Setting the target rewrites the class name and id and always marks the link changed,
			// even when the value is the same.
			set
			{
				_target = value;
				if (_target == null)
				{
					this.MetaClassName = null;
					this.MetaObjectId = null;
				}
				else
				{
					this.MetaClassName = _target.GetMetaType().Name;
					this.MetaObjectId = (int?)_target.PrimaryKeyId;
				}
				_isTargetLoaded = true;

				ReloadLinkedMetaField();
			}
		}

		protected void RaiseChanged()
		{
			_isChanged = true;
		}
		public bool IsChanged
		{
			get
			{
				return _isChanged;
			}
		}
		#endregion

		#region Methods
		public void AcceptChanges()
		{
			_isChanged = false;
		}

		/// <summary>
		/// Clearing Uid here matters: it makes IsEmpty true, which setting Target to null does not.
		/// </summary>
		public void Reset()
		{
			MetaClassName = null;
			MetaObjectId = null;
			Uid = null;
			ReloadLinkedMetaField();
		}

		/// <summary>
		/// Marks the link changed and asks the owning object to refresh the fields that depend on
		/// this link.
		/// </summary>
		public void ReloadLinkedMetaField()
		{
			RaiseChanged();
			this._owner.OwnerMetaObject.ReloadLinkedField(this._owner);
		}
		#endregion
	}
}
