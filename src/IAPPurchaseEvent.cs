/*
 * Carries one purchase status change as a game event. It holds the product, its new status, the
 * order id, an error string and whether the validation server reported an error. All are fixed at
 * construction because the setters are private.
 */
using UnityEngine;

/// <summary>
/// Called when a product purchase event informs a status change. 
/// </summary>
public class IAPPurchaseEvent : ZGameEvent
{
	public IAPPurchaseEvent(IAPManager.zIAPProduct oProduct, IAPManager.PurchaseStatus eStatus, string sOrderID, string sError, bool bHadValidationServerError)
		: base()
	{
		Product = oProduct;
		Status = eStatus;
		OrderID = sOrderID;
		Error = sError;
		HadValidationServerError = bHadValidationServerError;
	}

	public IAPManager.zIAPProduct Product { get; private set; }
	public IAPManager.PurchaseStatus Status { get; private set; }
	public string OrderID { get; private set; }
	public string Error { get; private set; }
	public bool HadValidationServerError { get; private set; }
}
