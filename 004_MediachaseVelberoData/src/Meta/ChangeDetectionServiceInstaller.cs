/*
 * Installs change detection on a meta class by adding the system fields Created, Modified,
 * CreatorId and ModifierId, and removes those four fields on uninstall. The type of the creator
 * and modifier fields comes from the userType parameter of the service registered as
 * McChangeDetection. CanInstall accepts any non-null meta class.
 */
using System;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Meta
{
	public class ChangeDetectionServiceInstaller : IBusinessObjectServiceInstaller
	{
		public ChangeDetectionServiceInstaller()
		{ }

		public string Name
		{
			get
			{
				return "McChangeDetection";
			}
		}

		public string Description
		{
			get
			{
				return "Detects object creation and modification.";
			}
		}

		#region IBusinessObjectServiceInstaller Members

		public void Register()
		{ }

		public bool CanInstall(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			return true;
		}

		public void Install(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// Settings come from the registered service info, not from this instance, so the
			// service must be registered under this name before Install runs.
			BusinessObjectServiceInfo info = BusinessObjectServiceManager.GetRegisteredService("McChangeDetection");
			using (MetaFieldBuilder builder = new MetaFieldBuilder(metaClass))
			{
				// Each created field is marked as a system field; all of them are saved together
				// by SaveChanges at the end of the builder block.
				builder.SetIsSystem(builder.CreateDateTime("Created", "{VelberoFramework.GlobalMetaInfo:Created}", false, true));
				builder.SetIsSystem(builder.CreateDateTime("Modified", "{VelberoFramework.GlobalMetaInfo:Modified}", false, true));

				// Determine type
				string userType = info.Parameters["userType"];
				// Lower-casing makes the match case-insensitive; a null or empty value falls
				// through to the default case.
				if (!String.IsNullOrEmpty(userType))
					userType = userType.ToLower();

				// For example, userType 'Guid' becomes 'guid' and creates Guid fields, while an
				// unknown value such as 'long' creates integer fields just as 'integer' does.
				switch (userType)
				{
					case "integer":
						builder.SetIsSystem(builder.CreateInteger("CreatorId", "{VelberoFramework.GlobalMetaInfo:Creator}", false, -1));
						builder.SetIsSystem(builder.CreateInteger("ModifierId", "{VelberoFramework.GlobalMetaInfo:Modifier}", false, -1));
						break;
					case "string":
						// Text ids are limited to 50 characters.
						builder.SetIsSystem(builder.CreateText("CreatorId", "{VelberoFramework.GlobalMetaInfo:Creator}", false, 50, false));
						builder.SetIsSystem(builder.CreateText("ModifierId", "{VelberoFramework.GlobalMetaInfo:Modifier}", false, 50, false));
						break;
					case "guid":
						builder.SetIsSystem(builder.CreateGuid("CreatorId", "{VelberoFramework.GlobalMetaInfo:Creator}", false));
						builder.SetIsSystem(builder.CreateGuid("ModifierId", "{VelberoFramework.GlobalMetaInfo:Modifier}", false));
						break;
					default:
						builder.SetIsSystem(builder.CreateInteger("CreatorId", "{VelberoFramework.GlobalMetaInfo:Creator}", false, -1));
						builder.SetIsSystem(builder.CreateInteger("ModifierId", "{VelberoFramework.GlobalMetaInfo:Modifier}", false, -1));
						break;
				}

				builder.SaveChanges();
			}
		}

		public void Uninstall(MetaClass metaClass)
		{
			if (metaClass == null)
				throw new ArgumentNullException("metaClass");

			// Deletes by fixed names, so the same four fields are removed whatever userType was at
			// install time.
			metaClass.DeleteMetaField("Created");
			metaClass.DeleteMetaField("Modified");
			metaClass.DeleteMetaField("CreatorId");
			metaClass.DeleteMetaField("ModifierId");
		}

		#endregion
	}
}
