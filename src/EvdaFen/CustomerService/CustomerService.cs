using UnityEngine;

namespace EvdaFen.CustomerService
{
	/// <summary>
	/// What customer support knows of the player: whether they have paid for anything, recorded
	/// when a purchase is delivered and kept in PlayerPrefs.
	/// </summary>
	public class CustomerService
	{
		private const string HasUserPayKey = "customer_service_has_user_pay";
		private static readonly CustomerService instance = new CustomerService();

		public static CustomerService Instance
		{
			get { return instance; }
		}

		public bool HasUserPay()
		{
			return PlayerPrefs.GetInt(HasUserPayKey, 0) == 1;
		}

		/// <summary>Records a delivered purchase.</summary>
		public void RecordPurchase()
		{
			PlayerPrefs.SetInt(HasUserPayKey, 1);
			PlayerPrefs.Save();
		}
	}
}
