/*
 * Holds a relationship, the joined columns and a join condition string for one joined table. The
 * column list has no setter, so callers change it in place. The params constructor copies the
 * given columns into it.
 */
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Sql.Management
{
    public class JoinedTable
    {
        private Relationship _relation = null;
        private List<JoinedColumn> _columns = new List<JoinedColumn>();
        private string _joinCondition;

        public JoinedTable()
        {
        }

        public JoinedTable(Relationship relation, params JoinedColumn[] columns)
        {
            _relation = relation;
            _columns.AddRange(columns);
        }

        public Relationship Relation
        {
            get { return _relation; }
            set { _relation = value; }
        }
 
        public List<JoinedColumn> Columns
        {
            get { return _columns; }
        }

        public string JoinCondition
        {
            get { return _joinCondition; }
            set { _joinCondition = value; }
        }
    }
}
