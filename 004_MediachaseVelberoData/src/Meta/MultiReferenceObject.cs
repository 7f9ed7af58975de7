/*
 * Represents one choice among the several reference fields that a multi-reference property spreads
 * over its owner MetaObject, each paired with a title field. Built from an owner property, Init
 * caches the first non-null reference as ActiveReference, ObjectId and ObjectTitle. SetValue and
 * Reset write back through the owner's properties, nulling every other reference field, and Sync
 * replays the cached choice onto the owner.
 */
using System;

namespace Mediachase.Velbero.Data.Meta
{
	using Data.Meta.Management;
	
	[Serializable]
	public class MultiReferenceObject
	{
		private MetaObjectProperty _ownerProperty;
		private MetaClass _activeReference;
		private PrimaryKeyId? _objectId;
		private string _objectTitle;

		public MultiReferenceObject(string activeReferenceName, PrimaryKeyId objectId)
			:this(DataContext.Current.GetMetaClass(activeReferenceName), objectId)
		{
		}

		public MultiReferenceObject(MetaClass activeReference, PrimaryKeyId objectId)
		{
			if (activeReference == null)
				throw new ArgumentNullException("activeReference");
			this.ActiveReference = activeReference;
			this.ObjectId = objectId;
			// The referenced object is loaded only to read its title field. OwnerProperty stays
			// null here, so Reset, SetValue, Sync and GetAvailableReferences throw until it is
			// assigned.
			this.ObjectTitle = new MetaObject(activeReference, objectId).Properties[activeReference.TitleFieldName].GetValue<string>();
		}

		public MultiReferenceObject(MetaObjectProperty ownerProperty)
		{
			this.OwnerProperty = ownerProperty;
			this.Init();
		}

		public MetaObjectProperty OwnerProperty 
		{
			get 
			{ 
				return this._ownerProperty; 
			}
			set 
			{
				this._ownerProperty = value; 
			}
		}

		public MetaClass ActiveReference
		{
			get
			{
				return _activeReference;
			}
			protected set
			{
				_activeReference = value;
			}
		}

		public PrimaryKeyId? ObjectId
		{
			get
			{
				return _objectId;
			}
			protected set
			{
				_objectId = value;
			}
		}

		public string ObjectTitle
		{
			get
			{
				return _objectTitle;
			}
			protected set
			{
				_objectTitle = value;
			}
		}

		public bool HasValue
		{
			get
			{
				return this._activeReference != null;
			}
		}
		
		protected virtual void Init()
		{
			MetaObject owner = this.OwnerProperty.OwnerMetaObject;
			foreach (MultiReferenceItem mri in MultiReferenceType.GetMultiReferenceItems(this.OwnerProperty.GetMetaType().GetMetaType()))
			{
				MetaField referenceMetaField = MultiReferenceType.GetReference(this.OwnerProperty.GetMetaType(), mri);
				// Item order decides which field wins if more than one is non-null. If none is,
				// the cached values stay null and HasValue is false.
				if (owner.Properties[referenceMetaField.Name].Value != null)
				{
					MetaField titleMetaField = MultiReferenceType.GetReferenceTitle(this.OwnerProperty.GetMetaType(), mri);

					this.ActiveReference = referenceMetaField.ReferenceToMetaClass;
					this.ObjectId = (PrimaryKeyId)owner.Properties[referenceMetaField.Name].Value;
					this.ObjectTitle = (string)owner.Properties[titleMetaField.Name].Value;
					return;
				}
			}
		}

		/// <summary>
		/// Clears reference.
		/// </summary>
		public virtual void Reset()
		{
			if (this.OwnerProperty == null)
				throw new ArgumentNullException("this.OwnerProperty");

			// The cached state is cleared before the owner fields, so it is already empty if a
			// property setter throws, for example when null is written to a non-nullable reference
			// field.
			ObjectId = null;
			ObjectTitle = null;
			ActiveReference = null;

			foreach (MultiReferenceItem mri in MultiReferenceType.GetMultiReferenceItems(this.OwnerProperty.GetMetaType().GetMetaType()))
			{
				MetaField referenceMetaField = MultiReferenceType.GetReference(this.OwnerProperty.GetMetaType(), mri);
				this.OwnerProperty.OwnerMetaObject.Properties[referenceMetaField.Name].Value = null;
			}
		}

		/// <summary>
		/// Clears the owner's reference fields without a MultiReferenceObject instance, so there is
		/// no cached state to reset.
		/// </summary>
		public static void Reset(MetaObjectProperty ownerProperty)
		{
			if (ownerProperty == null)
				throw new ArgumentNullException("ownerProperty");

			foreach (MultiReferenceItem mri in MultiReferenceType.GetMultiReferenceItems(ownerProperty.GetMetaType().GetMetaType()))
			{
				MetaField referenceMetaField = MultiReferenceType.GetReference(ownerProperty.GetMetaType(), mri);
				ownerProperty.OwnerMetaObject.Properties[referenceMetaField.Name].Value = null;
			}
		}

		public void SetValue(string metaClassName, PrimaryKeyId objectId)
		{
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			this.SetValue(DataContext.Current.GetMetaClass(metaClassName), objectId);
		}

		/// <summary>
		/// Sets reference.
		/// </summary>
		/// <param name="metaClass">Meta class.</param>
		/// <param name="objectId">Object id.</param>
		public virtual void SetValue(MetaClass metaClass, PrimaryKeyId objectId)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");
			if (this.OwnerProperty == null)
				throw new ArgumentNullException("this.OwnerProperty");

			ObjectId = null;
			ObjectTitle = null;
			ActiveReference = null;

			MetaObject owner = OwnerProperty.OwnerMetaObject;
			foreach (MultiReferenceItem mri in MultiReferenceType.GetMultiReferenceItems(this.OwnerProperty.GetMetaType().GetMetaType()))
			{
				MetaField referenceMetaField = MultiReferenceType.GetReference(this.OwnerProperty.GetMetaType(), mri);
				// Each field aimed at another class is nulled, so only fields pointing at
				// metaClass keep objectId. If no item matches, every field ends up null and
				// HasValue is false. If several items match, the last one's title is cached.
				if (referenceMetaField.ReferenceToMetaClass != metaClass)
				{
					owner.Properties[referenceMetaField.Name].Value = null;
					continue;
				}

				MetaField titleMetaField = MultiReferenceType.GetReferenceTitle(this.OwnerProperty.GetMetaType(), mri);
				owner.Properties[referenceMetaField.Name].Value = objectId;
				ActiveReference = metaClass;
				// ObjectId and ObjectTitle are read back from the owner rather than taken from the
				// arguments, so the title reflects the owner's state after the reference was
				// assigned.
				ObjectId = (PrimaryKeyId)owner.Properties[referenceMetaField.Name].Value;
				ObjectTitle = (string)owner.Properties[titleMetaField.Name].Value;
			}
		}

		public void Sync()
		{
			// HasValue guarantees ObjectId was set with ActiveReference in this class, so reading
			// .Value is expected to succeed.
			if (this.HasValue)
				this.SetValue(this.ActiveReference, this.ObjectId.Value);
			else
				this.Reset();
		}
		
		public MetaClass[] GetAvailableReferences()
		{
			if (this.OwnerProperty == null)
				throw new ArgumentNullException("this.OwnerProperty");

			return MultiReferenceType.GetAvailableReferences(this.OwnerProperty.GetMetaType().GetMetaType());
		}
	}

}
