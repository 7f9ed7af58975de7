namespace Mediachase.Velbero.Data.Meta.Management
{
	/// <summary>
	/// Meta field installer used for multivalued dictionaries (multivalued enums)
	/// </summary>
	public class MultiReferenceMetaFieldInstaller: IMetaFieldInstaller
	{
		#region CTOR
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiReferenceMetaFieldInstaller"/> class.
		/// </summary>
		public MultiReferenceMetaFieldInstaller()
		{
		}
		#endregion
		#region Method
		#region OnAssignDataSource
		/// <summary>
		/// Called when [assign data source].
		/// </summary>
		/// <param name="field">The field.</param>
		protected virtual void OnAssignDataSource(MetaField field)
		{
			// Creates one reference column for each class the multi-reference type can point to.
			// Each column is named as the field name followed by the item's ReferenceName.
			MultiReferenceItem[] multiReferenceItems = MultiReferenceType.GetMultiReferenceItems(field.GetMetaType());
			using (MetaFieldBuilder builder = new MetaFieldBuilder(field.Owner))
			{
				foreach (MultiReferenceItem item in multiReferenceItems)
					builder.CreateReference(field.Name + item.ReferenceName, item.ReferenceFriendlyName, true, item.MetaClassName, false);

				// The builder's changes are saved once after all references are added, so the
				// columns are created together.
				builder.SaveChanges();
			}
		}
		#endregion
		#region OnAssignValidators
		/// <summary>
		/// Called when [assign validators].
		/// </summary>
		/// <param name="field">The field.</param>
		protected virtual void OnAssignValidators(MetaField field)
		{
		}
		#endregion
		#region OnUpdateDataSource
		/// <summary>
		/// Called when [update data source].
		/// </summary>
		/// <param name="field">The field.</param>
		protected virtual void OnUpdateDataSource(MetaField field)
		{
		}
		#endregion
		#region OnUpdateValidators
		/// <summary>
		/// Called when [update validators].
		/// </summary>
		/// <param name="field">The field.</param>
		protected virtual void OnUpdateValidators(MetaField field)
		{
		}
		#endregion

		#region OnRemoveDataSource
		/// <summary>
		/// Called when [remove data source].
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="field">The field.</param>
		protected virtual void OnRemoveDataSource(MetaClass owner, MetaField field)
		{
			// Deletes the reference columns that OnAssignDataSource created, looked up through the
			// same multi-reference items of the field's type.
			MultiReferenceItem[] multiReferenceItems = MultiReferenceType.GetMultiReferenceItems(field.GetMetaType());
			foreach (MultiReferenceItem item in multiReferenceItems)
				owner.DeleteMetaField(MultiReferenceType.GetReference(owner, field.Name, item));
		}
		#endregion

		#region OnRemoveValidators
		/// <summary>
		/// Called when [remove validators].
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="field">The field.</param>
		protected virtual void OnRemoveValidators(MetaClass owner, MetaField field)
		{
		}
		#endregion
		#endregion
		#region IMetaFieldInstaller Members

		void IMetaFieldInstaller.AssignDataSource(MetaField field)
		{
			OnAssignDataSource(field);
		}

		void IMetaFieldInstaller.AssignValidators(MetaField field)
		{
			OnAssignValidators(field);
		}

		void IMetaFieldInstaller.UpdateDataSource(MetaField field)
		{
			OnUpdateDataSource(field);
		}

		void IMetaFieldInstaller.UpdateValidators(MetaField field)
		{
			OnUpdateValidators(field);
		}

		void IMetaFieldInstaller.RemoveDataSource(MetaClass owner, MetaField field)
		{
			OnRemoveDataSource(owner, field);
		}

		void IMetaFieldInstaller.RemoveValidators(MetaClass owner, MetaField field)
		{
			OnRemoveValidators(owner, field);
		}
		#endregion
	}
}
