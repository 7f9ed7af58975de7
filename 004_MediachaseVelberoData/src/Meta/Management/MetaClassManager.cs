using System;
using System.Collections.Generic;
using Mediachase.Velbero.Data.Sql;
using Mediachase.Velbero.Data.Sql.Management;
using System.ComponentModel;
using Mediachase.Velbero.Data.Meta.Schema;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
    /// Defines methods to manage <see cref="MetaClass"/> list.
    /// </summary>
    public class MetaClassManager
    {
        /// <summary>
        /// Identifies this snapshot of the meta model. The parameterless constructor always assigns
        /// a new random value, so two managers built that way never share a version.
        /// </summary>
        Guid _versionId;

        #region Events
        /// <summary>
        /// The backing delegates are static, so a handler added through any instance fires for
        /// every manager in the process. The On* methods invoke them with the raising instance as
        /// sender.
        /// </summary>
        private static EventHandler<MetaClassEventArgs> MetaClassCreatingEvent;
        private static EventHandler<MetaClassEventArgs> MetaClassCreatedEvent;
        private static EventHandler<MetaClassEventArgs> MetaClassDeletingEvent;
        private static EventHandler<MetaClassEventArgs> MetaClassDeletedEvent;

        private static EventHandler<MetaFieldEventArgs> MetaFieldCreatingEvent;
        private static EventHandler<MetaFieldEventArgs> MetaFieldCreatedEvent;
        private static EventHandler<MetaFieldEventArgs> MetaFieldDeletingEvent;
        private static EventHandler<MetaFieldEventArgs> MetaFieldDeletedEvent;

        /// <summary>
        /// Occurs when a meta class is creating.
        /// </summary>
        public static event EventHandler<MetaClassEventArgs> MetaClassCreating
        {
            // Synchronized on a static accessor locks on the type, which keeps concurrent += and
            // -= on the shared delegate from losing a subscriber.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaClassCreatingEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaClassCreatingEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta class is created.
        /// </summary>
        public static event EventHandler<MetaClassEventArgs> MetaClassCreated
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaClassCreatedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaClassCreatedEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta class is deleting.
        /// </summary>
        public static event EventHandler<MetaClassEventArgs> MetaClassDeleting
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaClassDeletingEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaClassDeletingEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta class is deleted.
        /// </summary>
        public static event EventHandler<MetaClassEventArgs> MetaClassDeleted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaClassDeletedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaClassDeletedEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta field is creating.
        /// </summary>
        public static event EventHandler<MetaFieldEventArgs> MetaFieldCreating
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaFieldCreatingEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaFieldCreatingEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta field is created.
        /// </summary>
        public static event EventHandler<MetaFieldEventArgs> MetaFieldCreated
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaFieldCreatedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaFieldCreatedEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta field is deleting.
        /// </summary>
        public static event EventHandler<MetaFieldEventArgs> MetaFieldDeleting
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaFieldDeletingEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaFieldDeletingEvent -= value; }
        }

        /// <summary>
        /// Occurs when a meta field is deleted.
        /// </summary>
        public static event EventHandler<MetaFieldEventArgs> MetaFieldDeleted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { MetaFieldDeletedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { MetaFieldDeletedEvent -= value; }
        }

        /// <summary>
        /// Thin internal entry point so code outside this class can trigger the notification and
        /// subclasses can still override the On* method.
        /// </summary>
        internal void RaiseMetaClassDeleting(MetaClass mc)
        {
            OnMetaClassDeleting(mc);
        }

        protected virtual void OnMetaClassDeleting(MetaClass mc)
        {
            // The null check and the call each read the static field. A handler removed on another
            // thread in between can make the call throw.
            if (MetaClassDeletingEvent != null)
                MetaClassDeletingEvent(this, new MetaClassEventArgs(mc));
        }

        internal void RaiseMetaClassDeleted(MetaClass mc)
        {
            OnMetaClassDeleted(mc);
        }

        protected virtual void OnMetaClassDeleted(MetaClass mc)
        {
            if (MetaClassDeletedEvent != null)
                MetaClassDeletedEvent(this, new MetaClassEventArgs(mc));
        }

        internal void RaiseMetaClassCreating(MetaClass mc)
        {
            OnMetaClassCreating(mc);
        }

        protected virtual void OnMetaClassCreating(MetaClass mc)
        {
            if (MetaClassCreatingEvent != null)
                MetaClassCreatingEvent(this, new MetaClassEventArgs(mc));
        }

        internal void RaiseMetaClassCreated(MetaClass mc)
        {
            OnMetaClassCreated(mc);
        }

        protected virtual void OnMetaClassCreated(MetaClass mc)
        {
            if (MetaClassCreatedEvent != null)
                MetaClassCreatedEvent(this, new MetaClassEventArgs(mc));
        }

        internal void RaiseMetaFieldDeleting(MetaClass mc, MetaField mf)
        {
            OnMetaFieldDeleting(mc, mf);
        }

        protected virtual void OnMetaFieldDeleting(MetaClass mc, MetaField mf)
        {
            if (MetaFieldDeletingEvent != null)
                MetaFieldDeletingEvent(this, new MetaFieldEventArgs(mc, mf));
        }

        internal void RaiseMetaFieldDeleted(MetaClass mc, MetaField mf)
        {
            OnMetaFieldDeleted(mc, mf);
        }

        protected virtual void OnMetaFieldDeleted(MetaClass mc, MetaField mf)
        {
            if (MetaFieldDeletedEvent != null)
                MetaFieldDeletedEvent(this, new MetaFieldEventArgs(mc, mf));
        }

        internal void RaiseMetaFieldCreating(MetaClass mc, MetaField mf)
        {
            OnMetaFieldCreating(mc, mf);
        }

        protected virtual void OnMetaFieldCreating(MetaClass mc, MetaField mf)
        {
            if (MetaFieldCreatingEvent != null)
                MetaFieldCreatingEvent(this, new MetaFieldEventArgs(mc, mf));
        }

        internal void RaiseMetaFieldCreated(MetaClass mc, MetaField mf)
        {
            OnMetaFieldCreated(mc, mf);
        }

        protected virtual void OnMetaFieldCreated(MetaClass mc, MetaField mf)
        {
            if (MetaFieldCreatedEvent != null)
                MetaFieldCreatedEvent(this, new MetaFieldEventArgs(mc, mf));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the registered types by dataType.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        public MetaFieldType[] GetRegisteredTypes(McDataType dataType)
        {
            List<MetaFieldType> ret = new List<MetaFieldType>();

            // Linear scan over every registered type. It returns an empty array, never null, when
            // nothing matches.
            foreach (MetaFieldType type in RegisteredTypes)
            {
                if (type.McDataType == dataType)
                    ret.Add(type);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Gets all classes which support cards
        /// </summary>
        /// <returns></returns>
        public MetaClass[] GetMetaClassSupportedCard()
        {
            List<MetaClass> retVal = new List<MetaClass>();

            foreach (MetaClass mc in this.MetaClasses)
            {
                // Card-capable classes are chosen by the class flag alone, whether or not any
                // cards exist yet.
                if (mc.SupportsCards)
                    retVal.Add(mc);
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Gets all meta view by class.
        /// </summary>
        /// <param name="MetaClassName">Name of the meta class.</param>
        /// <returns></returns>
        public MetaView[] GetMetaViews(string MetaClassName)
        {
            List<MetaView> ret = new List<MetaView>();
            foreach (MetaView mv in this.MetaViews)
            {
                // Matches by name with ordinal, case-sensitive string equality. A null name
                // matches only views whose class name is null.
                if (mv.MetaClass.Name == MetaClassName)
                    ret.Add(mv);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Gets all meta view by class.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <returns></returns>
        public MetaView[] GetMetaViews(MetaClass MetaClass)
        {
            List<MetaView> ret = new List<MetaView>();
            foreach (MetaView mv in this.MetaViews)
            {
                // Matches by reference identity, so an equal but separate MetaClass instance finds
                // nothing.
                if (mv.MetaClass == MetaClass)
                    ret.Add(mv);
            }
            return ret.ToArray();
        }
        #endregion

        /// <summary>
        /// Begins the Meta Model edit.
        /// </summary>
        /// <returns></returns>
        public MetaClassManagerEditScope BeginEdit()
        {
            return new MetaClassManagerEditScope();
        }

        #region CreateMetaClass
        /// <summary>
        /// Creates a new Meta Class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        public MetaClass CreateMetaClass(string Name, string FriendlyName)
        {
            // FriendlyName doubles as the plural name, and the class name is used as the table
            // name.
            return CreateMetaClass(Name, FriendlyName, FriendlyName, Name);
        }

        /// <summary>
        /// Creates the new Meta Class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        public MetaClass CreateMetaClass(string Name, string FriendlyName, string PrimaryTableName)
        {
            return CreateMetaClass(Name, FriendlyName, FriendlyName, PrimaryTableName);
        }

        /// <summary>
        /// Creates the new Meta Class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PluralName">Name of the plural.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        public MetaClass CreateMetaClass(string Name, string FriendlyName, string PluralName, string PrimaryTableName)
        {
            // Defaults to an integer key. Only this overload chain lets the caller pick a Guid
            // key.
            return CreateMetaClass(Name, FriendlyName, PluralName, PrimaryTableName, PrimaryKeyId.ValueType.Integer);
        }

        /// <summary>
        /// Creates the new Meta Class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PluralName">Name of the plural.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        /// <param name="primaryKeyType">Type of the primary key.</param>
        public MetaClass CreateMetaClass(string Name, string FriendlyName, string PluralName, string PrimaryTableName, PrimaryKeyId.ValueType primaryKeyType)
        {
            // Name and PrimaryTableName are required. A null FriendlyName or PluralName falls back
            // to Name.
            if (Name == null)
                throw new ArgumentNullException("Name");
            if (FriendlyName == null)
                FriendlyName = Name;
            if (PrimaryTableName == null)
                throw new ArgumentNullException("PrimaryTableName");
            if (PluralName == null)
                PluralName = Name;

            // Checked against the model held by DataContext.Current, not this instance's
            // MetaClasses. The two must be the same manager for the duplicate check to mean
            // anything.
            if (DataContext.Current.MetaModel.MetaClasses.Contains(Name))
                throw new MetaClassAlreadyExistsException();

            MetaClass mc = new MetaClass(Name, FriendlyName);
            mc.PluralName = PluralName;
            // Create primary key
            using (MetaClassManagerEditScope dbContext = this.BeginEdit())
            {
                // Add table
                string tabName = PrimaryTableName;
                // The key column is the class name plus "Id", for example "Contact" gives
                // "ContactId".
                string primaryKey = GetPrimaryKeyName(Name);
                // A Guid key becomes a uniqueidentifier column with the third argument false. An
                // integer key becomes an int column with it true. The table and its
                // stored-procedure script are created before any meta object is registered.
                Table objTable = SqlContext.Current.Database.CreateTable(tabName,
                    Column.CreatePrimaryKey(primaryKey, (primaryKeyType == PrimaryKeyId.ValueType.Guid ? System.Data.SqlDbType.UniqueIdentifier : System.Data.SqlDbType.Int), (primaryKeyType != PrimaryKeyId.ValueType.Guid)));
                Database.ExecuteTableSPCreateScript(objTable);

                mc.DataSource.PrimaryTable = tabName;

                // The friendly name is a resource reference in braces, resolved elsewhere, not a
                // literal label.
                MetaField mfPrimKeyId = new MetaField(primaryKey, "{VelberoFramework.GlobalMetaInfo:PrimaryKeyId}");
                mfPrimKeyId.ReadOnly = true;
                mfPrimKeyId.TypeName = (primaryKeyType == PrimaryKeyId.ValueType.Guid ? "Guid" : "Integer");
                mfPrimKeyId.DataSource.InPrimaryKey = true;
                mfPrimKeyId.DataSource.Table = tabName;
                mfPrimKeyId.DataSource.Columns.Add(primaryKey);
                // Marks the key field as system-owned so it is treated apart from user-defined
                // fields.
                mfPrimKeyId.Attributes.Add("IsSystem", true);

                mc.Fields.Add(mfPrimKeyId);

                // Creating fires before the class joins the collection and Created after. Handlers
                // of Creating therefore cannot find the class in MetaClasses yet. Both fire before
                // SaveChanges, so a later failure can leave handlers having seen a class that was
                // never saved.
                RaiseMetaClassCreating(mc);
                this.MetaClasses.Add(mc);
                RaiseMetaClassCreated(mc);

                // Nothing is committed unless SaveChanges is reached. An exception anywhere above
                // leaves the scope disposed without saving.
                dbContext.SaveChanges();
            }

            // Returned after the scope closes, so the class is already saved when the caller gets
            // it.
            return mc;
        }

        /// <summary>
        /// Gets the name of the primary key.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        static public string GetPrimaryKeyName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

			// Appends "Id" with no separator or casing change.
			return name + "Id";
		}

        /// <summary>
        /// Creates the bridge meta class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PluralName">Name of the plural.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        /// <param name="MetaClass1Name">Name of the meta class1.</param>
        /// <param name="Ref1Name">Name of the ref1.</param>
        /// <param name="Ref1FriendlyName">Name of the ref1 friendly.</param>
        /// <param name="IsRef1Nullable">if set to <c>true</c> [is ref1 nullable].</param>
        /// <param name="MetaClass2Name">Name of the meta class2.</param>
        /// <param name="Ref2Name">Name of the ref2.</param>
        /// <param name="Ref2FriendlyName">Name of the ref2 friendly.</param>
        /// <param name="IsRef2Nullable">if set to <c>true</c> [is ref2 nullable].</param>
        /// <returns></returns>
        public MetaClass CreateBridgeMetaClass(string Name, string FriendlyName, string PluralName, string PrimaryTableName, string MetaClass1Name, string Ref1Name, string Ref1FriendlyName, bool IsRef1Nullable, string MetaClass2Name, string Ref2Name, string Ref2FriendlyName, bool IsRef2Nullable)
        {
            // Neither reference cascades on delete in this overload.
            return CreateBridgeMetaClass(Name, FriendlyName, PluralName, PrimaryTableName, MetaClass1Name, Ref1Name, Ref1FriendlyName, IsRef1Nullable, false, MetaClass2Name, Ref2Name, Ref2FriendlyName, IsRef2Nullable, false);
        }

        /// <summary>
        /// Creates the bridge meta class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PluralName">Name of the plural.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        /// <param name="MetaClass1Name">Name of the meta class1.</param>
        /// <param name="Ref1Name">Name of the ref1.</param>
        /// <param name="Ref1FriendlyName">Name of the ref1 friendly.</param>
        /// <param name="IsRef1Nullable">if set to <c>true</c> [is ref1 nullable].</param>
        /// <param name="IsRef1CascadeDelete">if set to <c>true</c> [is ref1 cascade delete].</param>
        /// <param name="MetaClass2Name">Name of the meta class2.</param>
        /// <param name="Ref2Name">Name of the ref2.</param>
        /// <param name="Ref2FriendlyName">Name of the ref2 friendly.</param>
        /// <param name="IsRef2Nullable">if set to <c>true</c> [is ref2 nullable].</param>
        /// <param name="IsRef2CascadeDelete">if set to <c>true</c> [is ref2 cascade delete].</param>
        /// <returns></returns>
        public MetaClass CreateBridgeMetaClass(string Name, string FriendlyName, string PluralName, string PrimaryTableName, string MetaClass1Name, string Ref1Name, string Ref1FriendlyName, bool IsRef1Nullable, bool IsRef1CascadeDelete, string MetaClass2Name, string Ref2Name, string Ref2FriendlyName, bool IsRef2Nullable, bool IsRef2CascadeDelete)
        {
            // Unlike CreateMetaClass, no argument is null-checked here. A missing referenced class
            // name surfaces only through the indexers below.
            if (DataContext.Current.MetaModel.MetaClasses.Contains(Name))
                throw new MetaClassAlreadyExistsException();

            // Both looked-up classes go unused afterwards. CreateReference receives the names
            // again.
            MetaClass mtc1 = DataContext.Current.MetaModel.MetaClasses[MetaClass1Name];
            MetaClass mtc2 = DataContext.Current.MetaModel.MetaClasses[MetaClass2Name];

            MetaClass mc = new MetaClass(Name, FriendlyName);
            mc.PluralName = PluralName;
            // Create primary key
            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                // Add table
                string tabName = PrimaryTableName;
                string primaryKey = GetPrimaryKeyName(Name);
                // Bridge tables always get an integer key column. No creating or created events
                // are raised for bridge classes.
                Table objTable = SqlContext.Current.Database.CreateTable(tabName, Column.CreatePrimaryKey(primaryKey));
                Database.ExecuteTableSPCreateScript(objTable);

                mc.DataSource.PrimaryTable = tabName;

                MetaField mfPrimKeyId = new MetaField(primaryKey, primaryKey);
                mfPrimKeyId.ReadOnly = true;
                mfPrimKeyId.TypeName = "Integer";
                mfPrimKeyId.DataSource.InPrimaryKey = true;
                mfPrimKeyId.DataSource.Table = tabName;
                mfPrimKeyId.DataSource.Columns.Add(primaryKey);
                mfPrimKeyId.Attributes.Add("IsSystem", true);
                mc.Fields.Add(mfPrimKeyId);

                // The class must be in the collection before CreateReference runs, and the
                // IsBridge attribute is set only after it is added.
                this.MetaClasses.Add(mc);
                mc.Attributes.Add("IsBridge", true);

                // Add two reference fields
                MetaField fldRef1 = mc.CreateReference(MetaClass1Name, Ref1Name, Ref1FriendlyName, IsRef1Nullable, IsRef1CascadeDelete);
                // Each reference adds a foreign key field to the bridge class. Both are then
                // flagged as system fields so they are treated as part of the bridge's structure.
                MetaField fldRef2 = mc.CreateReference(MetaClass2Name, Ref2Name, Ref2FriendlyName, IsRef2Nullable, IsRef2CascadeDelete);

                fldRef1.Attributes.Add("IsSystem", true);
                fldRef2.Attributes.Add("IsSystem", true);

                dbContext.SaveChanges();
            }

            return mc;
        }

        /// <summary>
        /// Creates the new MetaClass Card.
        /// </summary>
        /// <param name="ownerClass">The owner class.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="PluralName">Name of the plural.</param>
        /// <param name="PrimaryTableName">Name of the primary table.</param>
        public MetaClass CreateCardMetaClass(MetaClass ownerClass, string Name, string FriendlyName, string PluralName, string PrimaryTableName)
        {
            if (ownerClass == null)
                throw new ArgumentNullException("ownerClass");
            // Only an owner whose SupportsCards is true may receive a card class. Anything else
            // throws before any table work.
            if (!ownerClass.SupportsCards)
                throw new MetaException(String.Format("MetaClass '{0}' doesnot support cards.", ownerClass.Name));

            if (DataContext.Current.MetaModel.MetaClasses.Contains(Name))
                throw new MetaClassAlreadyExistsException();

            MetaClass mc = new MetaClass(Name, FriendlyName);
            mc.PluralName = PluralName;

            // Create primary key
            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                // Add table
                string tabName = PrimaryTableName;
                string primaryKey = GetPrimaryKeyName(Name);
                // Unlike the other create methods, no stored-procedure script is run for the
                // card's table here.
                Table objTable = SqlContext.Current.Database.CreateTable(tabName, Column.CreatePrimaryKey(primaryKey));

                mc.DataSource.PrimaryTable = tabName;

                MetaField mfPrimKeyId = new MetaField(primaryKey, primaryKey);
                mfPrimKeyId.ReadOnly = true;
                mfPrimKeyId.TypeName = "Integer";
                mfPrimKeyId.DataSource.InPrimaryKey = true;
                mfPrimKeyId.DataSource.Table = tabName;
                mfPrimKeyId.DataSource.Columns.Add(primaryKey);
                mfPrimKeyId.Attributes.Add("IsSystem", true);

                mc.Fields.Add(mfPrimKeyId);

                this.MetaClasses.Add(mc);
                // IsCard and OwnerMetaClass, holding the owner's name, are how the card is later
                // linked back to its owner.
                mc.Attributes.Add("IsCard", true);
                mc.Attributes.Add("OwnerMetaClass", ownerClass.Name);

                // need to add card field to an owner
                ownerClass.ResetTableConfig();

                // The card references its owner through a field named after the owner class,
                // created non-nullable so every card row belongs to an owner row.
                MetaField field = mc.CreateReference(ownerClass, ownerClass.Name, ownerClass.FriendlyName, false);
                // Unlike the other system flags, which store true, this one stores an empty
                // string.
                field.Attributes.Add("IsSystem", "");

                dbContext.SaveChanges();
                // Returning inside the using block still disposes the scope, after SaveChanges has
                // run.
                return mc;
            }
        }
        #endregion

        #region CreateMetaView
        /// <summary>
        /// Creates the meta view.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="AvailableFields">The available fields.</param>
        /// <returns></returns>
        public MetaView CreateMetaView(string MetaClass, string Name, string FriendlyName, string[] AvailableFields)
        {
            MetaClass mc = this.MetaClasses[MetaClass];

            List<MetaField> lFields = new List<MetaField>();
            // Names the class lacks are silently skipped. An empty or all-unknown list yields a
            // view with no fields. A null list throws.
            foreach (string fieldName in AvailableFields)
            {
                if (mc.Fields.Contains(fieldName))
                    lFields.Add(mc.Fields[fieldName]);
            }

            return CreateMetaView(mc, null, Name, FriendlyName, lFields.ToArray());
        }

        /// <summary>
        /// Creates a new meta view.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <param name="Card">The card.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="AvailableFields">The available fields.</param>
        /// <returns></returns>
        public MetaView CreateMetaView(string MetaClass, string Card, string Name, string FriendlyName, string[] AvailableFields)
        {
            MetaClass mc = this.MetaClasses[MetaClass];
			// A null or empty card name means no card. A non-empty name must exist or the indexer
			// decides the outcome.
			MetaClass card = string.IsNullOrEmpty(Card) ? null : this.MetaClasses[Card];

            List<MetaField> lFields = new List<MetaField>();
            foreach (string fieldName in AvailableFields)
            {
                // A name present on both the class and the card resolves to the class field.
                if (mc.Fields.Contains(fieldName))
                    lFields.Add(mc.Fields[fieldName]);
                else if (card != null && card.Fields.Contains(fieldName))
                    lFields.Add(card.Fields[fieldName]);
            }

            return CreateMetaView(mc, card, Name, FriendlyName, lFields.ToArray());
        }

        /// <summary>
        /// Creates a new meta view.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="AvailableFields">The available fields.</param>
        /// <returns></returns>
        public MetaView CreateMetaView(MetaClass MetaClass, string Name, string FriendlyName, MetaField[] AvailableFields)
        {
            // Unlike the overload below, this one does not trim Name or FriendlyName.
            return CreateMetaView(MetaClass, null, Name, FriendlyName, AvailableFields, new FilterElementCollection(), new SortingElementCollection());
        }

        /// <summary>
        /// Creates the new meta view with all Fields available.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <param name="Card">The card.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="AvailableFields">The available fields.</param>
        /// <returns></returns>
        public MetaView CreateMetaView(MetaClass MetaClass, MetaClass Card, string Name, string FriendlyName, MetaField[] AvailableFields)
        {
            // Trimming here throws NullReferenceException on a null name or friendly name, before
            // the explicit checks further down are reached.
            Name = Name.Trim();
            FriendlyName = FriendlyName.Trim();

            return CreateMetaView(MetaClass, Card, Name, FriendlyName, AvailableFields, new FilterElementCollection(), new SortingElementCollection());
        }

        /// <summary>
        /// Creates the meta view.
        /// </summary>
        /// <param name="MetaClass">The meta class.</param>
        /// <param name="Card">The card.</param>
        /// <param name="Name">The name.</param>
        /// <param name="FriendlyName">Name of the friendly.</param>
        /// <param name="AvailableFields">The available fields.</param>
        /// <param name="Filters">The filters.</param>
        /// <param name="Sorting">The sorting.</param>
        public MetaView CreateMetaView(MetaClass MetaClass, MetaClass Card, string Name, string FriendlyName, MetaField[] AvailableFields, FilterElementCollection Filters, SortingElementCollection Sorting)
        {
            if (Name == null)
                throw new ArgumentNullException("Name");
            if (Filters == null)
                throw new ArgumentNullException("Filters");
            if (Sorting == null)
                throw new ArgumentNullException("Sorting");
            if (FriendlyName == null)
                FriendlyName = Name;

            // Reuses the meta class exception type for a duplicate view name, and checks
            // DataContext.Current's model rather than this instance.
            if (DataContext.Current.MetaModel.MetaViews.Contains(Name))
                throw new MetaClassAlreadyExistsException();

            MetaView mv = new MetaView(MetaClass, Name, FriendlyName);

            using (MetaClassManagerEditScope dbContext = this.BeginEdit())
            {
                mv.Card = Card;
                mv.Filters.AddRange(Filters);
                // Sorting is added as a whole collection in one Add call, while filters and fields
                // are added item by item.
                mv.Sorting.Add(Sorting);
                mv.AvailableFields.AddRange(AvailableFields);

                this.MetaViews.Add(mv);
                dbContext.SaveChanges();
            }

            return mv;
        }
        #endregion

        #region DeleteMetaClass
        /// <summary>
        /// Deletes the specified meta class.
        /// </summary>
        /// <param name="metaclass">The meta class.</param>
        public void DeleteMetaClass(MetaClass metaclass)
        {
            if (metaclass == null)
                throw new ArgumentNullException("metaclass");

            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                // Notify CAB that meta class is deleting.
                RaiseMetaClassDeleting(metaclass);

                // Uninstall all services
                string[] iifo = BusinessObjectServiceManager.GetInstalledServices(metaclass);
                // Services are uninstalled first, while the class and its fields are still intact.
                foreach (string iif in iifo)
                {
                    BusinessObjectServiceManager.UninstallService(metaclass, iif);
                }

                // Delete all Cards
                if (metaclass.SupportsCards)
                {
                    // Recursive: each card runs this whole method, including its own events and
                    // nested SaveChanges, inside the outer scope.
                    foreach (MetaClass c in metaclass.GetCards())
                    {
                        DeleteMetaClass(c);
                    }
                }

                // Process references from other metaclasses.
                MetaField[] upReferences = metaclass.FindReferencesTo();
                // Fields in other classes that point here are deleted before this table is
                // dropped, so their foreign keys stop referencing it.
                foreach (MetaField mf in upReferences)
                {
                    mf.Owner.DeleteMetaField(mf);
                }

                if (metaclass.IsCard)
                {
                    // A deleted card makes its owner rebuild its table layout.
                    metaclass.CardOwner.ResetTableConfig();
                }

                // Remove MetaViews
                foreach (MetaView mv in GetMetaViews(metaclass))
                {
                    _metaViews.Remove(mv);
                }

				// Delete Meta Fields with source types in case if they are not used.
				for (int i = metaclass.Fields.Count - 1; i >= 0; i--)
				{
					MetaField mf = metaclass.Fields[i];
					IMetaFieldInstaller installer = MetaFieldType.GetInstaller(mf.TypeName);
					if (installer != null)
					{
						switch (mf.GetOriginalMetaType().McDataType)
						{
							case McDataType.File:
								metaclass.DeleteMetaField(mf);
								break;
							case McDataType.Enum:
								metaclass.DeleteMetaField(mf);
								break;
							case McDataType.Identifier:
								metaclass.DeleteMetaField(mf);
								break;
						}
					}
				}

				// Remove enums that were private for this class
				for (int i = RegisteredTypes.Count - 1; i >= 0; i--)
				{
					MetaFieldType type = RegisteredTypes[i];
					if (type.McDataType == McDataType.Enum)
					{
						string privateFor = type.Attributes.GetValue<string>("Private", string.Empty);
						if (privateFor == metaclass.Name)
						{
							MetaEnum.Remove(type);
						}
					}
				}

                // Delete table
                Table table = SqlContext.Current.Database.Tables[metaclass.DataSource.PrimaryTable];
                // A missing table is tolerated, so a half-created class can still be removed from
                // the model.
                if (table != null)
                {
                    // Stored procedures and foreign keys are removed before the table, since SQL
                    // Server will not drop a table while a foreign key constraint still refers to
                    // it.
                    Database.ExecuteTableSPCleanScript(table);

                    // Remove foreign keys
                    foreach (Relationship rel in table.GetRelationships())
                    {
                        SqlContext.Current.Database.DropRelation(rel);
                    }

                    SqlContext.Current.Database.DropTable(table);
                }

                // Extended tables are cleaned and dropped in the same order as the primary table.
                foreach (string strTableName in metaclass.DataSource.ExtendedTables)
                {
                    Table tableX = SqlContext.Current.Database.Tables[strTableName];
                    if (tableX != null)
                    {
                        Database.ExecuteTableSPCleanScript(tableX);
                        // Remove foreign keys
                        foreach (Relationship rel in tableX.GetRelationships())
                        {
                            SqlContext.Current.Database.DropRelation(rel);
                        }

                        SqlContext.Current.Database.DropTable(tableX);
                    }
                }

                // Remove from collection.
                this.MetaClasses.Remove(metaclass);

                // Notify CAB that meta class is deleted.
                RaiseMetaClassDeleted(metaclass);

                // Save changes.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the specified metaclass.
        /// </summary>
        /// <param name="metaclassName">Name of the metaclass.</param>
        public void DeleteMetaClass(string metaclassName)
        {
            if (metaclassName == null)
                throw new ArgumentNullException("metaclassName");

            // An unknown name is a silent no-op, unlike a null name, which throws.
            if (MetaClasses.Contains(metaclassName))
                DeleteMetaClass(MetaClasses[metaclassName]);
        }
        #endregion

        #region DeleteMetaView
        /// <summary>
        /// Deletes the meta view.
        /// </summary>
        /// <param name="MetaView">The meta view.</param>
        public void DeleteMetaView(MetaView MetaView)
        {
            if (MetaView == null)
                throw new ArgumentNullException("MetaView");

            using (MetaClassManagerEditScope dbContext = this.BeginEdit())
            {
                this.MetaViews.Remove(MetaView);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the meta view.
        /// </summary>
        /// <param name="MetaViewName">Name of the meta view.</param>
        public void DeleteMetaView(string MetaViewName)
        {
            if (MetaViewName == null)
                throw new ArgumentNullException("MetaViewName");

            // An unknown view name does nothing.
            if (MetaViews.Contains(MetaViewName))
                DeleteMetaView(MetaViews[MetaViewName]);
        }
        #endregion

        #region CreateMetaFieldMap
        /// <summary>
        /// Creates the meta field map.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="srcMetaClassName">Name of the source meta class.</param>
        /// <param name="destMetaClassName">Name of the meta class.</param>
        /// <param name="references">The references.</param>
        /// <returns></returns>
        public MetaFieldMap CreateMetaFieldMap(string name, string srcMetaClassName, string destMetaClassName, params MetaField[] references)
        {
            // Lookup failures are left to GetMetaClass. A null result reaches the null checks in
            // the overload below.
            return CreateMetaFieldMap(name, DataContext.Current.GetMetaClass(srcMetaClassName), DataContext.Current.GetMetaClass(destMetaClassName), references);
        }

        /// <summary>
        /// Creates the meta field map.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="srcMetaClass">The meta class.</param>
        /// <param name="destMetaClass">The meta class.</param>
        /// <param name="references">The references.</param>
        /// <returns></returns>
        public MetaFieldMap CreateMetaFieldMap(string name, MetaClass srcMetaClass, MetaClass destMetaClass, params MetaField[] references)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (srcMetaClass == null)
                throw new ArgumentNullException("srcMetaClass");
            if (destMetaClass == null)
                throw new ArgumentNullException("destMetaClass");
            if (references == null)
                throw new ArgumentNullException("references");

            // Duplicate map names are rejected against DataContext.Current's model before anything
            // is built.
            if (DataContext.Current.MetaModel.MetaFieldMaps.Contains(name))
                throw new MetaFieldMapAlreadyExistsException();

            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                MetaFieldMap map = new MetaFieldMap(name, srcMetaClass, destMetaClass, references);
                MetaFieldMaps.Add(map);
                dbContext.SaveChanges();
                // Returned from inside the using block, after SaveChanges has run.
                return map;
            }
        }
        #endregion

        #region DeleteMetaFieldMap
        /// <summary>
        /// Deletes the meta field map.
        /// </summary>
        /// <param name="mapName">Name of the map.</param>
        public void DeleteMetaFieldMap(string mapName)
        {
            if (mapName == null)
                throw new ArgumentNullException("mapName");

            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                MetaFieldMaps.Remove(mapName);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the meta field map.
        /// </summary>
        /// <param name="map">The map.</param>
        public void DeleteMetaFieldMap(MetaFieldMap map)
        {
            if (map == null)
                throw new ArgumentNullException("map");

            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                MetaFieldMaps.Remove(map);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the meta field map.
        /// </summary>
        /// <param name="index">The index.</param>
        public void DeleteMetaFieldMap(int index)
        {
            using (MetaClassManagerEditScope dbContext = BeginEdit())
            {
                // No bounds check here. An out-of-range index throws from the collection, and the
                // scope is disposed without saving.
                MetaFieldMaps.RemoveAt(index);
                dbContext.SaveChanges();
            }
        }
        #endregion

        #region public Properties

        /// <summary>
        /// Gets the version id of the MetaModel
        /// </summary>
        /// <value>The version id.</value>
        [System.Xml.Serialization.XmlIgnore]
        public Guid VersionId
        {
            get { return _versionId; }
            internal set { _versionId = value; }
        }

        MetaClassCollection _metaClasses = new MetaClassCollection();
        /// <summary>
        /// Gets the MetaClasses.
        /// </summary>
        /// <value>The meta classes.</value>
        public MetaClassCollection MetaClasses
        {
            get { return _metaClasses; }
        }

        MetaViewCollection _metaViews = new MetaViewCollection();
        /// <summary>
        /// Gets the MetaViews.
        /// </summary>
        /// <value>The meta views.</value>
        public MetaViewCollection MetaViews
        {
            get { return _metaViews; }
        }

        MetaFieldTypeCollection _types = new MetaFieldTypeCollection();
        /// <summary>
        /// Gets the RegisteredTypes.
        /// </summary>
        /// <value>The registered types.</value>
        public MetaFieldTypeCollection RegisteredTypes
        {
            get { return _types; }
        }

        MetaFieldMapCollection _metaFieldMaps = new MetaFieldMapCollection();
        /// <summary>
        /// Gets the MetaFieldMaps.
        /// </summary>
        /// <value>The meta field maps.</value>
        public MetaFieldMapCollection MetaFieldMaps
        {
            get { return _metaFieldMaps; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaClassManager"/> class.
        /// </summary>
        public MetaClassManager()
        {
            // Each new manager gets a fresh random version. Pass a known id to the other
            // constructor to keep an existing version.
            _versionId = Guid.NewGuid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaClassManager"/> class.
        /// </summary>
        /// <param name="versionId">The version id.</param>
        public MetaClassManager(Guid versionId)
        {
            _versionId = versionId;
        }
    }
}
