/*
 * Once Setup supplies a sale, this shows the sale's remaining time every frame. Zero or negative
 * time shows a last-chance text. If the sale asks for a simplified timer and more than
 * SimplifiedTimeMin hours remain, it shows whole days in a short or long phrasing. Otherwise it
 * shows hours, minutes and seconds, wrapped in a sale-ends string unless m_ShowTimeOnly is set.
 */
using UnityEngine;

public class UIDynamicSaleTimer : MonoBehaviour
{
	public UILabel m_TimerLabel;

	public bool m_ShowTimeOnly = true;

	private DynamicSaleSystem.Sale m_SaleProduct;

	public void Setup(DynamicSaleSystem.Sale oSale)
	{
		m_SaleProduct = oSale;
	}

	// Update is called once per frame
	void Update ()
	{
		if (m_SaleProduct != null)
		{
			System.TimeSpan oTimeSpan = m_SaleProduct.TimeRemaining;
			if (oTimeSpan.Ticks <= 0)
			{
				UIGlobal.setLabelTextSafe(m_TimerLabel, Localization.Get("#Sale_Ending_Last_Chance"));
			}
			else
			{
				// Days are folded into hours so the clock can go past 24. For example, 1 day
				// 3:05:09 shows as 27:05:09.
				int nTotalHours = (24 * oTimeSpan.Days) + oTimeSpan.Hours;
				string sText = string.Empty;

				if (m_SaleProduct.ShowSimplifiedTimer &&
				    nTotalHours > m_SaleProduct.SimplifiedTimeMin)
				{
					if (m_ShowTimeOnly)
					{
						if (oTimeSpan.Days == 1)
						{
							sText = UIGlobal.Localize("#Sale_Days_Remaining_Simple_Single");
						}
						else
						{
							sText = UIGlobal.Localize("#Sale_Days_Remaining_Simple_Multiple", oTimeSpan.Days.ToString());
						}
					}
					else
					{
						if (oTimeSpan.Days == 1)
						{
							sText = UIGlobal.Localize("#Sale_Days_Remaining_Single");
						}
						else
						{
							sText = UIGlobal.Localize("#Sale_Days_Remaining_Multiple", oTimeSpan.Days.ToString());
						}
					}
				}
				else
				{
					sText = nTotalHours.ToString("00") + ":" + oTimeSpan.Minutes.ToString("00") + ":" + oTimeSpan.Seconds.ToString("00");
					if (!m_ShowTimeOnly)
					{
						sText = UIGlobal.Localize("#Sale_Ends", sText);
					}
				}

				UIGlobal.setLabelTextSafe(m_TimerLabel, sText);
			}
		}
	}
}
