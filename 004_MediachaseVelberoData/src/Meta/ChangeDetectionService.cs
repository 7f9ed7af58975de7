using System;
using Mediachase.Velbero.Data;

using System.Runtime.CompilerServices;

namespace Mediachase.Velbero.Data.Meta
{
	public class ChangeDetectionService : BaseBusinessObjectService
	{
		#region Constructor

		public ChangeDetectionService()
		{
		}

		#endregion

		#region Fields

		public const string ServiceName = "McChangeDetection";

		/// <summary>
		/// Name of the created field: Created
		/// </summary>
		public const string CreatedFieldName = "Created";

		/// <summary>
		/// Name of the creator field: CreatorId
		/// </summary>
		public const string CreatorFieldName = "CreatorId";

		/// <summary>
		/// Name of the modification field: Modified
		/// </summary>
		public const string ModifiedFieldName = "Modified";

		/// <summary>
		/// Name of the modifier field: ModifierId
		/// </summary>
		public const string ModifierFieldName = "ModifierId";

		/// <summary>
		/// Occurs before the object is saved and indicates whether the modification is about to ocurr.
		/// </summary>
		public static event EventHandler<BusinessObjectEventArgs> ObjectModifying;

		/// <summary>
		/// Occurs after the object is modified. 
		/// </summary>
		public static event EventHandler<BusinessObjectEventArgs> ObjectModified;

		/// <summary>
		/// Indicates whether the modification will occur or occured 
		/// </summary>
		bool _detectModification = false;

		#endregion

		#region Properties

		protected bool ModificationDetected
		{
			get { return _detectModification; }
			set { _detectModification = value; }
		}

		public DateTime Created
		{
			get
			{
				return Owner.Properties[CreatedFieldName].GetValue<DateTime>();
			}
			set
			{
				Owner.Properties[CreatedFieldName].Value = value;
			}
		}

		public DateTime Modified
		{
			get
			{
				return Owner.Properties[ModifiedFieldName].GetValue<DateTime>();
			}
			set
			{
				Owner.Properties[ModifiedFieldName].Value = value;
			}
		}

		public object CreatorId
		{
			get { return Owner.Properties[CreatorFieldName].Value; }
			set { Owner.Properties[CreatorFieldName].Value = value; }
		}

		public object ModifierId
		{
			get { return Owner.Properties[ModifierFieldName].Value; }
			set { Owner.Properties[ModifierFieldName].Value = value; }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Occurs before the changes are saved into the database.
		/// </summary>
		protected override void PreSave()
		{
			base.PreSave();

			// The flag is reset on every save so that a result from an earlier save cannot raise
			// events for this one.
			ModificationDetected = false;
			DateTime changeTime = DateTime.UtcNow;

			// An object with no primary key is treated as new, so both the creation fields and the
			// modification fields are filled.
			if (!Owner.PrimaryKeyId.HasValue)
			{
				// New object
				this.ModificationDetected = true;

				// Fill the missing values
				if (!Owner.Properties[CreatedFieldName].IsChanged)
					Owner.Properties[CreatedFieldName].Value = changeTime;

				// While the system user is acting, the user ID fields are left as they are and the
				// current user is not written into them.
				if (!Owner.Properties[CreatorFieldName].IsChanged)
					if(!(DataContext.SystemUser == DataContext.Current.CurrentUserId))
						Owner.Properties[CreatorFieldName].Value = DataContext.Current.CurrentUserId;

				if (!Owner.Properties[ModifiedFieldName].IsChanged)
					Owner.Properties[ModifiedFieldName].Value = changeTime;

				if (!Owner.Properties[ModifierFieldName].IsChanged)
					if(!(DataContext.SystemUser == DataContext.Current.CurrentUserId))
						Owner.Properties[ModifierFieldName].Value = DataContext.Current.CurrentUserId;
			}
			else if (Owner.ObjectState == MetaObjectState.Modified)
			{
				// Possible modification
				this.ModificationDetected = true;

				if (!Owner.Properties[ModifiedFieldName].IsChanged)
					Owner.Properties[ModifiedFieldName].Value = changeTime;

				if (!Owner.Properties[ModifierFieldName].IsChanged)
					if (!(DataContext.SystemUser == DataContext.Current.CurrentUserId))
						Owner.Properties[ModifierFieldName].Value = DataContext.Current.CurrentUserId;
			}

			// ObjectModifying is raised after the stamps are applied, so listeners see the final
			// values before the write.
			if (this.ModificationDetected)
				RaiseObjectModifying();
		}

		protected override void Save()
		{
			// ObjectModified is raised only after base.Save returns, and it uses the flag that
			// PreSave set.
			base.Save();

			if (this.ModificationDetected)
				RaiseObjectModified();
		}

		/// <summary>
		/// Both events are static, so every handler receives events from all instances of the
		/// service. The sender is the service, and the object is passed in the event args.
		/// </summary>
		protected void RaiseObjectModifying()
		{
			if (ObjectModifying != null)
				ObjectModifying(this, new BusinessObjectEventArgs(this.Owner));
		}

		protected void RaiseObjectModified()
		{
			if (ObjectModified != null)
				ObjectModified(this, new BusinessObjectEventArgs(this.Owner));
		}
		#endregion

	}
}
