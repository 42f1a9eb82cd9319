/*
 * Passes a sale to the optional timer so the button can show its countdown.
 */
using UnityEngine;

public class UIDynamicSaleMapButton : MonoBehaviour
{
	public GameObject m_Button;
	public UIDynamicSaleTimer m_Timer;

	public void Setup(DynamicSaleSystem.Sale oSale)
	{
		if (m_Timer != null)
		{
			m_Timer.Setup(oSale);
		}
	}
}
