/*
 * Builds, in the constructor, an in-memory model of Task, its comment class Task_Comment, an event
 * type class and an Event class, each backed by a cls_ table. The tests run Comment and
 * CommentService against it, check that uninstalling the comment service selects only Task's
 * comment event types, and check how EventGroup sorts events and picks its creator. The collection
 * attribute puts this class with the others that register business object services, so xUnit runs
 * them one after another rather than in parallel.
 */
using System;
using System.Data;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Services;
using Mediachase.Velbero.Data.Sql;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Comments of 005 (the class Task_Comment of the in-memory class "Task", the comment service
	/// that holds them) and the event groups that events are shown in.
	/// </summary>
	[Collection("BusinessObjectServices")]
	public class CommentEventTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh model, and changes
		/// such as the installed services attribute set below do not carry over.
		/// </summary>
		private readonly MetaClassManager _model = InMemoryModel.NewModel();
		private readonly MetaClass _task;
		private readonly MetaClass _comment;

		public CommentEventTests()
		{
			_task = InMemoryModel.AddClass(_model, "Task");
			// ContainerId is a non-nullable reference whose MetaClassName attribute points it at
			// Task.
			MetaField container = InMemoryModel.Field("ContainerId", MetaFieldType.Reference, false);
			container.Attributes.Add("MetaClassName", "Task");
			_comment = InMemoryModel.AddClass(_model, "Task_Comment", InMemoryModel.Field("Title", MetaFieldType.Text, true),
				InMemoryModel.Field("Description", MetaFieldType.Text, true), container, InMemoryModel.Field("Rating", MetaFieldType.Integer, true));
			InMemoryModel.AddClass(_model, "Task_EventType", InMemoryModel.Field("Name", MetaFieldType.Text, false));
			InMemoryModel.AddClass(_model, "Event", InMemoryModel.Field("CreatorId", MetaFieldType.Integer, true), InMemoryModel.Field("Created", MetaFieldType.DateTime, true));
			// The second argument of each table is its key column, named after the class plus Id.
			// The event type table is needed because the uninstall test below selects from
			// cls_Task_EventType.
			InMemoryModel.Use(_model, InMemoryModel.Table("cls_Task", "TaskId"),
				InMemoryModel.Table("cls_Task_Comment", "Task_CommentId", InMemoryModel.Col("Title", SqlDbType.NVarChar), InMemoryModel.Col("Description", SqlDbType.NVarChar),
					InMemoryModel.Col("ContainerId", SqlDbType.Int), InMemoryModel.Col("Rating", SqlDbType.Int)),
				InMemoryModel.Table("cls_Task_EventType", "Task_EventTypeId", InMemoryModel.Col("Name", SqlDbType.NVarChar)),
				InMemoryModel.Table("cls_Event", "EventId", InMemoryModel.Col("CreatorId", SqlDbType.Int), InMemoryModel.Col("Created", SqlDbType.DateTime)));
		}

		[Theory]
		[InlineData("Task")]
		[InlineData("Task_Comment")]
		public void CommentsOfAClassAreInItsCommentClass(string givenClass)
		{
			// Whether given the owner class or the comment class itself, the lookup and the
			// comment's type must be the very same Task_Comment instance.
			Assert.Same(_comment, Comment.GetAssignedMetaClass(_model.MetaClasses[givenClass]));
			Assert.Same(_comment, new Comment(_model.MetaClasses[givenClass]).GetMetaType());
		}

		[Fact]
		public void CommentKnowsItsContainerAndItsOwnFields()
		{
			Comment comment = new Comment(_task);
			comment.ContainerId = 5;

			Assert.Equal(5, comment.ContainerId);
			// Of the four fields, only Rating is an extended property, so Title, Description and
			// ContainerId count as the comment's own fields.
			Assert.Equal(new[] { "Rating" }, Array.ConvertAll(comment.ExtendedProperties, p => p.Name));
		}

		[Fact]
		public void CommentHeldByTheServiceIsSavedOnlyWithItsOwner()
		{
			// Init ties the service to a Task business object before any comment is added.
			CommentService service = new CommentService();
			((IBusinessObjectService)service).Init(new BusinessObject(_task));
			Comment comment = new Comment(_task);
			Comment other = new Comment(_task);

			service.AddComment(comment);
			// Removing a comment the service never held raises no error and leaves the list as it
			// was, as the next assertion shows.
			service.RemoveComment(other);

			Assert.Equal(new[] { comment }, service.GetComments());
			Assert.True(((IChangeTracking)service).IsChanged);
			// A comment held by the service refuses Save and Delete on its own; it is stored only
			// with its owner.
			Assert.Throws<NotSupportedException>(() => comment.Save());
			Assert.Throws<NotSupportedException>(() => comment.Delete());
			service.RemoveComment(comment);
			Assert.Empty(service.GetComments());
		}

		/// <summary>
		/// Removing comments from a class with the event service deletes that class's comment
		/// event types, not the registered ones that the other classes use.
		/// </summary>
		[Fact]
		public void RemovingCommentsDeletesOnlyTheEventTypesOfTheClass()
		{
			// Service registration is process-wide and read from the example configuration.
			ServiceConfigurationTests.RegisterExampleServices();
			_task.Attributes["InstalledBusinessObjectServices"] = new[] { "McComment", EventService.ServiceName };
			// The uninstall runs inside a transaction. CaptureSelect returns the select script the
			// action issues, so its text and parameters can be checked.
			InMemoryModel.OpenTransaction();

			SqlScript select = InMemoryModel.CaptureSelect(() => BusinessObjectServiceManager.UninstallService(_task, "McComment"));

			Assert.Contains("FROM [cls_Task_EventType]", select.ToString());
			// The first parameter is the event type name the select filters on.
			Assert.Equal("Mediachase_CommentAdded", select.Parameters[0].Value);
		}

		[Fact]
		public void EventGroupListsEventsByPlaceAndTakesTheFirstCreator()
		{
			MetaClass eventClass = _model.MetaClasses["Event"];
			MetaObject first = new MetaObject(eventClass);
			first.Properties["CreatorId"].Value = 7;
			first.Properties["Created"].Value = new DateTime(2024, 5, 1);
			MetaObject second = new MetaObject(eventClass);
			second.Properties["CreatorId"].Value = 8;
			second.Properties["Created"].Value = new DateTime(2024, 5, 2);
			// Both events go to the body, so the header and footer lists stay null rather than
			// empty.
			EventGroup group = new EventGroup(Guid.NewGuid());

			group.AddEvent(first, EventPlace.Body);
			group.AddEvent(second, EventPlace.Body);

			Assert.Equal(new[] { first, second }, group.BodyEvents);
			Assert.Null(group.HeaderEvents);
			Assert.Null(group.FooterEvents);
			// CreatorId and Created come from the first event added (creator 7), not from the
			// second (creator 8).
			Assert.Equal(new object[] { 7, new DateTime(2024, 5, 1) }, new object[] { group.CreatorId, group.Created });
		}
	}
}
