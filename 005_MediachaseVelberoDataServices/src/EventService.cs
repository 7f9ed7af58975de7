using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// Logs events of a business object (state changed, comment added, ...). Event types are
	/// registered once for the application in the base event types class; each class with the
	/// service has its own event types class, which refers to the base types it has used, and its
	/// own events class. The events of one save of the owner share a group id.
	/// </summary>
	public class EventService : BaseBusinessObjectService
	{
		#region Const
		/// <summary>
		/// Name of service.
		/// </summary>
		public const string ServiceName = "McEventService";
		/// <summary>
		/// Name of the base event types class, shared by all classes.
		/// </summary>
		public const string BaseEventTypeMetaClassName = "McEventType";
		/// <summary>
		/// Postfix of the event types class of a class.
		/// </summary>
		public const string EventTypePostfix = "_EventType";
		/// <summary>
		/// Postfix of the events class of a class.
		/// </summary>
		public const string EventPostfix = "_Event";
		#endregion

		#region Fields
		/// <summary>
		/// Events created while the owner has no key yet; Save writes them once it has one.
		/// </summary>
		private List<KeyValuePair<string, MetaObject>> _pendingEvents = new List<KeyValuePair<string, MetaObject>>();
		/// <summary>
		/// The group of the events created until the owner is saved.
		/// </summary>
		private Guid _groupId = Guid.NewGuid();
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="EventService"/> class.
		/// </summary>
		public EventService()
		{
		}
		#endregion

		#region CreateEvent
		/// <summary>
		/// Creates an event of the owner. It is saved at once when the owner has a key, otherwise
		/// with the owner.
		/// </summary>
		/// <param name="eventTypeName">The name of a registered event type.</param>
		/// <param name="description">The description.</param>
		/// <param name="args">The event arguments, stored as XML; may be null.</param>
		/// <returns>The event object.</returns>
		/// <exception cref="EventServiceException">The event type is not registered.</exception>
		public MetaObject CreateEvent(string eventTypeName, string description, object args)
		{
			if (eventTypeName == null)
				throw new ArgumentNullException("eventTypeName");

			if (GetBaseEventType(eventTypeName) == null)
				throw new EventServiceException(String.Format(CultureInfo.InvariantCulture, "The event type '{0}' is not registered.", eventTypeName));

			MetaObject eventObject = new MetaObject(GetEventMetaClass(Owner.GetMetaType()));
			eventObject.Properties["Description"].Value = description;
			eventObject.Properties["GroupId"].Value = _groupId;
			eventObject.Properties["CreatorId"].Value = DataContext.Current.CurrentUserId;
			eventObject.Properties["Created"].Value = DateTime.UtcNow;

			if (args != null)
			{
				XmlSerializer serializer = new XmlSerializer(args.GetType());
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					serializer.Serialize(writer, args);
					eventObject.Properties["Args"].Value = writer.ToString();
				}
				eventObject.Properties["ArgsType"].Value = AssemblyUtil.GetTypeString(args.GetType());
			}

			if (Owner.PrimaryKeyId.HasValue)
				SaveEvent(eventTypeName, eventObject);
			else
				_pendingEvents.Add(new KeyValuePair<string, MetaObject>(eventTypeName, eventObject));

			return eventObject;
		}

		/// <summary>
		/// Gives the event the owner's key and its event type of the owner class, and saves it.
		/// </summary>
		private void SaveEvent(string eventTypeName, MetaObject eventObject)
		{
			eventObject.Properties["ObjectId"].Value = (int)Owner.PrimaryKeyId.Value;
			eventObject.Properties["EventTypeId"].Value = GetEventTypeId(Owner.GetMetaType(), eventTypeName);
			eventObject.Save();
		}
		#endregion

		#region BaseBusinessObjectService overrides
		/// <summary>
		/// Saves the events created before the owner had a key.
		/// </summary>
		protected override void Save()
		{
			foreach (KeyValuePair<string, MetaObject> item in _pendingEvents)
				SaveEvent(item.Key, item.Value);
			_pendingEvents.Clear();
		}

		/// <summary>
		/// Starts a new event group for the next save of the owner.
		/// </summary>
		protected override void AcceptChanges()
		{
			_groupId = Guid.NewGuid();
		}
		#endregion

		#region Event types
		/// <summary>
		/// Registers an event type, or updates the one with this name.
		/// </summary>
		/// <param name="eventTypeName">The event type name.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="description">The description.</param>
		/// <param name="isSystem">if set to <c>true</c> the event type is a system one.</param>
		/// <param name="place">The place of the events in an event group.</param>
		/// <param name="owner">The name of the service that registers the event type.</param>
		public static void RegisterEvent(string eventTypeName, string friendlyName, string description, bool isSystem, EventPlace place, string owner)
		{
			if (eventTypeName == null)
				throw new ArgumentNullException("eventTypeName");

			MetaObject eventType = GetBaseEventType(eventTypeName);
			if (eventType == null)
			{
				eventType = new MetaObject(DataContext.Current.GetMetaClass(BaseEventTypeMetaClassName));
				eventType.Properties["Name"].Value = eventTypeName;
			}

			eventType.Properties["FriendlyName"].Value = friendlyName;
			eventType.Properties["Description"].Value = description;
			eventType.Properties["IsSystem"].Value = isSystem;
			eventType.Properties["Place"].Value = (int)place;
			eventType.Properties["Owner"].Value = owner;
			eventType.Save();
		}

		/// <summary>
		/// Unregisters the event type; the event types of the classes that refer to it and their
		/// events are deleted with it.
		/// </summary>
		/// <param name="eventTypeName">The event type name.</param>
		public static void UnregisterEvent(string eventTypeName)
		{
			if (eventTypeName == null)
				throw new ArgumentNullException("eventTypeName");

			MetaObject eventType = GetBaseEventType(eventTypeName);
			if (eventType != null)
				eventType.Delete();
		}

		/// <summary>
		/// Deletes the event type of the class that refers to the registered type, and its events;
		/// the registered type stays for the other classes.
		/// </summary>
		internal static void UnregisterEvent(MetaClass metaClass, string eventTypeName)
		{
			foreach (MetaObject eventType in MetaObject.List(DataContext.Current.GetMetaClass(metaClass.Name + EventTypePostfix), FilterElement.EqualElement("Name", eventTypeName)))
				eventType.Delete();
		}

		private static MetaObject GetBaseEventType(string eventTypeName)
		{
			MetaObject[] eventTypes = MetaObject.List(DataContext.Current.GetMetaClass(BaseEventTypeMetaClassName), FilterElement.EqualElement("Name", eventTypeName));
			return eventTypes.Length > 0 ? eventTypes[0] : null;
		}

		/// <summary>
		/// Gets the id of the event type of the class that refers to the registered type; the first
		/// event of a type creates it.
		/// </summary>
		private static int GetEventTypeId(MetaClass metaClass, string eventTypeName)
		{
			MetaClass eventTypeMetaClass = DataContext.Current.GetMetaClass(metaClass.Name + EventTypePostfix);

			MetaObject[] eventTypes = MetaObject.List(eventTypeMetaClass, FilterElement.EqualElement("Name", eventTypeName));
			if (eventTypes.Length > 0)
				return eventTypes[0].PrimaryKeyId.Value;

			MetaObject eventType = new MetaObject(eventTypeMetaClass);
			eventType.Properties["Name"].Value = eventTypeName;
			eventType.Properties["BaseEventTypeId"].Value = (int)GetBaseEventType(eventTypeName).PrimaryKeyId.Value;
			eventType.Save();

			return eventType.PrimaryKeyId.Value;
		}

		/// <summary>
		/// Gets the events class of the specified class.
		/// </summary>
		private static MetaClass GetEventMetaClass(MetaClass metaClass)
		{
			return DataContext.Current.GetMetaClass(metaClass.Name + EventPostfix);
		}
		#endregion

		#region Tables
		/// <summary>
		/// Creates the base event types class unless it exists.
		/// </summary>
		/// <param name="mcm">The meta model.</param>
		/// <returns>The name of the base event types class.</returns>
		public static string CreateBaseEventTypesTable(MetaClassManager mcm)
		{
			if (mcm == null)
				throw new ArgumentNullException("mcm");

			if (mcm.MetaClasses[BaseEventTypeMetaClassName] == null)
			{
				MetaClass eventTypeMetaClass = mcm.CreateMetaClass(BaseEventTypeMetaClassName, "Event type", "Event types", "cls_" + BaseEventTypeMetaClassName);

				using (MetaFieldBuilder builder = new MetaFieldBuilder(eventTypeMetaClass))
				{
					builder.CreateText("Name", "Name", false, 100, true);
					eventTypeMetaClass.TitleFieldName = "Name";
					builder.CreateText("FriendlyName", "Friendly Name", true, 255, false);
					builder.CreateText("Description", "Description", true, 255, false);
					builder.CreateCheckBoxBoolean("IsSystem", "Is System", false, false, "Is System");
					builder.CreateInteger("Place", "Place", false, (int)EventPlace.Body);
					builder.CreateText("Owner", "Owner", true, 100, false);
					builder.SaveChanges();
				}
			}

			return BaseEventTypeMetaClassName;
		}

		/// <summary>
		/// Creates the event types class of a class: each of its objects refers to a base event type
		/// that the class has used.
		/// </summary>
		/// <param name="mcm">The meta model.</param>
		/// <param name="metaClassName">The name of the class with the event service.</param>
		/// <param name="baseEventTypesTable">The name of the base event types class.</param>
		/// <returns>The name of the event types class.</returns>
		public static string CreateMetaClassEventTypesTable(MetaClassManager mcm, string metaClassName, string baseEventTypesTable)
		{
			if (mcm == null)
				throw new ArgumentNullException("mcm");
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (baseEventTypesTable == null)
				throw new ArgumentNullException("baseEventTypesTable");

			string name = metaClassName + EventTypePostfix;
			MetaClass eventTypeMetaClass = mcm.CreateMetaClass(name, name, name, "cls_" + name);

			using (MetaFieldBuilder builder = new MetaFieldBuilder(eventTypeMetaClass))
			{
				builder.CreateText("Name", "Name", false, 100, true);
				eventTypeMetaClass.TitleFieldName = "Name";
				builder.CreateReference("BaseEventType", "Base Event Type", false, baseEventTypesTable, true);
				builder.SaveChanges();
			}

			return name;
		}

		/// <summary>
		/// Creates the events class of a class.
		/// </summary>
		/// <param name="mcm">The meta model.</param>
		/// <param name="metaClassName">The name of the class with the event service.</param>
		/// <param name="eventTypesTable">The name of the event types class of the class.</param>
		/// <returns>The name of the events class.</returns>
		public static string CreateEventsTable(MetaClassManager mcm, string metaClassName, string eventTypesTable)
		{
			if (mcm == null)
				throw new ArgumentNullException("mcm");
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");
			if (eventTypesTable == null)
				throw new ArgumentNullException("eventTypesTable");

			string name = metaClassName + EventPostfix;
			MetaClass eventMetaClass = mcm.CreateMetaClass(name, name, name, "cls_" + name);

			using (MetaFieldBuilder builder = new MetaFieldBuilder(eventMetaClass))
			{
				builder.CreateReference("EventType", "Event Type", false, eventTypesTable, true);
				builder.CreateInteger("ObjectId", "Object", false, 0);
				builder.CreateLongText("Description", "Description", true);
				builder.CreateLongText("Args", "Args", true);
				builder.CreateText("ArgsType", "Args Type", true, 255, false);
				builder.CreateGuid("GroupId", "Group", false);
				builder.CreateInteger("CreatorId", "Creator", false, -1);
				builder.CreateDateTime("Created", "Created", false, true);
				builder.SaveChanges();
			}

			return name;
		}

		/// <summary>
		/// Deletes the events class of a class.
		/// </summary>
		/// <param name="mcm">The meta model.</param>
		/// <param name="metaClassName">The name of the class with the event service.</param>
		public static void DeleteEventsTable(MetaClassManager mcm, string metaClassName)
		{
			if (mcm == null)
				throw new ArgumentNullException("mcm");
			if (metaClassName == null)
				throw new ArgumentNullException("metaClassName");

			mcm.DeleteMetaClass(metaClassName + EventPostfix);
		}

		/// <summary>
		/// Deletes the event types class of a class; with no class name, the base event types class.
		/// </summary>
		/// <param name="mcm">The meta model.</param>
		/// <param name="metaClassName">The name of the class with the event service, or null.</param>
		public static void DeleteEventTypesTable(MetaClassManager mcm, string metaClassName)
		{
			if (mcm == null)
				throw new ArgumentNullException("mcm");

			if (metaClassName != null)
				mcm.DeleteMetaClass(metaClassName + EventTypePostfix);
			else if (mcm.MetaClasses[BaseEventTypeMetaClassName] != null)
				mcm.DeleteMetaClass(BaseEventTypeMetaClassName);
		}
		#endregion
	}
}
