using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Schema
{
	/// <summary>
	/// Default comparer for <see cref="SyncCommand"/>.
	/// </summary>
	public class SyncCommandComparer : IComparer<SyncCommand>
	{
		SchemaDocument _schema = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncCommandComparer"/> class.
		/// </summary>
		public SyncCommandComparer()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncCommandComparer"/> class.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <exception cref="ArgumentNullException">Schema argument is null.</exception>
		public SyncCommandComparer(SchemaDocument schema)
		{
			// The parameterless constructor leaves Schema null, and Compare then throws until
			// Schema is assigned.
			if (schema == null)
				throw new ArgumentNullException("schema");
			this.Schema = schema;
		}

		/// <summary>
		/// Gets or sets the schema.
		/// </summary>
		/// <value>The schema.</value>
		public SchemaDocument Schema
		{
			get { return _schema; }
			set { _schema = value; }
		}

		/// <summary>
		/// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>
		/// Value Condition Less than zero<paramref name="x"/> is less than <paramref name="y"/>.
		/// Zero<paramref name="x"/> equals <paramref name="y"/>.
		/// Greater than zero<paramref name="x"/> is greater than <paramref name="y"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">One of the parameters is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Unknown SyncCommandType.</exception>
		public int Compare(SyncCommand x, SyncCommand y)
		{
			if (x == null)
				throw new ArgumentNullException("x");
			if (y == null)
				throw new ArgumentNullException("y");

			// Commands are ordered only by the order id of their command type and element, so two
			// commands with the same id compare equal and a sort may leave them in any relative
			// order.
			int ox = GetOrderIdByCommandType(x);
			int oy = GetOrderIdByCommandType(y);
			return ox.CompareTo(oy);
		}

		private int GetOrderIdByCommandType(SyncCommand cmd)
		{
			SyncCommandType commandType = cmd.Type;
			string schemaElementId = cmd.SchemaElementId;
			if (schemaElementId == null)
				throw new ArgumentNullException("schemaElementId");
			if (this.Schema == null)
				throw new ArgumentNullException("this.Schema");

			// Add and Remove read container order ids, so the element must be a SchemaContainer
			// for those types; a plain element or an id that is not found ends in a null
			// dereference rather than an argument exception.
			SchemaElement schemaElement = this.Schema.FindElement(schemaElementId);
			SchemaContainer schemaContainer = schemaElement as SchemaContainer;
			// int.MaxValue means no explicit order, which sorts the command after every element
			// that declares one.
			int orderId = int.MaxValue;
			switch (commandType)
			{
				case SyncCommandType.Add:
					orderId = schemaContainer.AddOrderId;
					break;
				case SyncCommandType.Remove:
					orderId = schemaContainer.RemoveOrderId;
					break;
				case SyncCommandType.Update:
					orderId = schemaElement.UpdateOrderId;
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown SyncCommandType");
			}

			// Only when the element gives no explicit order does its handler get to choose, so an
			// order id set on the element always wins over the handler.
			if (orderId == int.MaxValue && schemaElement.Handler != null)
			{
				orderId = schemaElement.Handler.GetSyncCommandOrderId(cmd);
			}

			return orderId;
		}
	}
}
