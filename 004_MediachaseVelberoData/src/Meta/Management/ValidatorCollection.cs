/*
 * Keeps an ordered list of validators and tracks whether the list or any validator in it has
 * changed. Every insert, set, remove or clear raises the collection's own flag through the
 * CollectionBase completion hooks. IsChanged also asks each validator, and AcceptChanges resets
 * each validator before clearing the flag.
 */
namespace Mediachase.Velbero.Data.Meta.Management
{
	using System;
	using System.Collections;

	[Serializable]
	public class ValidatorCollection : CollectionBase, IChangeTracking
	{
		/// <summary>
		/// Set by the completion hooks, so Add through List.Add also counts as a change.
		/// </summary>
		bool _isChanged = false;

		public ValidatorCollection()
		{
		
		}

		public void Insert( int index, Validator validator )
		{
			this.List.Insert(index, validator );
		}

		public int Add( Validator validator )
		{
			return this.List.Add( validator );
		}

		public void Add( ValidatorCollection validators )
		{
			// Adds the items one at a time, so each item fires its own insert hook.
			foreach (Validator validator in validators)
				this.Add(validator);
		}

		public void Remove(Validator validator)
		{
			this.List.Remove( validator );
		}

		protected override void OnClearComplete()
		{
			SetChanged();
			base.OnClearComplete ();
		}

		protected override void OnRemoveComplete(int index,Object value) 		
		{
			SetChanged();
			base.OnRemoveComplete (index,value);
		}

		protected override void OnSetComplete(int index,object oldValue,object newValue) 		
		{
			SetChanged();
			base.OnSetComplete (index,oldValue, newValue);
		}

		protected override void OnInsertComplete(int index,object value) 		
		{
			SetChanged();
			base.OnInsertComplete (index,value);
		}

		public Validator this[int index]
		{
			get
			{
				return (Validator)(this.List[index]);
			}
		}

		public int IndexOf( Validator validator )
		{
			return this.List.IndexOf( validator );
		}

		public bool Contains( Validator validator )
		{
			return this.List.Contains( validator );
		}

		private void SetChanged()
		{
			_isChanged = true;
		}

		#region IChangeTracking Members

		bool IChangeTracking.IsChanged
		{
			get
			{
				if(_isChanged) return true;

				foreach(Validator validator in this)
				{
					// Each item must implement IChangeTracking, or this cast throws.
					if(((IChangeTracking)validator).IsChanged)
						return true;
				}

				return false;
			}
		}

		void IChangeTracking.AcceptChanges()
		{
			foreach(Validator validator in this)
			{
				((IChangeTracking)validator).AcceptChanges();
			}

			// Cleared last, after every validator has accepted its changes.
			_isChanged = false;
		}

		#endregion
	}
}
