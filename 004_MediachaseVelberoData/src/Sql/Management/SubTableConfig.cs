/*
 * Groups a TableConfig with a prefix, a Relationship and an optional additional join condition,
 * all as settable properties. The three-argument constructor leaves AdditionalJoinCondition null,
 * and the parameterless one leaves every field null for setup one property at a time.
 */
namespace Mediachase.Velbero.Data.Sql.Management
{
	public class SubTableConfig
	{
		TableConfig _mcTableConfig;
		string _prefix = null;
		Relationship _relationship = null;
		string _additonalJoinCondition = null;
	
		public SubTableConfig()
		{
			// Do nothing
		}

		public SubTableConfig(string prefix, TableConfig config, Relationship relationship)
		{
			this._mcTableConfig = config;
			this._prefix = prefix;
			this._relationship = relationship;
		}

		public TableConfig TableConfig
		{
			get
			{
				return _mcTableConfig;
			}
			set
			{
				_mcTableConfig = value;
			}
		}

		public string Prefix
		{
			get
			{
				return _prefix;
			}
			set
			{
				_prefix = value;
			}
		}

		public Relationship Relationship
		{
			get
			{
				return _relationship;
			}
			set
			{
				_relationship = value;
			}
		}

		public string AdditionalJoinCondition
		{
			get
			{
				return _additonalJoinCondition;
			}
			set
			{
				_additonalJoinCondition = value;
			}
		}
	}
}
