using JsonFx.Json;
using TC.Data;
using OBDALIA.Contests;

/// <summary> Defines a product that can be purchased </summary>
/// <typeparam name="TProductData"> Type of data that can be embedded in the product </typeparam>
public abstract class BaseProduct<TProductData> : IIdReferenceable where TProductData : class {

	#region Constructors

	protected BaseProduct() {}

	#endregion

	#region Public Properties

	/// <summary> The identifier for the product </summary>
	public string Id { get; set; }

	/// <summary> The current status for the product </summary>
	public string Status { get; set; }

	/// <summary> The name of the product </summary>
	public string Name { get; set; }

	/// <summary> A description of the product </summary>
	public string Description { get; set; }

	/// <summary> The category for the product </summary>
	public string ProductCategory { get; set; }

	/// <summary> The quantity of the product received when purchased </summary>
	public int Quantity { get; set; }

	/// <summary> The default price of the product being sold </summary>
	[JsonName( "price" )]
	protected float _price { get; set; }

	/// <summary> Returns price of product (taken from database) </summary>
	public float NonLocalizedPrice {
		// Reads the database price, with no app store localization applied.
		get {
			return this._price;
		}

		// Writes the serialized "price" field, so JSON and this property share one value.
		set {
			this._price = value;
		}
	}

	/// <summary>
	/// Gets or sets the price tier for the product being sold.
	/// This is currently used as a proxy for IAP products to enable searches on price
	/// </summary>
	public int PriceTier { get; set; }

	/// <summary> The currency used to purchase the product </summary>
	public CurrencyType Currency { get; set; }
	
	/// <summary> Flag that indicates if the product is currently in the Store </summary>
	public bool InStore { get; set; }

	/// <summary> Flag that indicates if the product can be purchased more than once </summary>
	public bool Consumable { get; set; }

	/// <summary> The product type </summary>
	public string Type { get; set; }

	/// <summary> Additional data related to the product </summary>
	public TProductData Data { get; set; }
	
	#endregion

}
