// Stand-in for the Hatch SDK (Rcs): payment (app-store billing). Unreachable, the catalog stays empty. Reachable, the catalog
// is the service's file Catalog.json (a list of {"id", "price", "clientData": {...}}). No purchase is ever paid: reachable,
// the store answers that the payment was not made (canceled); the wallet holds no voucher.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Rcs
{
	public class Payment
	{
		public enum CatalogBackend { FlightdeckcatalogBackend }
		public enum ErrorCode { NoError, ErrorOperationCanceled, ErrorNetworkFailure }

		public class Info
		{
		}

		public class Product
		{
			private string m_id;
			private string m_price;
			private string m_clientData;

			/// <summary>A catalog entry: its id, display price and client data (a JSON object).</summary>
			public Product(string id, string price, string clientData)
			{
				m_id = id;
				m_price = price;
				m_clientData = clientData;
			}

			public string GetId() { return m_id; }
			public string GetPrice() { return m_price; }
			public string GetClientDataString() { return m_clientData; }

			/// <summary>The client data's top-level entries, non-string values as their JSON text.</summary>
			public Dictionary<string, string> GetClientData()
			{
				Dictionary<string, string> data = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(m_clientData))
				{
					using (JsonDocument document = JsonDocument.Parse(m_clientData))
					{
						foreach (JsonProperty property in document.RootElement.EnumerateObject())
						{
							data[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
						}
					}
				}
				return data;
			}
		}

		public class Voucher
		{
			private string m_productId;

			internal Voucher(string productId)
			{
				m_productId = productId;
			}

			public string GetProductId() { return m_productId; }
		}

		private IdentitySessionBase m_identity;
		private CatalogBackend m_backend;
		private List<Product> m_catalog = new List<Product>();

		public Payment(IdentitySessionBase identity, CatalogBackend backend)
		{
			m_identity = identity;
			m_backend = backend;
		}

		public void Initialize(Action<string> onSuccess, Action<ErrorCode, string> onError, Action<Info> onProgress)
		{
			if (!Application.Reachable)
			{
				Application.Post(() => onError(ErrorCode.ErrorNetworkFailure, Application.NETWORK_MESSAGE));
				return;
			}
			Application.Post(() =>
			{
				m_catalog = new List<Product>();
				string path = Application.ServerFile("Catalog.json");
				if (path != null)
				{
					using (JsonDocument document = JsonDocument.Parse(System.IO.File.ReadAllText(path)))
					{
						foreach (JsonElement p in document.RootElement.EnumerateArray())
						{
							m_catalog.Add(new Product(p.GetProperty("id").GetString(), p.GetProperty("price").GetString(), p.GetProperty("clientData").GetRawText()));
						}
					}
				}
				onSuccess("initialized");
			});
		}

		/// <summary>The products fetched from the store at Initialize.</summary>
		public List<Product> GetCatalog()
		{
			return new List<Product>(m_catalog);
		}

		/// <summary>Never charges: the purchase fails, unpaid (canceled), or as the store can't be reached.</summary>
		public void PurchaseProduct(Product product, Action<Info> onSuccess, Action<ErrorCode, Info> onError, Action<Info> onProgress)
		{
			ErrorCode error = Application.Reachable ? ErrorCode.ErrorOperationCanceled : ErrorCode.ErrorNetworkFailure;
			Application.Post(() => onError(error, new Info()));
		}

		public void FetchWallet(Action<string> onSuccess, Action<ErrorCode, string> onError = null)
		{
			Application.Post(() =>
			{
				if (Application.Reachable)
				{
					onSuccess("wallet");
				}
				else if (onError != null)
				{
					onError(ErrorCode.ErrorNetworkFailure, Application.NETWORK_MESSAGE);
				}
			});
		}

		/// <summary>Vouchers of paid purchases; none were ever paid.</summary>
		public List<Voucher> GetVouchers()
		{
			return new List<Voucher>();
		}

		public ErrorCode ConsumeVoucher(Voucher voucher)
		{
			return ErrorCode.ErrorNetworkFailure;
		}
	}
}
