using System.Configuration;

namespace Mediachase.Velbero.Core.Configuration
{
    /// <summary>
    /// Source the UI type reads its data from; Default is used when the attribute is omitted.
    /// </summary>
    public enum MetaUITypeDataSource
    {
        Default,
        History
    }

    /// <summary>
    /// Configuration entry describing one form or view UI type. Category is expected to be one of
    /// the constants below.
    /// </summary>
    public class MetaUITypeElement : ConfigurationElement
    {
        public const string ViewCategory = "View";
        public const string FormCategory = "Form";
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaUITypeElement"/> class.
        /// </summary>
        public MetaUITypeElement()
        { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaUITypeElement"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		/// <param name="category">The category.</param>
		/// <param name="isSystem">if set to <c>true</c> [is system].</param>
		public MetaUITypeElement(string id, string name, string category, bool isSystem)
		{
			this.Id = id;
			this.Name = name;
			this.Category = category;
			this.IsSystem = isSystem;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MetaUITypeElement"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		/// <param name="category">The category.</param>
		/// <param name="isSystem">if set to <c>true</c> [is system].</param>
		/// <param name="dataSource">The data source.</param>
		public MetaUITypeElement(string id, string name, string category, bool isSystem, MetaUITypeDataSource dataSource)
		{
			this.Id = id;
			this.Name = name;
			this.Category = category;
			this.IsSystem = isSystem;
			this.DataSource = dataSource;
		}

	    /// <summary>
	    /// Gets or sets the id.
	    /// </summary>
	    /// <value>The id.</value>
	    [ConfigurationProperty("id", DefaultValue = "", IsRequired = true)]
	    public string Id
	    {
			// Required, yet it defaults to an empty string.
			get { return (string)base["id"]; }
			set { base["id"] = value; }
	    }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			// Name, not Id, is the collection key, so two entries with the same name clash.
			get { return (string)base["name"]; }
			set { base["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		/// <value>The category.</value>
		[ConfigurationProperty("category", DefaultValue = MetaUITypeElement.FormCategory)]
		public string Category
		{
			// Omitting the attribute makes the type a form.
			get { return (string)base["category"]; }
			set { base["category"] = value; }
		}

		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>The data source.</value>
		[ConfigurationProperty("dataSource", DefaultValue = MetaUITypeDataSource.Default)]
		public MetaUITypeDataSource DataSource
		{
			get { return (MetaUITypeDataSource)base["dataSource"]; }
			set { base["dataSource"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is system.
		/// </summary>
		/// <value><c>true</c> if this instance is system; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("isSystem", DefaultValue = true)]
		public bool IsSystem
		{
			// A type counts as system unless the attribute says otherwise.
			get { return (bool)base["isSystem"]; }
			set { base["isSystem"] = value; }
		}

		/// <summary>
		/// Gets or sets the multiplicity.
		/// </summary>
		/// <value>The multiplicity.</value>
        [ConfigurationProperty("multiplicity", DefaultValue="")]
		public string Multiplicity
		{
			get { return (string)base["multiplicity"]; }
			set { base["multiplicity"] = value; }
		}
	}
}
