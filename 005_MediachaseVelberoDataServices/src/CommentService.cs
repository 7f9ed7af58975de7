using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Meta;

namespace Mediachase.Velbero.Data.Services
{
	/// <summary>
	/// The "McComment" business object service: holds the comments of its owner (the objects of
	/// the owner's comment class whose ContainerId is the owner) and saves them with the owner,
	/// logging an event for each added, modified and removed comment when the owner has the event
	/// service.
	/// </summary>
	public class CommentService : BaseBusinessObjectService
	{
		#region Const
		/// <summary>
		/// Name of service.
		/// </summary>
		public const string ServiceName = "McComment";
		/// <summary>
		/// Comment added event.
		/// </summary>
		public const string CommentAddedEvent = "Mediachase_CommentAdded";
		/// <summary>
		/// Comment removed event.
		/// </summary>
		public const string CommentRemovedEvent = "Mediachase_CommentRemoved";
		/// <summary>
		/// Comment modified event.
		/// </summary>
		public const string CommentModifiedEvent = "Mediachase_CommentModified";
		#endregion

		#region Fields
		private List<Comment> _comments = new List<Comment>();
		/// <summary>
		/// Comments removed since the last save; Save deletes them.
		/// </summary>
		private List<Comment> _removedComments = new List<Comment>();
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="CommentService"/> class.
		/// </summary>
		public CommentService()
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Gets the comments of the owner, the unsaved ones included.
		/// </summary>
		/// <returns>The comments.</returns>
		public Comment[] GetComments()
		{
			return _comments.ToArray();
		}

		/// <summary>
		/// Adds a new comment; it is saved with the owner.
		/// </summary>
		/// <param name="comment">The comment.</param>
		public void AddComment(Comment comment)
		{
			if (comment == null)
				throw new ArgumentNullException("comment");

			comment.AssignedWithService = true;
			_comments.Add(comment);
		}

		/// <summary>
		/// Removes a comment; it is deleted when the owner is saved.
		/// </summary>
		/// <param name="comment">The comment.</param>
		public void RemoveComment(Comment comment)
		{
			if (comment == null)
				throw new ArgumentNullException("comment");

			if (_comments.Remove(comment))
				_removedComments.Add(comment);
		}
		#endregion

		#region BaseBusinessObjectService overrides
		/// <summary>
		/// Loads the comments of a saved owner.
		/// </summary>
		/// <param name="owner">The owner.</param>
		protected override void Init(BusinessObject owner)
		{
			base.Init(owner);

			if (Owner.PrimaryKeyId.HasValue)
			{
				foreach (Comment comment in Comment.List(Owner.GetMetaType(), FilterElement.EqualElement("ContainerId", Owner.PrimaryKeyId.Value)))
				{
					comment.AssignedWithService = true;
					_comments.Add(comment);
				}
			}
		}

		/// <summary>
		/// Deletes the removed comments and saves the new and changed ones (after the owner, so a
		/// new owner has its key).
		/// </summary>
		protected override void Save()
		{
			foreach (Comment comment in _removedComments)
			{
				if (comment.PrimaryKeyId.HasValue)
				{
					comment.InnerDelete();
					CreateEvent(CommentRemovedEvent, comment);
				}
			}
			_removedComments.Clear();

			foreach (Comment comment in _comments)
			{
				if (!comment.PrimaryKeyId.HasValue)
				{
					comment.ContainerId = Owner.PrimaryKeyId.Value;
					comment.InnerSave();
					CreateEvent(CommentAddedEvent, comment);
				}
				else if (comment.IsChanged)
				{
					comment.InnerSave();
					CreateEvent(CommentModifiedEvent, comment);
				}
			}
		}

		/// <summary>
		/// Deletes the comments with their owner.
		/// </summary>
		protected override void Delete()
		{
			foreach (Comment comment in _comments)
			{
				if (comment.PrimaryKeyId.HasValue)
					comment.InnerDelete();
			}
			foreach (Comment comment in _removedComments)
			{
				if (comment.PrimaryKeyId.HasValue)
					comment.InnerDelete();
			}
		}

		/// <summary>
		/// Gets a value indicating whether comments were added, changed or removed.
		/// </summary>
		protected override bool IsChanged
		{
			get
			{
				if (_removedComments.Count > 0)
					return true;

				foreach (Comment comment in _comments)
				{
					if (!comment.PrimaryKeyId.HasValue || comment.IsChanged)
						return true;
				}

				return false;
			}
		}
		#endregion

		private void CreateEvent(string eventTypeName, Comment comment)
		{
			EventService service = Owner.GetService<EventService>();
			if (service != null)
				service.CreateEvent(eventTypeName, comment.Title, null);
		}
	}
}
