using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Reflection;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Sql;

namespace Mediachase.Velbero.Data.Meta
{
    /// <summary>
    /// Custom activator for MetaObject and BusinessObject.
    /// </summary>
    public static class MetaObjectActivator
    {
        #region Intializing
        /// <summary>
        /// Both fields keep these defaults unless a metaObject configuration section is found.
        /// </summary>
        private static bool _useCashe = false;
        private static int _cacheItemExpiration = 30;

        /// <summary>
        /// Contains list of all registred creators.
        /// </summary>
        static List<IMetaObjectFactory> _factoryList = new List<IMetaObjectFactory>();
        static DefaultMetaObjectFactory _defaultFactory = null;

        /// <summary>
        /// Double-checked lock so the configuration is read only once per AppDomain.
        /// _defaultFactory is assigned only after _factoryList is filled, so the unlocked first
        /// check never sees a half-built list.
        /// </summary>
        private static void Initialize()
        {
            if (_defaultFactory != null)
                return;
            lock (typeof(MetaObjectActivator))
            {
                if (_defaultFactory != null)
                    return;

                // Create Default Factory
                DefaultMetaObjectFactory defaultFactory = new DefaultMetaObjectFactory();

                // Read from Config all instances of creators
                Mediachase.Velbero.Data.Meta.Configuration.MetaObjectSection section = ConfigurationManager.GetSection("mediachase.velbero.data/metaObject") as Mediachase.Velbero.Data.Meta.Configuration.MetaObjectSection;
                if (section != null)
                {
                    _useCashe = section.UseCache;
                    _cacheItemExpiration = section.CacheItemExpiration;
                    foreach (Mediachase.Velbero.Data.Meta.Configuration.MetaObjectInstanceElement instanceElement in section.Instances)
                    {
                        string metaClassName = instanceElement.MetaClass;
                        Type factoryType = AssemblyUtil.LoadType(instanceElement.Type);

                        // A configured type that implements IMetaObjectFactory becomes its own
                        // factory; any other type is registered with the default factory as the
                        // class to create for that meta class.
                        if (typeof(IMetaObjectFactory).IsAssignableFrom(factoryType))
                            _factoryList.Add((IMetaObjectFactory)Activator.CreateInstance(factoryType));
                        else
                            defaultFactory.AddInstance(metaClassName, factoryType);
                    }
                }

                _defaultFactory = defaultFactory;
                // The default factory is added last, so configured factories are asked first.
                _factoryList.Add(_defaultFactory);

            }
        }
        #endregion;

        #region CreateInstanceFromFactory
        private static bool CanCreateInstance(MetaClass metaClass)
        {
            foreach (IMetaObjectFactory factory in _factoryList)
            {
                if (factory.CanCreate(metaClass))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first factory whose CanCreate returns true wins, so the order of factories sets the
        /// priority. Returns null when none can create the object.
        /// </summary>
        private static MetaObject CreateInstanceFromFactory(MetaClass metaClass)
        {
            foreach (IMetaObjectFactory factory in _factoryList)
            {
                if (factory.CanCreate(metaClass))
                {
                    return factory.CreateInstance(metaClass);
                }
            }
            return null;
        }

        private static MetaObject CreateInstanceFromFactory(MetaClass metaClass, int primaryKeyId)
        {
            foreach (IMetaObjectFactory factory in _factoryList)
            {
                if (factory.CanCreate(metaClass))
                {
                    return factory.CreateInstance(metaClass, primaryKeyId);
                }
            }
            return null;
        }

        private static MetaObject CreateInstanceFromFactory(MetaClass metaClass, CustomTableRow row)
        {
            foreach (IMetaObjectFactory factory in _factoryList)
            {
                if (factory.CanCreate(metaClass))
                {
                    return factory.CreateInstance(metaClass, row);
                }
            }
            return null;
        }
        #endregion;

        #region CreateInstance
        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(string metaClassName)
        {
            return CreateInstance<MetaObject>(metaClassName);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClass">The meta class.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(MetaClass metaClass)
        {
            return CreateInstance<MetaObject>(metaClass);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="primaryKeyId">The primary key id.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(string metaClassName, int primaryKeyId)
        {
            return CreateInstance<MetaObject>(metaClassName, primaryKeyId);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="primaryKeyId">The primary key id.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(MetaClass metaClass, int primaryKeyId)
        {
            return CreateInstance<MetaObject>(metaClass, primaryKeyId);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(string metaClassName, CustomTableRow row)
        {
            return CreateInstance<MetaObject>(metaClassName, row);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public static MetaObject CreateInstance(MetaClass metaClass, CustomTableRow row)
        {
            return CreateInstance<MetaObject>(metaClass, row);
        }

        /// <summary>
        /// Creates the instances.
        /// </summary>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="primaryKeyIds">The primary key ids.</param>
        /// <returns></returns>
        public static MetaObject[] CreateInstances(string metaClassName, params int[] primaryKeyIds)
        {
            return CreateInstances(DataContext.Current.GetMetaClass(metaClassName), primaryKeyIds);
        }

        /// <summary>
        /// Creates the instances.
        /// </summary>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="primaryKeyIds">The primary key ids.</param>
        /// <returns></returns>
        public static MetaObject[] CreateInstances(MetaClass metaClass, params int[] primaryKeyIds)
        {
            if (metaClass == null)
                throw new ArgumentNullException("MetaClass");

            // An empty id list returns an empty array without running a query. A null array throws
            // on Length.
            if (primaryKeyIds.Length == 0)
                return new MetaObject[0];

            return MetaObject.List(metaClass, new FilterElement("PrimaryKeyId", FilterElementType.In, primaryKeyIds));
        }

        /// <summary>
        /// Runs one script that returns one result set per meta class, in the order given by
        /// GetMetaClasses. Rows are bound to the class whose set is being read.
        /// </summary>
        public static MetaObject[] CreateInstances(BatchActivator batch)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            if (batch.IsEmpty)
                return new MetaObject[0];

            List<MetaObject> retVal = new List<MetaObject>();

            if (batch.BuildRequired)
                batch.Build();

            if (DataHelper.UseSpOptimization)
            {
                // Check SP
                string spName = DataHelper.GetTempSpListName("BatchActivator", batch.Script.ToString().GetHashCode());
                DataHelper.CheckTempSp(spName, batch.Script.GetCreateSpScript(spName));
                try
                {
                    using (System.Data.IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, System.Data.CommandType.StoredProcedure, spName, batch.Script.Parameters.ToArray()))
                    {
                        foreach (MetaClass metaClass in batch.GetMetaClasses())
                        {
                            while (reader.Read())
                            {
                                CustomTableRow row = new CustomTableRow(metaClass.GetTableConfig(), reader);
                                retVal.Add(CreateInstance(metaClass, row));
                            }
                            // Moves to the next class's result set; the order of the classes must
                            // match the order of the SELECTs in the script.
                            reader.NextResult();
                        }
                    }
                }
                catch
                {
                    // Remove temp sp
                    DataHelper.RemoveTempSp(spName);
                    // If execution fails, the temporary procedure is dropped so the next call
                    // creates it again, then the error is rethrown.
                    throw;
                }
            }
            else
            {
                using (System.Data.IDataReader reader = SqlHelper.ExecuteReader(SqlContext.Current, System.Data.CommandType.Text, batch.Script.ToString(), batch.Script.Parameters.ToArray()))
                {
                    foreach (MetaClass metaClass in batch.GetMetaClasses())
                    {
                        while (reader.Read())
                        {
                            CustomTableRow row = new CustomTableRow(metaClass.GetTableConfig(), reader);
                            retVal.Add(CreateInstance(metaClass, row));
                        }
                        reader.NextResult();
                    }
                }
            }
            return retVal.ToArray();
            
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(string metaClassName) where T : MetaObject
        {
            return CreateInstance<T>(DataContext.Current.GetMetaClass(metaClassName));
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClass">The meta class.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(MetaClass metaClass) where T : MetaObject
        {
            if (metaClass == null)
                throw new ArgumentNullException("MetaClass");

            // Builds the factory list lazily on first use, before any factory is asked.
            Initialize();

            // First Try Create by Creators
            if (CanCreateInstance(metaClass))
                return (T)CreateInstanceFromFactory(metaClass);

            // Second Attempt Create By default method
            else if (typeof(T) == typeof(BusinessObject) ||
                (typeof(T) == typeof(MetaObject) && BusinessObjectServiceManager.HasInstalledServices(metaClass)))
            {
                return (T)(MetaObject)new BusinessObject(metaClass);
            }
            else if (typeof(T) == typeof(MetaObject))
            {
                return (T)(MetaObject)new MetaObject(metaClass);
            }
            else
            {
                return (T)Activator.CreateInstance(typeof(T), metaClass);
            }
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="primaryKeyId">The primary key id.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(string metaClassName, int primaryKeyId) where T : MetaObject
        {
            return CreateInstance<T>(DataContext.Current.GetMetaClass(metaClassName), primaryKeyId);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="primaryKeyId">The primary key id.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(MetaClass metaClass, int primaryKeyId) where T : MetaObject
        {
            if (metaClass == null)
                throw new ArgumentNullException("MetaClass");

            Initialize();

            // The cache is checked before any factory is asked. Cache entries are keyed by the
            // object's ToString, so that string must match GetUniqueKey for cached objects ever to
            // be found.
            string key = MetaObject.GetUniqueKey(metaClass.Name, primaryKeyId);
            T retVal = DataContext.Current.Cache[key] as T;
            if (retVal == null)
            {
                // First Try Create by Creators
                if (CanCreateInstance(metaClass))
                    retVal = (T)CreateInstanceFromFactory(metaClass, primaryKeyId);

                // Second Attempt Create By default method
                else if (typeof(T) == typeof(BusinessObject) ||
                    (typeof(T) == typeof(MetaObject) && BusinessObjectServiceManager.HasInstalledServices(metaClass)))
                {
                    retVal = (T)(MetaObject)new BusinessObject(metaClass, primaryKeyId);
                }
                else if (typeof(T) == typeof(MetaObject))
                {
                    retVal = (T)(MetaObject)new MetaObject(metaClass, primaryKeyId);
                }
                else
                {
                    retVal = (T)Activator.CreateInstance(typeof(T), metaClass, primaryKeyId);
                }
                // Only objects loaded by key are cached, and only when the configuration turns
                // caching on.
                if (_useCashe)
                    InsertToCache(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(string metaClassName, CustomTableRow row) where T : MetaObject
        {
            return CreateInstance<T>(DataContext.Current.GetMetaClass(metaClassName), row);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(MetaClass metaClass, CustomTableRow row) where T : MetaObject
        {
            if (metaClass == null)
                throw new ArgumentNullException("MetaClass");

            if (row == null)
                throw new ArgumentNullException("Row");

            Initialize();

            // First Try Create by Creators
            if (CanCreateInstance(metaClass))
                return (T)CreateInstanceFromFactory(metaClass, row);

            // Second Attempt Create By default method
            else if (typeof(T) == typeof(BusinessObject) ||
                (typeof(T) == typeof(MetaObject) && BusinessObjectServiceManager.HasInstalledServices(metaClass)))
            {
                return (T)(MetaObject)new BusinessObject(metaClass, row, MetaObjectOptions.Default);
            }
            else if (typeof(T) == typeof(MetaObject))
            {
                return (T)(MetaObject)new MetaObject(metaClass, row, MetaObjectOptions.Default);
            }
            else
            {
                return (T)Activator.CreateInstance(typeof(T), metaClass, row, MetaObjectOptions.Default);
            }
        }

        /// <summary>
        /// Creates the instances.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClassName">Name of the meta class.</param>
        /// <param name="primaryKeyIds">The primary key ids.</param>
        /// <returns></returns>
        public static T[] CreateInstances<T>(string metaClassName, params int[] primaryKeyIds) where T : MetaObject
        {
            return CreateInstances<T>(DataContext.Current.GetMetaClass(metaClassName), primaryKeyIds);
        }

        /// <summary>
        /// Creates the instances.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="metaClass">The meta class.</param>
        /// <param name="primaryKeyIds">The primary key ids.</param>
        /// <returns></returns>
        public static T[] CreateInstances<T>(MetaClass metaClass, params int[] primaryKeyIds) where T : MetaObject
        {
            if (metaClass == null)
                throw new ArgumentNullException("MetaClass");

            if (primaryKeyIds.Length == 0)
                return new T[0];

            return MetaObject.List<T>(metaClass, new FilterElement("PrimaryKeyId", FilterElementType.In, primaryKeyIds));
        }
        #endregion;

        #region Cache Methods
        /// <summary>
        /// Adds the specified meta object to cache.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        /// <param name="absoluteExpiration">The absolute expiration.</param>
        /// <returns></returns>
        public static MetaObject AddToCache(MetaObject metaObject, DateTime absoluteExpiration)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            string key = metaObject.ToString();
            return DataContext.Current.Cache.Add(key, metaObject, absoluteExpiration) as MetaObject;
        }

        /// <summary>
        /// Inserts to cache.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        public static void InsertToCache(MetaObject metaObject)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            string key = metaObject.ToString();
            // Expires _cacheItemExpiration seconds from now; the default is 30 seconds unless
            // configured.
            DataContext.Current.Cache.Insert(key, metaObject, DateTime.Now.AddSeconds(_cacheItemExpiration));
        }

        /// <summary>
        /// Inserts to cache.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        /// <param name="absoluteExpiration">The absolute expiration.</param>
        public static void InsertToCache(MetaObject metaObject, DateTime absoluteExpiration)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            string key = metaObject.ToString();
            DataContext.Current.Cache.Insert(key, metaObject, absoluteExpiration);
        }

        /// <summary>
        /// Removes the specified meta object from cache.
        /// </summary>
        /// <param name="metaObject">The meta object.</param>
        /// <returns></returns>
        public static MetaObject RemoveFromCache(MetaObject metaObject)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            string key = metaObject.ToString();
            return DataContext.Current.Cache.Remove(key) as MetaObject;
        }
        #endregion;
    }
}
