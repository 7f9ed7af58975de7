/*
 * Describes a named view over a meta class: which fields it shows, its filters, sortings, grouping
 * levels and free-form attributes. It runs list and count queries through MetaObject with those
 * settings merged with the caller's input. The meta class, card class and field list can be stored
 * as names through their name properties, which XML deserialization uses, and are then resolved
 * lazily through DataContext.Current on first read. Query overloads merge filters through
 * CombineFilters, which puts a card filter first, and sortings through CombineSorting, where a
 * later sorting overrides an earlier one on the same source. When a primary group is set,
 * List(preference) sorts by the group fields and walks the sorted rows, inserting header and
 * footer group objects whose values GroupByFunctionEval writes when each group closes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
    [Serializable]
    public class MetaView
    {
        string _namespace = String.Empty;
        string _name = String.Empty;
        string _friendlyName = String.Empty;
        /// <summary>
        /// Resolved meta class; stays null while _delayLoadMetaClassName holds a name that has not
        /// been looked up yet.
        /// </summary>
        MetaClass _metaClass = null;
        /// <summary>
        /// Resolved field list; while it is empty and _delayLoadAvailableFieldNames is set, the
        /// first read of AvailableFields fills it in the order of the names.
        /// </summary>
        List<MetaField> _availableFields = new List<MetaField>();
        FilterElementCollection _filters = new FilterElementCollection();
        AvailableSortingCollection _sorting = new AvailableSortingCollection();
        GroupElementCollection _grouping = new GroupElementCollection();
        /// <summary>
        /// Grouping levels read by List(IMetaViewPreference, ...): a non-null primary turns
        /// grouping on, the secondary nests inside it, and the total wraps the whole result; null
        /// leaves a level out.
        /// </summary>
        GroupByElement _primaryGroupBy;
        GroupByElement _secondaryGroupBy;
        GroupByElement _totalGroupBy;
        AttributeCollection _attributes = new AttributeCollection();
        /// <summary>
        /// When set, CombineFilters adds an equality filter on the meta class's card field, and
        /// CreateGroupObject writes the card name into every group object.
        /// </summary>
        MetaClass _card = null;

        /// <summary>
        /// Pending names; each is set by the matching name property and cleared to null once the
        /// lazy getter has looked it up.
        /// </summary>
        string _delayLoadMetaClassName = null;
        string[] _delayLoadAvailableFieldNames = null;
        string _delayLoadCardName = null;

        public MetaView()
        { 
        }

        /// <summary>
        /// Leaves MetaClass null until it is assigned directly or through MetaClassName.
        /// </summary>
        public MetaView(string Name, string FriendlyName)
        {
            this.Name = Name;
            this.FriendlyName = FriendlyName;
        }

        public MetaView(MetaClass AssignedMetaClass, string Name, string FriendlyName)
        {
            this.MetaClass = AssignedMetaClass;
            this.Name = Name;
            this.FriendlyName = FriendlyName;
        }

        /// <summary>
        /// Gets or sets the namespace.
        /// Note: This is just optional value and has no function. This is the full URI of your view.
        /// </summary>
        /// <value>The namespace.</value>
        public string Namespace
        {
            get
            {
                return _namespace;
            }
            set
            {
                _namespace = value;
            }
        }

        /// <summary>
        /// Name of the view
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Localized name of the view
        /// </summary>
        /// <value>The name of the friendly.</value>
        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
            set
            {
                _friendlyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the meta class.
        /// </summary>
        /// <value>The meta class.</value>
        [XmlIgnore]
        public MetaClass MetaClass
        {
            get
            {
                // Double-checked: the unlocked test skips the lock once the class is loaded, and
                // the second test under lock(this) keeps two threads from both looking it up.
                // Because the name is cleared after loading, a later MetaClass = null stays null
                // instead of reloading.
                if (_metaClass == null && !String.IsNullOrEmpty(_delayLoadMetaClassName))
                {
                    lock(this)
                    {
                        if (_metaClass == null && !String.IsNullOrEmpty(_delayLoadMetaClassName))
                        {
                            // Uses whatever DataContext.Current is at the first read, not at the
                            // time the name was set.
                            _metaClass = DataContext.Current.GetMetaClass(_delayLoadMetaClassName);
                            _delayLoadMetaClassName = null;
                        }
                    }
                }
                return _metaClass;
            }
            set
            {
                _metaClass = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name of the meta class.
        /// </summary>
        /// <value>The name of the meta class.</value>
        [XmlElement(ElementName="MetaClass")]
        public string MetaClassName
        {
            get
            {
                // Reading the name forces the lazy load, so serializing a view whose class is
                // still a pending name resolves it through DataContext.Current; with neither a
                // class nor a name it yields null.
                if (this.MetaClass != null)
                    return this.MetaClass.Name;
                else
                    return null;
            }
            set
            {
                // Only records the name. Clearing _metaClass makes the getter honour the new name
                // even if a class was already loaded.
                _delayLoadMetaClassName = value;
                _metaClass = null;
            }
        }

        /// <summary>
        /// Gets or sets the arbitrary attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public AttributeCollection Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        /// <summary>
        /// Gets the available fields.
        /// </summary>
        /// <value>The available fields.</value>
        [XmlIgnore]
        public List<MetaField> AvailableFields
        {
            get
            {
                // Names are resolved only while the list is empty, once per assignment of
                // AvailableFieldNames. Each is looked up in MetaClass.Fields, which first loads
                // MetaClass if it is still pending.
                if (_availableFields.Count == 0 && _delayLoadAvailableFieldNames != null)
                {
                    lock (this)
                    {
                        if (_availableFields.Count == 0 && _delayLoadAvailableFieldNames != null)
                        {
                            foreach (string field in _delayLoadAvailableFieldNames)
                            {
                                _availableFields.Add(this.MetaClass.Fields[field]);
                            }
                            _delayLoadAvailableFieldNames = null;
                        }
                    }
                }

                return _availableFields;
            }
        }

        [XmlElement(ElementName="AvailableFields")]
        public string[] AvailableFieldNames
        {
            get
            {
                // Built anew on each read from AvailableFields, which triggers the lazy load; the
                // array is a new copy, so editing it does not change the view.
                List<string> fields = new List<string>();
                foreach (MetaField field in this.AvailableFields)
                {
                    fields.Add(field.Name);
                }
                return fields.ToArray();
            }
            set
            {
                // Stores the names and empties the current list, so the empty-list test in the
                // AvailableFields getter lets them load on the next read.
                _delayLoadAvailableFieldNames = value;
                _availableFields.Clear();
            }
        }

        public MetaField this[string MetaFieldName]
        {
            get
            {
                // Linear, case-sensitive comparison with MetaField.Name over AvailableFields;
                // returns the first match, or null when no field has that name.
                foreach (MetaField mField in this.AvailableFields)
                {
                    if (mField.Name == MetaFieldName)
                        return mField;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the card meta class.
        /// </summary>
        /// <value>The card.</value>
        [XmlIgnore]
        public MetaClass Card
        {
            get
            {
                // Same double-checked lazy load as MetaClass, using _delayLoadCardName and
                // DataContext.Current.
                if (_card == null && !String.IsNullOrEmpty(_delayLoadCardName))
                {
                    lock (this)
                    {
                        if (_card == null && !String.IsNullOrEmpty(_delayLoadCardName))
                        {
                            _card = DataContext.Current.GetMetaClass(_delayLoadCardName);
                            _delayLoadCardName = null;
                        }
                    }

                }

                return _card;
            }
            set
            {
                _card = value;
            }
        }

        /// <summary>
        /// Gets the name of the Card meta class.
        /// </summary>
        /// <value>The name of the card.</value>
        [XmlElement(ElementName="Card")]
        public string CardName
        {
            get
            {
                if (Card != null)
                    return Card.Name;
                else
                    return null;
            }
            set
            {
                // Only stores the name; the Card getter looks it up on first read while no card
                // object is held.
                _delayLoadCardName = value;
            }
        }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        public FilterElementCollection Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
            }
        }

        /// <summary>
        /// Gets or sets the sorting.
        /// </summary>
        /// <value>The sorting.</value>
        public AvailableSortingCollection Sorting
        {
            get
            {
                return _sorting;
            }
            set
            {
                _sorting = value;
            }
        }

        /// <summary>
        /// Gets or sets the primary group by.
        /// </summary>
        /// <value>The primary group by.</value>
        public GroupByElement PrimaryGroupBy
        {
            get
            {
                return _primaryGroupBy;
            }
            set
            {
                _primaryGroupBy = value;
            }
        }

        /// <summary>
        /// Gets or sets the secondary group by.
        /// </summary>
        /// <value>The secondary group by.</value>
        public GroupByElement SecondaryGroupBy
        {
            get
            {
                return _secondaryGroupBy;
            }
            set
            {
                _secondaryGroupBy = value;
            }
        }

        /// <summary>
        /// Gets or sets the total group by.
        /// </summary>
        /// <value>The total group by.</value>
        public GroupByElement TotalGroupBy
        {
            get
            {
                return _totalGroupBy;
            }
            set
            {
                _totalGroupBy = value;
            }
        }

        /// <summary>
        /// Combines the sorting.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <returns></returns>
        public static SortingElementCollection CombineSorting(params SortingElementCollection[] sources)
        {
            // Null or empty input yields an empty collection rather than null.
            if (sources != null && sources.Length > 0)
            {
                SortingElementCollection retVal = new SortingElementCollection();

                // The first source is copied whole, including any repeated Source inside it; only
                // later sources are checked against what has been collected so far.
                if (sources[0] != null)
                    retVal.AddRange(sources[0]);

                for (int i = 1; i < sources.Length; i++)
                {
                    if (sources[i] == null)
                        continue;

                    // Example: [Name asc, Date desc] combined with [Date asc, Id asc] gives [Name
                    // asc, Date asc, Id asc]: Date keeps its earlier position but takes the later
                    // direction, and Id is appended.
                    for (int k = 0; k < sources[i].Count; k++)
                    {
                        bool canAdd = true;
                        // Linear scan of the result for an element with the same Source; at most
                        // one entry is replaced because the loop breaks on the first match.
                        for (int z = 0; z < retVal.Count; z++)
                        {
                            if (sources[i][k].Source == retVal[z].Source)
                            {
                                // The later element takes the place of the earlier one, so the
                                // sources themselves, such as the view's sorting, stay as they are.
                                retVal[z] = sources[i][k];
                                canAdd = false;
                                break;
                            }
                        }

                        if (canAdd)
                            retVal.Add(sources[i][k]);
                    }
                }

                return retVal;
            }
            else
                return new SortingElementCollection();
        }

        /// <summary>
        /// Combines the filters.
        /// </summary>
        /// <param name="metaView">The meta view.</param>
        /// <param name="Sources">The sources.</param>
        /// <returns></returns>
        public static FilterElementCollection CombineFilters(MetaView metaView, params FilterElementCollection[] Sources)
        {
            // Result order: the card filter first when Card is set, then each non-null source in
            // argument order. Filters are appended without merging duplicates, so the same
            // condition can appear twice.
            FilterElementCollection retVal = new FilterElementCollection();
            if (metaView.Card != null)
            {
                // Reading Card and MetaClass here may trigger their lazy loads; the filter
                // compares the meta class's card field with the card class's name.
                retVal.Add(FilterElement.EqualElement(metaView.MetaClass.GetCardField().Name, metaView.Card.Name));
            }

            foreach (FilterElementCollection source in Sources)
            {
                if (source != null)
                    retVal.AddRange(source);
            }

            return retVal;
        }

        #region MetaObject List Wrappers
        /// <summary>
        /// Lists this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] List<T>() where T : MetaObject
        {
            // Uses only the view's Filters, with no card filter and no sorting, unlike the
            // overloads that go through CombineFilters.
            return MetaObject.List<T>(this.MetaClass, Filters.ToArray());
        }

        /// <summary>
        /// Lists this instance.
        /// </summary>
        /// <returns></returns>
        public MetaObject[] List()
        {
            // Same as the generic form: the view's Filters only, without the card filter.
            return MetaObject.List(this.MetaClass, Filters.ToArray());
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public T[] List<T>(params FilterElement[] filters) where T : MetaObject
        {
            // Caller filters follow the card filter and come before the view's own filters.
            return MetaObject.List<T>(this.MetaClass, CombineFilters(this, new FilterElementCollection(filters), this.Filters).ToArray());
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public MetaObject[] List(params FilterElement[] filters)
        {
            return MetaObject.List(this.MetaClass, CombineFilters(this, new FilterElementCollection(filters), this.Filters).ToArray());
        }

        /// <summary>
        /// Lists the specified sorting.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sorting">The sorting.</param>
        /// <returns></returns>
        public T[] List<T>(params SortingElement[] sorting) where T : MetaObject
        {
            // Only sorting is passed: neither the view's Filters nor the card filter is applied
            // here. Caller sorting overrides Sorting.Default where both name the same source.
            return MetaObject.List<T>(this.MetaClass, CombineSorting(this.Sorting.Default, new SortingElementCollection(sorting)).ToArray());
        }

        /// <summary>
        /// Lists the specified sorting.
        /// </summary>
        /// <param name="sorting">The sorting.</param>
        /// <returns></returns>
        public MetaObject[] List(params SortingElement[] sorting)
        {
            return MetaObject.List(this.MetaClass, CombineSorting(this.Sorting.Default, new SortingElementCollection(sorting)).ToArray());
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="sorting">The sorting.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] List<T>(FilterElementCollection filters, SortingElementCollection sorting) where T : MetaObject
        {
            // Passes the combined collections themselves; a null filters or sorting argument is
            // simply skipped by the combine methods.
            return MetaObject.List<T>(this.MetaClass,
                CombineFilters(this, filters, this.Filters),
                CombineSorting(this.Sorting.Default, sorting));
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="sorting">The sorting.</param>
        /// <returns></returns>
        public MetaObject[] List(FilterElementCollection filters, SortingElementCollection sorting)
        {
            return MetaObject.List(this.MetaClass,
                CombineFilters(this, filters, this.Filters),
                CombineSorting(this.Sorting.Default, sorting));
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="sorting">The sorting.</param>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] List<T>(FilterElementCollection filters, SortingElementCollection sorting, int start, int count) where T : MetaObject
        {
            // start and count go to MetaObject.List unchanged for paging; no grouping is applied
            // in this path.
            return MetaObject.List<T>(this.MetaClass,
                CombineFilters(this, filters, this.Filters),
                CombineSorting(this.Sorting.Default, sorting),
                start,
                count);
        }

        /// <summary>
        /// Lists the specified filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="sorting">The sorting.</param>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public MetaObject[] List(FilterElementCollection filters, SortingElementCollection sorting, int start, int count)
        {
            return MetaObject.List(this.MetaClass,
                CombineFilters(this, filters, this.Filters),
                CombineSorting(this.Sorting.Default, sorting),
                start,
                count);
        }
        #endregion


        /// <summary>
        /// Lists this instance.
        /// </summary>
        /// <param name="preference">The preference.</param>
        /// <returns></returns>
        public MetaObject[] List(IMetaViewPreference preference)
        {
            // Passes no control delegate, so no property is handed to a delegate.
            return List(preference, null);
        }

        /// <summary>
        /// Lists the specified preference.
        /// </summary>
        /// <param name="preference">The preference.</param>
        /// <param name="controlDelegate">The control delegate.</param>
        /// <returns></returns>
        public MetaObject[] List(IMetaViewPreference preference, ControlPropertyDelegate controlDelegate)
        {
            // Without a primary group the result is only the queried rows; secondary and total
            // groups are ignored because this branch returns before they are read.
            if (this.PrimaryGroupBy == null)
            {
                MetaObject[] tmpRetVal =
                    MetaObject.List(this.MetaClass,
                        CombineFilters(this, preference.GetFilters(), this.Filters),
                        CombineSorting(this.Sorting.Default, preference.GetSorting()));

                if (controlDelegate != null)
                {
                    ControlMetaObjects(tmpRetVal, controlDelegate);
                }

                return tmpRetVal;
            }

            // Collects data rows and group objects in display order.
            List<MetaObject> retVal = new List<MetaObject>();

            // Rows must arrive sorted by the group keys: the loop opens a new group whenever a key
            // differs from the previous row's, so rows with one key scattered through the result
            // would produce several groups for it.
            SortingElementCollection sorting = new SortingElementCollection();

            // A reference field is sorted first by its name with every "Id" removed and then by
            // the field itself; for a reference field OwnerId that gives Owner, then OwnerId.
            if (this.MetaClass.Fields[this.PrimaryGroupBy.FieldName].IsReference)
                sorting.Add(new SortingElement(this.PrimaryGroupBy.FieldName.Replace("Id", ""), this.PrimaryGroupBy.DefaultSorting));

            sorting.Add(new SortingElement(this.PrimaryGroupBy.FieldName, this.PrimaryGroupBy.DefaultSorting));

            if (this.SecondaryGroupBy != null) 
            {
                if (this.MetaClass.Fields[this.SecondaryGroupBy.FieldName].IsReference)
                    sorting.Add(new SortingElement(this.SecondaryGroupBy.FieldName.Replace("Id", ""), this.SecondaryGroupBy.DefaultSorting));

                sorting.Add(new SortingElement(this.SecondaryGroupBy.FieldName, this.SecondaryGroupBy.DefaultSorting));
            }

            // Group sorting comes first. Sorting.Default and then the preference can change the
            // direction of a group field, because CombineSorting replaces it in place, but cannot
            // lower its priority.
            MetaObject[] data =
                    MetaObject.List(this.MetaClass,
                        CombineFilters(this, preference.GetFilters(), this.Filters),
                        CombineSorting(sorting, this.Sorting.Default, preference.GetSorting()));

            // Throw control delegate to all meta object properties.
            if (controlDelegate != null)
            {
                // Runs on the fetched rows before any group object exists, so the delegate never
                // sees headers or footers.
                ControlMetaObjects(data, controlDelegate);
            }

            // Pre-group fields marked HideChildValues; each data row has them set to null at the
            // end of its pass.
            string[] hideFields = GetHidenFieldNames();

            // Holds the previous row's primary key; Object.Equals comparisons treat two null keys
            // as equal, so null-keyed rows form one group.
            object previousPrimaryKey = null;

            // Current header objects. SaveValues later writes into these same instances after they
            // have already been added to retVal.
            MetaObject primaryObjectRoot = null;
            MetaObject secondaryObjectRoot = null;
            MetaObject primaryObjectEnd = null;

            // Each evaluator takes rows through RegisterMetaObject, writes into a group object
            // through SaveValues when its group closes, and Reset starts the next group.
            GroupByFunctionEval primaryPreGroupEvaluator = new GroupByFunctionEval(this.PrimaryGroupBy.PreGroupObjectFields);
            GroupByFunctionEval primaryPostGroupEvaluator = new GroupByFunctionEval(this.PrimaryGroupBy.PostGroupObjectFields);

            // Holds the previous row's secondary key; stays null when no secondary group is set.
            object tmpSecondaryKey = null;

            MetaObject secondaryEndObject = null;

            GroupByFunctionEval secondaryPreGroupEvaluator = null;
            if (this.SecondaryGroupBy != null)
            {
                secondaryPreGroupEvaluator = new GroupByFunctionEval(this.SecondaryGroupBy.PreGroupObjectFields);
            }

            GroupByFunctionEval secondaryPostGroupEvaluator = null;
            if (this.SecondaryGroupBy != null)
            {
                secondaryPostGroupEvaluator = new GroupByFunctionEval(this.SecondaryGroupBy.PostGroupObjectFields);
            }

            GroupByFunctionEval totalPreGroupEvaluator = null;
            GroupByFunctionEval totalPostGroupEvaluator = null;

            MetaObject totalBeginObject = null;
            MetaObject totalEndObject = null;

            // Total evaluators are not reset between groups, so they cover every row of the
            // result.
            if (this.TotalGroupBy != null)
            {
                totalPreGroupEvaluator = new GroupByFunctionEval(this.TotalGroupBy.PreGroupObjectFields);
                totalPostGroupEvaluator = new GroupByFunctionEval(this.TotalGroupBy.PostGroupObjectFields);
            }

            for (int i = 0; i < data.Length; i++)
            {
                MetaObject metaObject = data[i];

                // Get the primary and secondary keys
                object primaryKey = metaObject.Properties[this.PrimaryGroupBy.FieldName].Value;
                object secondaryKey = null;

                if (this.SecondaryGroupBy != null)
                    secondaryKey = metaObject.Properties[this.SecondaryGroupBy.FieldName].Value;

                // The first row opens every level, outermost first: total header, primary header,
                // then secondary header.
                if (i == 0)
                {

                    if (this.TotalGroupBy != null && this.TotalGroupBy.IsPreGroupObjectVisible)
                    {
                        // The total header takes the first row's primary key as its key.
                        totalBeginObject = CreateGroupObject(this.TotalGroupBy.PreGroupObjectFields, metaObject, MetaViewGroupByType.Total, MetaViewGroupByScope.Begin, primaryKey, null);
                        retVal.Add(totalBeginObject);
                    }

                    if (this.PrimaryGroupBy.IsPreGroupObjectVisible)
                    {
                        primaryObjectRoot = CreateGroupObject(this.PrimaryGroupBy.PreGroupObjectFields, metaObject, MetaViewGroupByType.Primary, MetaViewGroupByScope.Begin, primaryKey, null);
                        retVal.Add(primaryObjectRoot);
                    }

                    if (this.SecondaryGroupBy != null)
                    {
                        if (this.SecondaryGroupBy.IsPreGroupObjectVisible)
                        {
                            // A secondary group object also carries the primary key, which
                            // CreateGroupObject stores as MetaViewGroupByPrimaryKey.
                            secondaryObjectRoot = CreateGroupObject(this.SecondaryGroupBy.PreGroupObjectFields, metaObject, MetaViewGroupByType.Secondary, MetaViewGroupByScope.Begin, secondaryKey, primaryKey);
                            retVal.Add(secondaryObjectRoot);
                        }
                    }
                }
                else
                {
                    // Evaluate secondary pre-object
                    if (this.SecondaryGroupBy != null)
                    {
                        // A secondary group closes when either key changes, so a secondary group
                        // never spans two primary groups.
                        if (!Object.Equals(tmpSecondaryKey, secondaryKey) || !Object.Equals(previousPrimaryKey, primaryKey))
                        {
                            // Create and evaulate the secondary post object value
                            if (this.SecondaryGroupBy.IsPostGroupObjectVisible)
                            {
                                // The footer is built from the previous row, the last row of the
                                // group that just closed, with its keys. The evaluator then fills in
                                // the aggregates of that group.
                                secondaryEndObject = CreateGroupObject(this.SecondaryGroupBy.PostGroupObjectFields,
                                    data[i - 1],
                                    MetaViewGroupByType.Secondary,
                                    MetaViewGroupByScope.End,
                                    tmpSecondaryKey,
                                    previousPrimaryKey);

                                retVal.Add(secondaryEndObject);
                            }

                            if (this.SecondaryGroupBy.IsPreGroupObjectVisible)
                            {
                                // Runs before the current row is registered, so the closed group's
                                // header receives values from that group's rows only.
                                secondaryPreGroupEvaluator.SaveValues(secondaryObjectRoot);
                                secondaryPreGroupEvaluator.Reset();
                            }

                            if (this.SecondaryGroupBy.IsPostGroupObjectVisible)
                            {
                                secondaryPostGroupEvaluator.SaveValues(secondaryEndObject);
                                secondaryPostGroupEvaluator.Reset();
                            }
                        }
                    }

                    // Evaluate primary pre/post object
                    if (!Object.Equals(previousPrimaryKey, primaryKey))
                    {
                        // Create post primary object value.
                        if (this.PrimaryGroupBy.IsPostGroupObjectVisible)
                        {
                            primaryObjectEnd = CreateGroupObject(this.PrimaryGroupBy.PostGroupObjectFields,
                                data[i - 1],
                                MetaViewGroupByType.Primary,
                                MetaViewGroupByScope.End,
                                previousPrimaryKey,
                                null);

                            retVal.Add(primaryObjectEnd);
                        }

                        // Closing goes inner first, secondary footer then primary footer; opening
                        // below goes outer first.
                        if (this.PrimaryGroupBy.IsPreGroupObjectVisible)
                        {
                            primaryPreGroupEvaluator.SaveValues(primaryObjectRoot);
                            primaryPreGroupEvaluator.Reset();
                        }

                        if (this.PrimaryGroupBy.IsPostGroupObjectVisible)
                        {
                            primaryPostGroupEvaluator.SaveValues(primaryObjectEnd);
                            primaryPostGroupEvaluator.Reset();
                        }
                    }

                    // New headers land after the footers of the closed groups and before the
                    // current row.
                    if (!Object.Equals(previousPrimaryKey, primaryKey) && this.PrimaryGroupBy.IsPreGroupObjectVisible)
                    {
                        // Create new primary object with pre value.
                        primaryObjectRoot = CreateGroupObject(this.PrimaryGroupBy.PreGroupObjectFields, metaObject, MetaViewGroupByType.Primary, MetaViewGroupByScope.Begin, primaryKey, null);
                        retVal.Add(primaryObjectRoot);
                    }

                    if (this.SecondaryGroupBy != null)
                    {
                        if (!Object.Equals(tmpSecondaryKey, secondaryKey) || !Object.Equals(previousPrimaryKey, primaryKey))
                        {
                            if (this.SecondaryGroupBy.IsPreGroupObjectVisible)
                            {
                                secondaryObjectRoot = CreateGroupObject(this.SecondaryGroupBy.PreGroupObjectFields, metaObject, MetaViewGroupByType.Secondary, MetaViewGroupByScope.Begin, secondaryKey, primaryKey);
                                retVal.Add(secondaryObjectRoot);
                            }
                        }
                    }
                }

                // The data row follows any headers that were opened for it.
                retVal.Add(metaObject);

                // Registration comes after group changes are handled, so each row counts only
                // toward the groups that contain it.
                primaryPreGroupEvaluator.RegisterMetaObject(metaObject);
                primaryPostGroupEvaluator.RegisterMetaObject(metaObject);

                if (this.SecondaryGroupBy != null)
                {
                    secondaryPreGroupEvaluator.RegisterMetaObject(metaObject);
                    secondaryPostGroupEvaluator.RegisterMetaObject(metaObject);
                }

                if (this.TotalGroupBy != null)
                {
                    totalPreGroupEvaluator.RegisterMetaObject(metaObject);
                    totalPostGroupEvaluator.RegisterMetaObject(metaObject);
                }




                // Close all opened groups.
                if (i == data.Length - 1)
                {
                    // On the last row every open level is closed, with this already registered row
                    // as the footer's source: secondary, then primary, then total. With a single
                    // row the same pass both opens and closes every group.
                    if (this.SecondaryGroupBy != null)
                    {
                        if (this.SecondaryGroupBy.IsPostGroupObjectVisible)
                        {
                            secondaryEndObject = CreateGroupObject(this.SecondaryGroupBy.PostGroupObjectFields,
                                metaObject,
                                MetaViewGroupByType.Secondary,
                                MetaViewGroupByScope.End,
                                secondaryKey,
                                primaryKey);

                            retVal.Add(secondaryEndObject);
                        }

                        if (this.SecondaryGroupBy.IsPreGroupObjectVisible)
                        {
                            secondaryPreGroupEvaluator.SaveValues(secondaryObjectRoot);
                            secondaryPreGroupEvaluator.Reset();
                        }

                        if (this.SecondaryGroupBy.IsPostGroupObjectVisible)
                        {
                            secondaryPostGroupEvaluator.SaveValues(secondaryEndObject);
                            secondaryPostGroupEvaluator.Reset();
                        }
                    }

                    if (this.PrimaryGroupBy.IsPostGroupObjectVisible)
                    {
                        primaryObjectEnd = CreateGroupObject(this.PrimaryGroupBy.PostGroupObjectFields,
                            metaObject,
                            MetaViewGroupByType.Primary,
                            MetaViewGroupByScope.End,
                            primaryKey,
                            null);

                        retVal.Add(primaryObjectEnd);
                    }

                    if (this.PrimaryGroupBy.IsPreGroupObjectVisible)
                    {
                        primaryPreGroupEvaluator.SaveValues(primaryObjectRoot);
                        primaryPreGroupEvaluator.Reset();
                    }

                    if (this.PrimaryGroupBy.IsPostGroupObjectVisible)
                    {
                        primaryPostGroupEvaluator.SaveValues(primaryObjectEnd);
                        primaryPostGroupEvaluator.Reset();
                    }

                    if (this.TotalGroupBy != null)
                    {
                        if (this.TotalGroupBy.IsPostGroupObjectVisible)
                        {
                            // The total footer takes the last row's primary key as its key.
                            totalEndObject = CreateGroupObject(this.TotalGroupBy.PostGroupObjectFields,
                                metaObject,
                                MetaViewGroupByType.Total,
                                MetaViewGroupByScope.End,
                                primaryKey,
                                null);

                            retVal.Add(totalEndObject);
                        }

                        if (this.TotalGroupBy.IsPreGroupObjectVisible)
                        {
                            totalPreGroupEvaluator.SaveValues(totalBeginObject);
                            totalPreGroupEvaluator.Reset();
                        }

                        if (this.TotalGroupBy.IsPostGroupObjectVisible)
                        {
                            totalPostGroupEvaluator.SaveValues(totalEndObject);
                            totalPostGroupEvaluator.Reset();
                        }
                    }
                }


                // Clear primary hiden fields
                foreach (string field in hideFields)
                {
                    // Runs after this row was used for any header built from it and after it was
                    // registered with the evaluators; group objects are separate instances and are
                    // not cleared here.
                    metaObject.Properties[field].SetInnerValue(null);
                }

                // Save keys.
                tmpSecondaryKey = secondaryKey;
                // Both keys were read before the clearing above, so hiding a group field does not
                // change how groups are detected.
                previousPrimaryKey = primaryKey;
            }

            return retVal.ToArray();
        }

        private void ControlMetaObjects(MetaObject[] retVal, ControlPropertyDelegate controlDelegate)
        {
            // Both arguments are required; the delegate receives every property of every object,
            // in array and property order.
            if (retVal == null)
                throw new ArgumentNullException("retVal");

            if (controlDelegate == null)
                throw new ArgumentNullException("controlDelegate");

            foreach (MetaObject metaObject in retVal)
            {
                foreach (MetaObjectProperty metaObjectProperty in metaObject.Properties)
                {
                    controlDelegate(metaObjectProperty);
                }
            }
        }

        private string[] GetHidenFieldNames()
        {
            var retVal = new List<string>();

            // Primary pre-group fields first, then secondary; a name in both lists appears twice
            // and is simply cleared twice. Total group fields are not included.
            retVal.AddRange(GetHidenFieldNames(this.PrimaryGroupBy.PreGroupObjectFields));

            if (this.SecondaryGroupBy != null)
                retVal.AddRange(GetHidenFieldNames(this.SecondaryGroupBy.PreGroupObjectFields));

            return retVal.ToArray();
        }

        private string[] GetHidenFieldNames(List<GroupByObjectField> groupObjectFields)
        {
            var retVal = new List<string>();

            foreach (GroupByObjectField field in groupObjectFields)
            {
                if (field.HideChildValues)
                    retVal.Add(field.Name);
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Creates the group object.
        /// </summary>
        /// <param name="groupObjectFields">The group object fields.</param>
        /// <param name="metaObject">The meta object.</param>
        /// <param name="groupByType">Type of the group by.</param>
        /// <param name="groupByScope">The group by scope.</param>
        /// <param name="key">The key.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <returns></returns>
        private MetaObject CreateGroupObject(List<GroupByObjectField> groupObjectFields, MetaObject metaObject, MetaViewGroupByType groupByType, MetaViewGroupByScope groupByScope, object key, object primaryKey)
        {
            // A new instance of the view's meta class, so it can sit in the same array as the data
            // rows.
            MetaObject retVal = new MetaObject(this.MetaClass);

            if (this.Card != null)
            {
                // Matches the card filter that CombineFilters applies, so group objects carry the
                // same card value as the rows.
                retVal.Properties[this.MetaClass.GetCardField().Name].Value = this.Card.Name;
            }

            // These added properties let consumers tell group objects from rows and read their
            // type, scope and key; the key is stored as a string through Convert.ToString, so a
            // null key becomes an empty string.
            retVal.Properties.Add(new MetaObjectProperty(retVal, new MetaField("MetaViewGroupByType", "MetaViewGroupByType"), groupByType));
            retVal.Properties.Add(new MetaObjectProperty(retVal, new MetaField("MetaViewGroupByScope", "MetaViewGroupByScope"), groupByScope));
            retVal.Properties.Add(new MetaObjectProperty(retVal, new MetaField("MetaViewGroupByKey", "MetaViewGroupByKey"), Convert.ToString(key)));

            if (groupByType == MetaViewGroupByType.Secondary)
            {
                retVal.Properties.Add(new MetaObjectProperty(retVal, new MetaField("MetaViewGroupByPrimaryKey", "MetaViewGroupByPrimaryKey"), Convert.ToString(primaryKey)));
            }

            foreach (GroupByObjectField field in groupObjectFields)
            {
                // Field sources copy from the given row: the field of the same name when
                // ValueSource is empty, otherwise the field named by ValueSource. Custom stores
                // the ValueSource text itself, and any other source type is left unset here.
                if (field.ValueSourceType == ValueSourceType.Field)
                {
                    if (String.IsNullOrEmpty(field.ValueSource))
                        retVal.Properties[field.Name].SetInnerValue(metaObject.Properties[field.Name].Value);
                    else
                        retVal.Properties[field.Name].SetInnerValue(metaObject.Properties[field.ValueSource].Value);
                }
                else if (field.ValueSourceType == ValueSourceType.Custom)
                {
                    retVal.Properties[field.Name].SetInnerValue(field.ValueSource);
                }
            }

            return retVal;
        }


        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public int GetTotalCount(params FilterElement[] filters)
        {
            // Counts with the card filter, caller filters and view filters; no sorting or grouping
            // is involved, so the count is of data rows, never of group objects.
            return MetaObject.GetTotalCount(this.MetaClass, CombineFilters(this, new FilterElementCollection(filters), this.Filters).ToArray());
        }

        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <param name="preference">The preference.</param>
        /// <returns></returns>
        public int GetTotalCount(IMetaViewPreference preference)
        {
            // Uses only the preference's filters; its sorting is not read because a count does not
            // depend on order.
            return MetaObject.GetTotalCount(this.MetaClass, CombineFilters(this, preference.GetFilters(), this.Filters).ToArray());
        }
    }
}
