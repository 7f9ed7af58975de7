using System;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Tree service installer: adds the tree fields (see <see cref="TreeNode"/>) to the class.
	/// The tree settings (scope field, scope index, context fields) are set with
	/// <see cref="TreeManager.SetTreeInfo(MetaClass, TreeServiceMetaClassInfo)"/>.
	/// </summary>
	public class TreeServiceInstaller : IBusinessObjectServiceInstaller
	{
		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeServiceInstaller"/> class.
		/// </summary>
		public TreeServiceInstaller()
		{
		}
		#endregion

		#region IBusinessObjectServiceInstaller Members
		string IBusinessObjectServiceInstaller.Name
		{
			get { return TreeService.ServiceName; }
		}

		string IBusinessObjectServiceInstaller.Description
		{
			get { return "Mediachase tree service"; }
		}

		void IBusinessObjectServiceInstaller.Register()
		{
		}

		bool IBusinessObjectServiceInstaller.CanInstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");
			return true;
		}

		void IBusinessObjectServiceInstaller.Install(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			using (MetaFieldBuilder builder = new MetaFieldBuilder(metaClass))
			{
				// No default value: a new object is in no tree and has no scope (null, not 0), as
				// the tree queries expect.
				builder.SetIsSystem(metaClass.CreateMetaField(TreeService.ParentIdFieldName, "Parent", "Integer", true, String.Empty, null));
				builder.SetIsSystem(metaClass.CreateMetaField(TreeNode.ScopeObjectIdFieldName, "Scope Object", "Integer", true, String.Empty, null));
				builder.SetIsSystem(metaClass.CreateMetaField(TreeService.ScopeIndexFieldName, "Scope Index", "Integer", true, String.Empty, null));
				builder.SetIsSystem(builder.CreateInteger(TreeService.OutlineLevelFieldName, "Outline Level", false, 0));
				// Null until the object is placed in the tree.
				builder.SetIsSystem(builder.CreateText(TreeService.OutlineNumberFieldName, "Outline Number", true, 255, false));
				builder.SetIsSystem(builder.CreateCheckBoxBoolean(TreeService.HasChildrenFieldName, "Has Children", false, false, "Has Children"));
				builder.SaveChanges();
			}
		}

		void IBusinessObjectServiceInstaller.Uninstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				metaClass.DeleteMetaField(TreeService.ParentIdFieldName);
				metaClass.DeleteMetaField(TreeNode.ScopeObjectIdFieldName);
				metaClass.DeleteMetaField(TreeService.ScopeIndexFieldName);
				metaClass.DeleteMetaField(TreeService.OutlineLevelFieldName);
				metaClass.DeleteMetaField(TreeService.OutlineNumberFieldName);
				metaClass.DeleteMetaField(TreeService.HasChildrenFieldName);
				editScope.SaveChanges();
			}
		}
		#endregion
	}
}
