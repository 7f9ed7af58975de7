/*
 * Installs and removes the comment service for a meta class. Install creates a companion
 * "<Name>_Comment" meta class with Title, Description and a Container reference back to the owner
 * class, all inside one meta-model edit scope that is saved at the end. If the class already has
 * the event service, Install also registers the comment event types. Uninstall unregisters the
 * class's comment events first, when the event service is present, and then deletes the companion
 * class.
 */
using System;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using System.Globalization;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Comment services installer.
	/// </summary>
	public class CommentServiceInstaller : IBusinessObjectServiceInstaller
	{
		#region .ctor()
		/// <summary>
		/// Initializes a new instance of the <see cref="CommentServiceInstaller"/> class.
		/// </summary>
		public CommentServiceInstaller()
		{
		}
		#endregion

		#region IBusinessObjectServiceInstaller Members
		string IBusinessObjectServiceInstaller.Name
		{
			get { return "McComment"; }
		}

		string IBusinessObjectServiceInstaller.Description
		{
			get { return "Mediachase comment service"; }
		}

		void IBusinessObjectServiceInstaller.Register()
		{
			CommentManager.Init();
		}

		bool IBusinessObjectServiceInstaller.CanInstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");
			// Any non-null class is accepted; a null class throws instead of returning false.
			return true;
		}

		void IBusinessObjectServiceInstaller.Install(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				// This name must match the one Comment.GetAssignedMetaClass builds, or comments
				// could not find their class. For owner "Task" it gives "Task_Comment" and the
				// fourth argument "cls_Task_Comment". The invariant culture keeps the name the
				// same under any thread culture.
				String className = String.Format(CultureInfo.InvariantCulture, "{0}_Comment", metaClass.Name);
				// create comments metaclass
				MetaClass commentMetaClass = DataContext.Current.MetaModel.CreateMetaClass(className, className, className, String.Format(CultureInfo.InvariantCulture, "cls_{0}", className));

				// create comments fields
				using (MetaFieldBuilder builder = new MetaFieldBuilder(commentMetaClass))
				{
					// Title
					builder.CreateText("Title", "Title", false, 255, false);
					// This is set after the Title field is created, so it names a field that
					// exists.
					commentMetaClass.TitleFieldName = "Title";

					// Description
					builder.CreateLongText("Description", "Description", false);

					// Reference to container metaclass (working for each object)
					builder.CreateReference("Container", "Container", false, metaClass.Name, false);

					// Saves the three new fields on the builder before the outer edit scope is
					// saved.
					builder.SaveChanges();
				}

				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McEventService"))
				{
					InstallEventServiceAddon(metaClass);
				}

				editScope.SaveChanges();
			}
		}

		void IBusinessObjectServiceInstaller.Uninstall(MetaClass metaClass)
		{
			if (metaClass == null) throw new ArgumentNullException("metaClass");

			using (MetaClassManagerEditScope editScope = DataContext.Current.MetaModel.BeginEdit())
			{
				String className = String.Format(CultureInfo.InvariantCulture, "{0}_Comment", metaClass.Name);
				// The event types are unregistered before the class is deleted, while the comment
				// class still exists.
				if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, "McEventService"))
				{
					UninstallEventServiceAddon(metaClass);
				}

				DataContext.Current.MetaModel.DeleteMetaClass(className);

				editScope.SaveChanges();
			}
		}
		#endregion

		internal static void InstallEventServiceAddon(MetaClass metaClass)
		{
			// The event types are registered under "McComment", the same value this installer
			// returns as its Name. The Added event goes in the body and the other two go in the
			// header.
			EventService.RegisterEvent("Mediachase_CommentAdded", "Mediachase comment added", "Comment added", true, EventPlace.Body, "McComment");
			EventService.RegisterEvent("Mediachase_CommentRemoved", "Mediachase comment removed", "Comment removed", true, EventPlace.Header, "McComment");
			EventService.RegisterEvent("Mediachase_CommentModified", "Mediachase comment modified", "Comment modified", true, EventPlace.Header, "McComment");
		}

		/// <summary>
		/// Deletes the comment event types of the class (its events go with them); the registered
		/// event types stay for the other classes that have the comment service.
		/// </summary>
		internal static void UninstallEventServiceAddon(MetaClass metaClass)
		{
			EventService.UnregisterEvent(metaClass, "Mediachase_CommentAdded");
			EventService.UnregisterEvent(metaClass, "Mediachase_CommentRemoved");
			EventService.UnregisterEvent(metaClass, "Mediachase_CommentModified");
		}
	}
}
