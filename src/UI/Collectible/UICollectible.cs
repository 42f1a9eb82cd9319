/*
 * Shows one collectible goal. Setup must run before Start, which sets the checkbox and check mark
 * and builds an icon, either the customer icon or the icon of the first requirement's first
 * prefab. Update then counts the label up to the collected total.
 */
using UnityEngine;
using System.Linq;
using PuzzleRequirement = PuzzleRequirements.PuzzleRequirement;

public class UICollectible : MonoBehaviour {

	public GameObject m_CheckMark;
	public GameObject m_CheckBox;
	public Transform m_Icon;
    public Transform m_Icon3D;
    public UILabel m_Label;
	public GameObject m_CollectedPres;
    public float m_CountTimer = 0.3f;

	Collectible m_cr;
	/// <summary>
	/// Starting at -1 makes the first Update step show "0/required" without the collected effect;
	/// with 2 collected and a 0.3 timer, the label shows 0, 1, then 2, 0.3 seconds apart, and the
	/// effect is built at 1 and at 2.
	/// </summary>
	int m_Collected = -1;
	bool m_ShowCheckBox;
	float m_fNextTime;
	
	public void Setup(Collectible cr, bool bShowCheckbox) {
		m_cr = cr;
		m_ShowCheckBox = bShowCheckbox;
	}

	// Use this for initialization
	void Start () {
		UIGlobal.setActiveSafe(m_CheckBox, m_ShowCheckBox);
		UIGlobal.setActiveSafe(m_CheckMark, m_ShowCheckBox && m_cr.completed);
		
		GameObject icon = null;
		if (m_cr.isCustomer)
		{
			icon = Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_CustomerIcon;
		}
		else
		{
			GameObject miniGameObject = m_cr.requirement.m_Requirements[0].prefabList.FirstOrDefault();
			if (miniGameObject != null)
			{
				PuzzlePieceIcon puzzlePieceIcon = miniGameObject.GetComponent<PuzzlePieceIcon>();
				if (puzzlePieceIcon != null)
				{
					icon = puzzlePieceIcon.m_IconPrefab;
                    // Only the piece-icon path registers the 3D icon as an objective target;
                    // customer collectibles do not.
                    UIGameHUD.get.AddObjectiveTarget(m_Icon3D);
				}
			}
		}
		Prefabber.Build(icon, m_Icon, true);
	}
	
	// Update is called once per frame
	void Update () {
		if (m_cr.collected > m_Collected && Time.time > m_fNextTime)
		{
		    m_Collected++;
		    m_fNextTime = Time.time + m_CountTimer;

			m_Label.text = string.Format("{0}/{1}", m_Collected, m_cr.required);
			if (m_Collected > 0)
			{
				Prefabber.Build(m_CollectedPres, transform, true);
			}
		}
	}
}
