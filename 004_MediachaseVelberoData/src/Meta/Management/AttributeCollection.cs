using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Mediachase.Velbero.Data.Meta.Management
{
    [Serializable]
    public class AttributeCollection : NameObjectCollectionBase, IXmlSerializable, IChangeTracking
    {
        [Serializable]
        protected class XmlSerializedItem
        {
            public string Type;
            public string Data;

            public XmlSerializedItem()
            {
            }

            public XmlSerializedItem(string type, string data)
            {
                Type = type;
                // The markup may use the xsi and xsd prefixes of the document it came from;
                // McXmlSerializer declares them when it parses the value.
                this.Data = data;
            }
        }

        /// <summary>
        /// This tracks which names exist, so that ContainsKey stays true for keys whose value is
        /// null. BaseGet cannot tell a null value from a missing key.
        /// </summary>
        private Hashtable keysCache = new Hashtable();

        public AttributeCollection()
        {
        }

        public AttributeCollection(int capacity)
            : base(capacity)
        { 
        }

        public AttributeCollection(int capacity, AttributeCollection collection)
            : base(capacity)
        {
            this.AddRange(collection);
        }


        protected AttributeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { 
            
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);

            foreach (string key in this.BaseGetAllKeys())
            {
                if (!keysCache.ContainsKey(key))
                    keysCache.Add(key, null);
            }
        }

        public void AddRange(AttributeCollection collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            int count = collection.Count;
            for (Int32 i = 0; i < count; i++)
            {
                String key = collection.GetKey(i);
                Object value = collection.BaseGet(i);

                this.Add(key, value);
            }
        }

        /// <summary>
        /// Adds an entry with the given name and value to the collection.
        /// </summary>
        /// <param name="name">The name of the entry.</param>
        /// <param name="value">The value to add to the new entry. The value can be null.</param>
        /// <exception cref="T:System.NotSupportedException">The collection is read-only.</exception>
        public virtual void Add(String name, Object value)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("Collection Read Only");
            }
            this.SetChanged();

            // BaseAdd keeps duplicate names as separate entries. Lookups by name return only the
            // first of them. Remove drops the name from the cache even if a duplicate is still
            // present.
            this.BaseAdd(name, value);

            if (!keysCache.ContainsKey(name))
                keysCache.Add(name, null);
        }

        /// <summary>
        /// Removes all entries from the collection.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">The collection is read-only.</exception>
        public void Clear()
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("Collection Read Only");
            }
            this.SetChanged();
            this.BaseClear();
            this.keysCache.Clear();
        }

        /// <summary>
        /// Gets the value with the specified name, cast to the given type.
        /// </summary>
        /// <typeparam name="T">The type of the result</typeparam>
        /// <param name="name">The name of the entry.</param>
        /// <returns>The value of the entry.</returns>
        public T GetValue<T>(string name)
        {
            return (T)GetValue(name);
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            if (ContainsKey(name))
                return (T)GetValue(name);
            else
                return defaultValue;
        }

        public T GetValue<T>(int index)
        {
            return (T)GetValue(index);
        }

        /// <summary>
        /// Gets the key at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the key to get.</param>
        /// <returns>The key at the specified index.</returns>
        public virtual string GetKey(int index)
        {
            return this.BaseGetKey(index);
        }

        /// <summary>
        /// Returns the value associated with the specified key.
        /// </summary>
        /// <param name="name">The key whose value to get. The key can be null.</param>
        /// <returns>The value associated with the specified key, or null if the key is not found.</returns>
        [Obsolete("Use indexer or GetValue method.")]
        public Object Get(String name)
        {
            return GetValue(name);
        }

        /// <summary>
        /// Returns the value at the specified index, deserializing it on first access.
        /// </summary>
        /// <param name="index">The zero-based index of the value to get.</param>
        /// <returns>The value at the specified index.</returns>
        public virtual Object GetValue(int index)
        {
            // Values read from XML stay as serialized text until first access. They are then
            // deserialized once and stored back in place. This write-back does not mark the
            // collection as changed.
            object item = this.BaseGet(index);

            if (item != null && item is XmlSerializedItem)
            {
                item = McXmlSerializer.GetObject(((XmlSerializedItem)item).Type, ((XmlSerializedItem)item).Data);
                this.BaseSet(index, item);
            }

            return item;
        }

        /// <summary>
        /// Returns the value associated with the specified key, deserializing it on first access.
        /// </summary>
        /// <param name="name">The key whose value to get. The key can be null.</param>
        /// <returns>The value associated with the specified key, or null if the key is not found.</returns>
        public virtual Object GetValue(String name)
        {
            object item = this.BaseGet(name);

            if (item != null && item is XmlSerializedItem)
            {
                item = McXmlSerializer.GetObject(((XmlSerializedItem)item).Type, ((XmlSerializedItem)item).Data);
                this.BaseSet(name, item);
            }

            return item;
        }

        /// <summary>
        /// Removes the entry with the specified key from the collection.
        /// </summary>
        /// <param name="name">The key of the entry to remove. 
        /// The key can be null.</param>
        /// <exception cref="T:System.NotSupportedException">The collection is read-only.</exception>
        public virtual void Remove(String name)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("Collection Read Only");
            }
            this.SetChanged();
            this.BaseRemove(name); 
            this.keysCache.Remove(name);
        }

        /// <summary>
        /// Sets the value of an entry in the collection, adding the entry if it does not exist.
        /// </summary>
        /// <param name="name">The key of the entry.</param>
        /// <param name="value">The value to set. The value can be null.</param>
        /// <exception cref="T:System.NotSupportedException">The collection is read-only.</exception>
        public virtual void Set(String name, Object value)
        {
            if (this.IsReadOnly)
            {
                throw new NotSupportedException("Collection Read Only");
            }
            this.SetChanged();
            this.BaseSet(name, value);

            if (!keysCache.ContainsKey(name))
                keysCache.Add(name, null);
        }

        /// <summary>
        /// Gets all the keys in the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.String"></see> array that contains all the keys of the collection.</returns>
        public virtual String[] GetAllKeys()
        {
            return this.BaseGetAllKeys();
        }



        /// <summary>
        /// Gets the value at the specified index of the collection.
        /// </summary>
        /// <returns>The value at the specified index.</returns>
        public Object this[int index]
        {
            get
            {
                return this.GetValue(index);
            }
        }

        /// <summary>
        /// Gets or sets the entry with the specified key in the collection.
        /// </summary>
        /// <returns>The value associated with the specified key, or null if the key is not found.</returns>
        public Object this[String name]
        {
            get
            {
                return this.GetValue(name);
            }
            set
            {
                if (this.IsReadOnly)
                {
                    throw new NotSupportedException("Collection Read Only");
                }
                this.SetChanged();
                this.BaseSet(name, value);

                if (!keysCache.ContainsKey(name))
                    keysCache.Add(name, null);
            }
        }

        /// <summary>
        /// Determines whether the collection contains the specified key.
        /// </summary>
        /// <returns>true if the collection contains the key; otherwise, false.</returns>
        public bool ContainsKey(String name)
        {
            return keysCache.ContainsKey(name);
        }

        #region IXmlSerializable Members

        protected virtual XmlSchema GetSchema()
        {
            return null;
        }

        XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
        {
            return this.GetSchema();
        }

        /// <summary>
        /// Expects, for each entry: Attr, then Name, Type, and Value unless Type is "Null". The
        /// values are kept unparsed so that types unknown at load time do not fail until they are
        /// read.
        /// </summary>
        protected virtual void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement();

                string name = String.Empty;
                string type = String.Empty;

                // Name
                reader.ReadStartElement();
                name = reader.ReadString();
                reader.ReadEndElement();

                // Type
                reader.ReadStartElement();
                type = reader.ReadString();
                reader.ReadEndElement();

                if (type == "Null")
                {
                    this.Add(name, null);
                }
                else
                {
                    // Read Value
                    reader.ReadStartElement();

                    // ReadOuterXml already moves past the value's root element. The following
                    // ReadEndElement closes Value.
                    string xml = reader.ReadOuterXml();

                    this.Add(name, new XmlSerializedItem(type, xml));

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();
            }

            // This consumes the collection's own end element, so the caller's reader ends up after
            // it.
            reader.ReadEndElement();
        }

        void System.Xml.Serialization.IXmlSerializable.ReadXml(XmlReader reader)
        {
            ReadXml(reader);
        }

        protected virtual void WriteXml(XmlWriter writer)
        {
            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("Attr");

                // Name
                writer.WriteStartElement("Name");
                writer.WriteString(key);
                writer.WriteEndElement();

                // BaseGet is used instead of GetValue, so values that were never read are written
                // back from their raw text without being deserialized.
                object value = this.BaseGet(key);

                // Write Type
                writer.WriteStartElement("Type");
                if (value != null)
                {
                    if (value is XmlSerializedItem)
                    {
                        writer.WriteString(((XmlSerializedItem)value).Type);
                    }
                    else
                    {
                        writer.WriteString(AssemblyUtil.GetTypeString(value.GetType()));
                    }
                }
                else
                    writer.WriteString("Null");

                writer.WriteEndElement();

                // Write value
                if (value != null)
                {
                    writer.WriteStartElement("Value");

                    if (value is XmlSerializedItem)
                    {
                        writer.WriteRaw(((XmlSerializedItem)value).Data);
                    }
                    else
                    {
                        XmlSerializer valueSerializer = new XmlSerializer(value.GetType());

                        valueSerializer.Serialize(writer, value);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        void System.Xml.Serialization.IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }

        #endregion

        private bool _isChanged;
        /// <summary>
        /// Every mutation marks the collection as changed until AcceptChanges clears the flag.
        /// </summary>
        private void SetChanged()
        {
            IsChanged = true;
        }

        protected virtual bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                _isChanged = value;
            }
        }

        #region IChangeTracking Members

        bool IChangeTracking.IsChanged
        {
            get { return this.IsChanged; }
        }

        protected virtual void AcceptChanges()
        {
            IsChanged = false;
        }

        void IChangeTracking.AcceptChanges()
        {
            this.AcceptChanges();
        }

        #endregion
    }
}
