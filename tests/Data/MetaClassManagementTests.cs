/*
 * Builds a small in-memory model (Contact, and Order with a reference to Contact and a field
 * showing the Contact's name, plus a back reference and a view on Contact) and installs it as the
 * current context. The tests then check decisions the manager makes from the model alone, such as
 * reference lookups, field map paths, refused duplicate or unknown names, delete and card checks,
 * identifier mask validation and identifier type removal. xUnit builds a new instance for each
 * test, so each one starts from a fresh model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Meta;
using Mediachase.Velbero.Data.Meta.Management;
using Mediachase.Velbero.Data.Meta.Management.SqlSerialization;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Managing classes and fields changes tables on the server inside an edit scope; what is
	/// tested here is what the manager decides before that: the checks and the lookups in the model.
	/// </summary>
	public class MetaClassManagementTests
	{
		private readonly MetaClassManager _model = InMemoryModel.NewModel();
		private readonly MetaClass _contact;
		private readonly MetaClass _order;

		public MetaClassManagementTests()
		{
			_contact = InMemoryModel.AddClass(_model, "Contact", InMemoryModel.Field("Name", MetaFieldType.Text, true));
			// MetaClassName names the class a field points at; the referenced field also names the
			// shown field and, through RefName, the reference field it follows.
			MetaField contactRef = InMemoryModel.Field("ContactId", MetaFieldType.Reference, true);
			contactRef.Attributes.Add("MetaClassName", "Contact");
			MetaField contactName = InMemoryModel.Field("ContactName", MetaFieldType.ReferencedField, true);
			contactName.Attributes.Add("MetaClassName", "Contact");
			contactName.Attributes.Add("MetaFieldName", "Name");
			contactName.Attributes.Add("RefName", "ContactId");
			_order = InMemoryModel.AddClass(_model, "Order", contactRef, contactName);
			MetaField orders = InMemoryModel.Field("Orders", MetaFieldType.BackReference, true);
			orders.Attributes.Add("MetaClassName", "Order");
			orders.Attributes.Add("MetaFieldName", "ContactId");
			_contact.Fields.Add(orders);
			_model.MetaViews.Add(new MetaView(_contact, "AllContacts", "All contacts"));
			// No tables are needed here; making the context current is what lets lookups through
			// DataContext.Current find this model.
			InMemoryModel.Use(_model);
		}

		[Fact]
		public void ReferencesAreFoundFromBothEnds()
		{
			MetaField reference = _order.Fields["ContactId"];

			Assert.Equal(new[] { reference }, _contact.FindReferencesTo());
			Assert.Equal(new[] { reference }, _order.GetReferences("Contact"));
			Assert.Same(_contact, reference.ReferenceToMetaClass);
			// The back reference is the Contact field whose MetaClassName and MetaFieldName name
			// Order and ContactId.
			Assert.Same(_contact.Fields["Orders"], _contact.GetBackReference(reference));
			Assert.Equal(new[] { _order.Fields["ContactName"] }, _order.GetReferencedFields("ContactId"));
			Assert.Equal(PrimaryKeyId.ValueType.Integer, _order.PrimaryKeyType);
			// The key name is the class name followed by Id, matching the key that AddClass
			// creates.
			Assert.Equal("OrderId", MetaClassManager.GetPrimaryKeyName("Order"));
			Assert.Equal(new[] { _model.MetaViews["AllContacts"] }, _model.GetMetaViews("Contact"));
		}

		[Fact]
		public void FieldMapsFollowReferencesToTheDestinationClass()
		{
			// A map from Contact to Order goes through Order.ContactId, as SqlSerializer stores it.
			List<MetaField[]> paths = MetaFieldMap.FindAllAvailableReferences("Contact", "Order");

			Assert.Single(paths);
			Assert.Equal(new[] { _order.Fields["ContactId"] }, paths[0]);
			// Paths go from the source class to a reference field in the destination class, so the
			// reverse direction finds none.
			Assert.Empty(MetaFieldMap.FindAllAvailableReferences("Order", "Contact"));
		}

		[Fact]
		public void AStoredFieldMapFindsItsReferencesInTheModelBeingLoaded()
		{
			// While the model loads, the current context has none; reading it would start the load again.
			DataContext.Current = new DataContext(InMemoryModel.Unreachable);
			// The ids in the row are turned into class names through the dictionary passed below,
			// and the stored reference must resolve against that model rather than the empty
			// current context.
			mcmd_MetaFieldMapRow row = new mcmd_MetaFieldMapRow();
			row.SrcMetaClassId = 1;
			row.DestMetaClassId = 2;
			row.XSReferences = McXmlSerializer.GetString<List<string>>(new List<string> { "Contact::ContactId" });
			row.XSElements = McXmlSerializer.GetString<List<string[]>>(new List<string[]>());

			MetaFieldMap map = (MetaFieldMap)typeof(SqlSerializer).GetMethod("DeserializeMetaFieldMap", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { _model, new Dictionary<int, string> { { 1, "Contact" }, { 2, "Order" } }, row });

			Assert.Equal(new[] { _order.Fields["ContactId"] }, map.References);
		}

		[Fact]
		public void NamesInUseAreRefused()
		{
			_model.MetaFieldMaps.Add(new MetaFieldMap("ContactToOrder", _contact, _order, _order.Fields["ContactId"]));

			// A view name that is already in use is refused with the same exception as a class
			// name.
			Assert.Throws<MetaClassAlreadyExistsException>(() => _model.CreateMetaClass("Contact", "Contact"));
			Assert.Throws<MetaClassAlreadyExistsException>(() => _model.CreateMetaView(_contact, "AllContacts", "Again", new MetaField[0]));
			Assert.Throws<MetaFieldAlreadyExistsException>(() => _contact.CreateMetaField("Name", "Name", MetaFieldType.Text, new AttributeCollection()));
			Assert.Throws<MetaFieldMapAlreadyExistsException>(() => _model.CreateMetaFieldMap("ContactToOrder", _contact, _order));
			Assert.Throws<ArgumentNullException>(() => _model.CreateMetaClass(null, "Nameless"));
		}

		[Fact]
		public void UnknownNamesAreReported()
		{
			DataContext context = DataContext.Current;

			Assert.Throws<ArgumentException>(() => context.GetMetaClass("Invoice"));
			Assert.Throws<ArgumentException>(() => context.GetMetaView("Invoices"));
			Assert.Throws<ArgumentException>(() => context.GetMetaFieldType("Money"));
			Assert.Throws<ArgumentNullException>(() => context.GetMetaClass(null));
			Assert.Same(_contact, context.GetMetaClass("Contact"));
		}

		[Fact]
		public void CardsNeedAnOwnerWithACardField()
		{
			// Contact has no card field, so creating a card class for it and listing its cards
			// both throw.
			Assert.False(_contact.SupportsCards);
			Assert.Throws<MetaException>(() => _model.CreateCardMetaClass(_contact, "Vip", "Vip", "Vips", "cls_Vip"));
			Assert.Throws<MetaException>(() => _contact.GetCards());
		}

		[Fact]
		public void AFieldThatAnotherClassShowsCannotBeDeleted()
		{
			// Order.ContactName shows Contact.Name, so deletion is refused and the exception names
			// Order.
			MetaFieldReferencedException error = Assert.Throws<MetaFieldReferencedException>(() => _contact.DeleteMetaField(_contact.Fields["Name"]));

			Assert.Equal("Order", error.MetaClassName);
		}

		[Fact]
		public void BackReferencesOnlyPointAtReferencesToTheClass()
		{
			// The Order reference points at Contact, not Order, so it cannot back a reference on
			// Order; fields that are not references of the named class are refused too.
			Assert.Throws<ArgumentException>(() => _order.CreateBackReference(_order.Fields["ContactId"], "Self", "Self"));
			Assert.Throws<ArgumentException>(() => _contact.CreateBackReference("Order", "NoSuchField", "X", "X"));
			Assert.Throws<ArgumentException>(() => _contact.GetBackReference(_contact.Fields["Name"]));
		}

		[Theory]
		[InlineData(null, 5, typeof(ArgumentNullException))]
		[InlineData("", 5, typeof(ArgumentNullException))]
		[InlineData("ORD-", 5, typeof(ArgumentException))]
		[InlineData("ORD-#", 0, typeof(ArgumentOutOfRangeException))]
		public void IdentifierMasksNeedADigitPlaceholder(string mask, int digits, Type error)
		{
			// Null or empty masks throw ArgumentNullException, a mask without '#' throws
			// ArgumentException, and zero digits throw ArgumentOutOfRangeException.
			Assert.Throws(error, () => MetaIdentifier.Create("OrderNo", "Order number", MetaIdentifierType.Global, MetaIdentifierPeriodType.None, mask, digits, false));
		}

		[Fact]
		public void OnlyUnusedIdentifierTypesAreRemoved()
		{
			MetaFieldType number = new MetaFieldType("OrderNo", McDataType.Identifier);
			_model.RegisteredTypes.Add(number);
			MetaField field = InMemoryModel.Field("Number", "OrderNo", true);
			_order.Fields.Add(field);

			// Order.Number uses the new identifier type, so removal is refused; Text is refused as
			// well, since it is not an identifier type.
			Assert.True(MetaIdentifier.IsUsed(number));
			Assert.Throws<InvalidOperationException>(() => MetaIdentifier.Remove(number));
			Assert.Throws<InvalidOperationException>(() => MetaIdentifier.Remove(_model.RegisteredTypes[MetaFieldType.Text]));
		}
	}
}
