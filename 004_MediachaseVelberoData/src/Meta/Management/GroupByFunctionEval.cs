using System;
using System.Collections.Generic;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
    /// Class GroupByFunctionEval
    /// </summary>
    public class GroupByFunctionEval
    {
        /// <summary>
        /// Only fields with a non-empty ValueSource are tracked; Add throws if two fields share a
        /// name.
        /// </summary>
        private Dictionary<string, string> _fieldFunctionDic = new Dictionary<string, string>(); // (fieldName, valueSource)
        private Dictionary<string, object> _values = new Dictionary<string, object>(); // (fieldName, value)

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupByFunctionEval"/> class.
        /// </summary>
        /// <param name="fields">The fields.</param>
        public GroupByFunctionEval(List<GroupByObjectField> fields)
        {
            foreach(GroupByObjectField field in fields)
            {
                if (!String.IsNullOrEmpty(field.ValueSource))
                {
                    _fieldFunctionDic.Add(field.Name, field.ValueSource);
                    _values.Add(field.Name, null);
                }
            }
        }

        /// <summary>
        /// Gets the field functions.
        /// </summary>
        /// <value>The field functions.</value>
        protected Dictionary<string, string> FieldFunctions
        {
            get
            {
                return _fieldFunctionDic;
            }
        }

        /// <summary>
        /// Gets the inner values.
        /// </summary>
        /// <value>The inner values.</value>
        protected Dictionary<string, object> InnerValues
        {
            get
            {
                return _values;
            }
        }


        /// <summary>
        /// Registers the meta object.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        public void RegisterMetaObject(MetaObject metaObject)
        {
            // Each tracked field must exist on the object; a function name other than the five
            // listed leaves its value unchanged.
            foreach (string fieldName in FieldFunctions.Keys)
            {
                object curValue = metaObject.Properties[fieldName].Value;

                switch (FieldFunctions[fieldName])
                {
                    case "AVG":
                        AvgFunction(fieldName, curValue);

                        break;
                    case "COUNT":
                        CountFunction(fieldName, curValue);

                        break;
                    case "MAX":
                        MaxFunction(fieldName, curValue);

                        break;
                    case "MIN":
                        MinFunction(fieldName, curValue);

                        break;
                    case "SUM":
                        SumFunction(fieldName, curValue);

                        break;
                }
            }
        }


        /// <summary>
        /// Sums the function.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="curValue">The cur value.</param>
        private void SumFunction(string fieldName, object curValue)
        {
            // Nulls are skipped, so a group with only nulls sums to null rather than 0.
            if (curValue == null)
                return;

            // The first value is stored as is; from the second on the running total becomes a
            // double.
            if (InnerValues[fieldName] == null)
            {
                InnerValues[fieldName] = curValue;
            }
            else
                InnerValues[fieldName] = InnerSumFunction(InnerValues[fieldName], curValue);
        }

        /// <summary>
        /// Inners the sum function.
        /// </summary>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        /// <returns>System.Object.</returns>
        private object InnerSumFunction(object arg1, object arg2)
        {
            // Parses through ToString using the current culture. Example: 2 and 3.5 give 5.5.
            double sum = double.Parse( arg1.ToString() ) + double.Parse( arg2.ToString() );

            return sum;
        }

        /// <summary>
        /// Mins the function.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="curValue">The cur value.</param>
        private void MinFunction(string fieldName, object curValue)
        {
            if (curValue == null)
                return;

            // Values that are not IComparable are ignored. Mixed runtime types can make CompareTo
            // throw.
            if (curValue is IComparable)
            {
                object minValue = InnerValues[fieldName];
                if (minValue == null || ((IComparable)curValue).CompareTo(minValue) < 0)
                {
                    InnerValues[fieldName] = curValue;
                }
            }
        }

        /// <summary>
        /// Maxes the function.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="curValue">The cur value.</param>
        private void MaxFunction(string fieldName, object curValue)
        {
            if (curValue == null)
                return;

            if (curValue is IComparable)
            {
                object maxValue = InnerValues[fieldName];                
                if (((IComparable)curValue).CompareTo(maxValue) > 0)
                {
                    InnerValues[fieldName] = curValue;
                }
            }
        }

        /// <summary>
        /// Counts the function.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="curValue">The cur value.</param>
        private void CountFunction(string fieldName, object curValue)
        {
            // Counts every object, null values included; the first call stores 1.
            object countValue = InnerValues[fieldName];
            if(countValue != null)
                InnerValues[fieldName] = (int)countValue + 1;
            else
                InnerValues[fieldName] = 1;
        }

        /// <summary>
        /// Avgs the function.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="curValue">The cur value.</param>
        private void AvgFunction(string fieldName, object curValue)
        {
            if (curValue == null)
                return;

            // The pair holds {running double sum, int count}. Example: 2, 4 and 9 give {15.0, 3}.
            object[] avgValue = (object[])InnerValues[fieldName];

            if (avgValue == null)
            {
                avgValue = new object[2];
                avgValue[0] = double.Parse( curValue.ToString() );
                avgValue[1] = 1;
            }
            else
            {
                avgValue[0] = InnerSumFunction(avgValue[0], curValue);
                avgValue[1] = (int)avgValue[1] + 1;
            }

            InnerValues[fieldName] = avgValue;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            foreach (string fieldName in FieldFunctions.Keys)
            {
                InnerValues[fieldName] = null;
            }            
        }

        /// <summary>
        /// Saves the values.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        public void SaveValues(MetaObject metaObject)
        {
            foreach (string fieldName in FieldFunctions.Keys)
            {
                switch (FieldFunctions[fieldName])
                {
                    case "AVG":
                        // The stored pair is divided on save. Example: {15.0, 3} gives 5.0; with
                        // no values the result is null.
                        object[] avgValue = (object[])InnerValues[fieldName];

                        if (avgValue == null)
                        {
                            metaObject.Properties[fieldName].SetInnerValue(null);
                            continue;
                        }

                        metaObject.Properties[fieldName].SetInnerValue((double)avgValue[0] / (int)avgValue[1]);
                        continue;
                    case "COUNT":
                    case "MAX":
                    case "MIN":
                    case "SUM":
                        metaObject.Properties[fieldName].SetInnerValue(InnerValues[fieldName]);
                        break;
                }
            }
        }
    }
}
