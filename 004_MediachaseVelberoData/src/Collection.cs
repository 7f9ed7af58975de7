/*
 * A Collection<T> that raises a Changing event before, and a Changed event after, every insert,
 * replace, remove and clear, and sets a dirty flag whenever Changed is raised. The four overridden
 * hooks of the base collection wrap the real mutation between the two events, so Add, Insert,
 * indexer set, Remove and Clear all pass through them. AcceptChanges resets the flag. The explicit
 * IChangeTracking members forward to the protected virtual ones, so subclasses can alter both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Mediachase.Velbero.Data.Meta;
using IChangeTracking = Mediachase.Velbero.Data.Meta.IChangeTracking;

namespace Mediachase.Velbero.Data
{
	[Serializable]
	public class Collection<T>: System.Collections.ObjectModel.Collection<T>, IChangeTracking
	{
		private EventHandler<CollectionChangedEventArgs<T>> InnerChanging;
		private EventHandler<CollectionChangedEventArgs<T>> InnerChanged;
		private bool _isChanged;

		public event EventHandler<CollectionChangedEventArgs<T>> Changing
		{
			add { InnerChanging += value; }
			remove { InnerChanging -= value; }
		}

		public event EventHandler<CollectionChangedEventArgs<T>> Changed
		{
			add { InnerChanged += value; }
			remove { InnerChanged -= value; }
		}
		public Collection()
		{
		}

		protected virtual bool IsChanged
		{
			get { return _isChanged; }
			set { _isChanged = value; }
		}

		/// <summary>
		/// Adds items one at a time through Add, so each item raises its own pair of events.
		/// </summary>
		public virtual void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			foreach (T item in collection)
			{
				this.Add(item);
			}
		}

		public virtual T[] ToArray()
		{
			List<T> ar = new List<T>(this);
			return ar.ToArray();
		}

		#region Events

		private void RaiseChangedEvent(CollectionChangeType change, T item, T replacement)
		{
			OnChanged(new CollectionChangedEventArgs<T>(change, item, replacement));
		}

		/// <summary>
		/// The dirty flag is set before handlers run, so a Changed handler already sees IsChanged
		/// as true.
		/// </summary>
		protected virtual void OnChanged(CollectionChangedEventArgs<T> argument)
		{
			IsChanged = true;
			if (InnerChanged != null)
				InnerChanged(this, argument);
		}

		private void RaiseChangingEvent(CollectionChangeType change, T item, T replacement)
		{
			OnChanging(new CollectionChangedEventArgs<T>(change, item, replacement));
		}

		protected virtual void OnChanging(CollectionChangedEventArgs<T> argument)
		{
			if (InnerChanging != null)
			{
				InnerChanging(this, argument);
			}
		}
		#endregion

		#region IChangeTracking Members

		protected virtual void AcceptChanges()
		{
			IsChanged = false;
		}

		#endregion

		#region Collection overrites
		/// <summary>
		/// A Changing handler that throws stops the insert before the base collection changes, and
		/// Changed is then not raised.
		/// </summary>
		protected override void InsertItem(int index, T item)
		{
			RaiseChangingEvent(CollectionChangeType.Added, item, default(T));
			base.InsertItem(index, item);
			RaiseChangedEvent(CollectionChangeType.Added, item, default(T));
		}

		/// <summary>
		/// For a replace, the event's item is the old element and the replacement is the new one.
		/// </summary>
		protected override void SetItem(int index, T item)
		{
			T oldItem = this.Items[index];
			RaiseChangingEvent(CollectionChangeType.Replaced, oldItem, item);
			base.SetItem(index, item);
			RaiseChangedEvent(CollectionChangeType.Replaced, oldItem, item);
		}

		protected override void RemoveItem(int index)
		{
			T item = Items[index];
			RaiseChangingEvent(CollectionChangeType.Removed, item, default(T));
			base.RemoveItem(index);
			RaiseChangedEvent(CollectionChangeType.Removed, item, default(T));
		}

		/// <summary>
		/// Both items are default values, so handlers learn only that the whole collection was
		/// emptied.
		/// </summary>
		protected override void ClearItems()
		{
			RaiseChangingEvent(CollectionChangeType.Cleared, default(T), default(T));
			base.ClearItems();
			RaiseChangedEvent(CollectionChangeType.Cleared, default(T), default(T));
		}
		#endregion

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			get { return IsChanged; }
		}

		void IChangeTracking.AcceptChanges()
		{
			AcceptChanges();
		}

		#endregion
	}
}
