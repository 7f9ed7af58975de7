using System;

namespace Mediachase.Velbero.Data.Meta
{
	/// <summary>
	/// Provides request form handling (validation etc.) for meta class, item or row item types/manager/gateways.
	/// </summary>
	public class BusinessObjectRequestFormBlock
	{
		private BusinessObjectRequest _request = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="BusinessObjectRequestFormBlock"/> class.
		/// </summary>
		public BusinessObjectRequestFormBlock()
		{ }

		/// <summary>
		/// Inits the object.
		/// </summary>
		/// <param name="request">The request.</param>
		public void Init(BusinessObjectRequest request)
		{
			this.InnerRequest = request;
			OnInit();
		}

		/// <summary>
		/// Called when [init].
		/// </summary>
		protected virtual void OnInit()
		{ }

		/// <summary>
		/// Gets the inner request.
		/// </summary>
		/// <value>The inner request.</value>
		protected BusinessObjectRequest InnerRequest
		{
			get { return _request; }
			set { _request = value; }
		}

		/// <summary>
		/// Gets the form item.
		/// </summary>
		/// <typeparam name="T">Form item type</typeparam>
		/// <param name="formItemName">Name of the form item.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>If item does not exists or is null, returns defaultValue. Throws <see cref="InvalidCastException"/> if item is not of type <typeparamref name="T"/>.</returns>
		protected virtual T GetFormItem<T>(string formItemName, T defaultValue)
		{
			return InnerRequest.GetFormItem<T>(formItemName, defaultValue);
		}

		/// <summary>
		/// Gets the form item.
		/// </summary>
		/// <typeparam name="T">Form item type</typeparam>
		/// <param name="formItemName">Name of the form item.</param>
		/// <returns>If item does not exists or is null, returns default(<typeparamref name="T"/>). Throws <see cref="InvalidCastException"/> if item is not of type <typeparamref name="T"/>.</returns>
		protected virtual T GetFormItem<T>(string formItemName)
		{
			return InnerRequest.GetFormItem<T>(formItemName, default(T));
		}

		/// <summary>
		/// Sets the form item.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="formItemName">Name of the form item.</param>
		/// <param name="newValue">The new value.</param>
		protected virtual void SetFormItem<T>(string formItemName, T newValue)
		{
			InnerRequest.SetFormItem<T>(formItemName, newValue);
		}
	}
}
