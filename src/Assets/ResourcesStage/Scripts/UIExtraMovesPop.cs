/*
 * A component whose only content is one public UILabel field, m_Label.
 */
using UnityEngine;

public class UIExtraMovesPop : MonoBehaviour
{
	public UILabel m_Label;
}
