/*
 * Installs and removes the event service, registered as McEventService, on a meta class. Install
 * rejects a null class or one that already has the service, then builds three tables in one meta
 * model edit scope. Uninstall deletes them in a scope of its own. Register does nothing, and
 * CanInstall accepts any class.
 */
#region Using directives
using System;
using System.Data;
using System.Xml.XPath;
using System.Globalization;
using System.Resources;
using System.Reflection;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql.Management;
using Mediachase.Velbero.Data.Sql;

#endregion

namespace Mediachase.Velbero.Data.Services
{
    public class EventServiceInstaller : IBusinessObjectServiceInstaller
    {
        #region Fields
        ResourceManager _resourceManager;
        #endregion

        #region Property
        public string Name
        {
            get { return "McEventService"; }
        }

        public string Description
        {
            get { return String.Empty; }
        }
        #endregion

        #region Constructors
        public EventServiceInstaller()
        {
            // Reads strings from the EventService resources of this assembly. Install uses it for
            // the already-installed message, localized by the current UI culture.
            _resourceManager = new ResourceManager("EventService", Assembly.GetExecutingAssembly());
        }
        #endregion

        #region IBusinessObjectServiceInstaller Members

        public void Register()
        {
        }

        public bool CanInstall(MetaClass metaClass)
        {
            return true;
        }

        public void Install(Velbero.Data.Meta.Management.MetaClass metaClass)
        {
            if (metaClass == null)
                throw new ArgumentNullException("metaClass");
            if (BusinessObjectServiceManager.IsServiceInstalled(metaClass, Name))
                throw new ArgumentException(_resourceManager.GetString("serviceAlreadyInstalled", CultureInfo.CurrentUICulture), "metaClass");

            MetaClassManager mcm = DataContext.Current.MetaModel;

            using (MetaClassManagerEditScope scope = mcm.BeginEdit())
            {
                // Each create call returns a table name that the next call takes, so the order is
                // fixed: base event types, then this class's event types, then events.
                string baseEventTypesTable = EventService.CreateBaseEventTypesTable(mcm);
                string eventTypesTable = EventService.CreateMetaClassEventTypesTable(mcm, metaClass.Name, baseEventTypesTable);
                EventService.CreateEventsTable(mcm, metaClass.Name, eventTypesTable);

                // Commits all three tables together. An exception before this line leaves the
                // scope without SaveChanges.
                scope.SaveChanges();
            }

            return;
        }

        public void Uninstall(MetaClass metaClass)
        {
            string mcName = null;
            if (metaClass != null)
                mcName = metaClass.Name;
            MetaClassManager mcm = DataContext.Current.MetaModel;

            using (MetaClassManagerEditScope scope = mcm.BeginEdit())
            {
                // A null class is accepted here: mcName stays null, the events table step is
                // skipped, and only the event types deletion runs.
                if (metaClass != null)
                    EventService.DeleteEventsTable(mcm, mcName);
                EventService.DeleteEventTypesTable(mcm, mcName);
                scope.SaveChanges();
            }
        }
        #endregion
    }
}
