using System;
using System.Collections;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// This is utility class to check if MetaSaveContext has been previously invoked.
	/// Used by IMetaObject implementations to prevent stack overflow.
	/// </summary>
	public class ChangedObjectStack
	{
		/// <summary>
		/// Keys are strings of the form "type::key" for change-tracking objects, mapped to a set of
		/// their changed fields. Any other object is its own key with a null value.
		/// </summary>
		private Hashtable _objectHash = new Hashtable();

		public ChangedObjectStack()
		{
		}
		/// <summary>
		/// Throws RecursionException when the same object is added again with a field that is
		/// already recorded. New fields on the same object are merged without error.
		/// </summary>
		public void Add(object obj)
		{
			// handle IMetaObjectChangeTrackings
			if (obj is IMetaObjectChangeTracking)
			{
				Type objType = obj.GetType();
				int objPkId = ((IMetaObjectChangeTracking)obj).PrimaryKeyId;

				string[] changedFields = ((IMetaObjectChangeTracking)obj).GetChangedFields();

				string key = CreateStringKey(objType, objPkId);

				// On the first add, the changed fields are stored without any check. If
				// GetChangedFields returns the same name twice, Hashtable.Add throws
				// ArgumentException.
				if (!_objectHash.ContainsKey(key))
				{
					Hashtable changedFieldHash = new Hashtable();

					// add changed fields to hashtable
					foreach (string field in changedFields)
						changedFieldHash.Add(field, null);

					_objectHash.Add(key, changedFieldHash);
				}
				else
				{
					Hashtable changedFieldHash = (Hashtable)_objectHash[key];

					// add changed fields to hashtable
					foreach (string field in changedFields)
					{
						if (changedFieldHash.ContainsKey(field))
						{
							throw new RecursionException();
						}
						else
						{
							changedFieldHash.Add(field, null);
						}
					}
				}
			}
			else
			{
				// handle other stuff
				if (_objectHash.ContainsKey(obj))
					throw new RecursionException();

				_objectHash.Add(obj, null);
			}
		}

		/// <summary>
		/// The type name and key together identify an object, so two instances of one record count
		/// as the same object. For example, type "A.B" with key 7 gives "A.B::7".
		/// </summary>
		private static string CreateStringKey(Type type, int primaryKeyId)
		{
			return type.FullName + "::" + primaryKeyId;
		}
	}
}
