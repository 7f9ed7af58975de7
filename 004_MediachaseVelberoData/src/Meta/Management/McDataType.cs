/*
 * Kinds of meta field data, each pinned to an explicit value from 0 to 17 in declaration order.
 */
using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
	public enum McDataType
	{
		Integer = 0,

		DateTime = 1,

		Guid = 2,

		Double = 3,

		Currency = 4,

		Boolean = 5,

		String = 6,

		File = 7,

		Enum = 8,

		Reference = 9,

		ReferencedField = 10,

		BackReference = 11,

		Card = 12,

		Identifier = 13,

		Link = 14,

		Aggregation = 15,

		Complex = 16,

		MultiReference = 17
	}
}
