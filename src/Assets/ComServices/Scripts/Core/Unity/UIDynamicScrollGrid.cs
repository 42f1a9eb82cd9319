/*
 * Keeps a small pool of item objects and reuses them to show a scrolling grid with any number of
 * entries. Init creates enough children to fill the clip height plus one extra row. SetNumChildren
 * sets the entry count, sizes the scroll bounds and resets the scroll, then lays out the pool one
 * frame later. Each clip move calls UpdateChildPositions. When the top visible row has changed, it
 * moves the pooled children down from that row, hides any past the end, and raises
 * OnUpdateItemEvent with each shown entry's data index, between OnUpdateStart and OnUpdateEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIDynamicScrollGrid : UIScrollView
{
	private class ChildItemData
	{
		public int Row
		{
			get;
			set;
		}
		
		public int ItemIndex
		{
			get;
			set;
		}
		
		public Transform Transform
		{
			get;
			set;
		}
	}

	public int						m_Columns = 1;
	public int						m_ItemWidth;
	public int						m_ItemHeight;

	private UIPanel					m_Panel;
	private List<ChildItemData>		m_Children = new List<ChildItemData>();
	private int						m_NumChildren;
	/// <summary>
	/// A value of -1 means no row has been laid out yet. The computed row is clamped to 0 or more,
	/// so the next UpdateChildPositions call always does a full layout.
	/// </summary>
	private int						m_FirstRowVisible = -1;

	private Bounds					m_Bounds = new Bounds();

	public event Action				OnUpdateStart;
	public event Action				OnUpdateEnd;
	public event Action<GameObject, int>		OnUpdateItemEvent;

	public override Bounds bounds
	{
		get { return m_Bounds; } 
	}

	private UIPanel GetPanel()
	{
		if (m_Panel == null)
		{
			m_Panel = NGUITools.FindInParents<UIPanel>(gameObject);
			// The clip-move callback is registered once, when the panel is first found.
			// UpdateChildPositions reads m_Panel directly, so GetPanel must have run before it.
			m_Panel.onClipMove = OnClipMove;
		}
		return m_Panel;
	}

	protected override void Start()
	{
		base.Start();

		GetPanel();
		
		if (m_Columns < 1)
		{
			m_Columns = 1;
		}
	}
	
	public void Init(GameObject oChildPrefab)
	{
		float fPaneHeight = GetPanel().finalClipRegion.w;
		// Example: a 500-high clip with 120-high items gives (int)4.16 + 1 = 5 rows, so Init
		// creates 5 * m_Columns children.
		int nVisibleRows = (int)(fPaneHeight / m_ItemHeight) + 1; //the plus 1 is to allow a buffer at the bottom

		int nNumChildren = nVisibleRows * m_Columns;
		for (int i = 0; i < nNumChildren; i++)
		{
			GameObject oChild = NGUITools.AddChild(gameObject, oChildPrefab);

			ChildItemData oChildData = new ChildItemData();
			oChildData.Row = -1;
			oChildData.ItemIndex = -1;
			oChildData.Transform = oChild.transform;

			m_Children.Add(oChildData);

			oChild.SetActive(false);
		}
	}

	public void SetNumChildren(int nChildren)
	{
		StartCoroutine(SetupCR(nChildren));
	}

	private IEnumerator SetupCR(int nChildren)
	{
		m_NumChildren = nChildren;

		CalculateBounds();
		ResetPosition();

		//required to ensure children aren't all set active at clickMove
		yield return null; 

		m_FirstRowVisible = -1;
		UpdateChildPositions();
	}

	private void CalculateBounds()
	{
		if (transform.childCount > 0)
		{
			// The row count rounds up, so 7 entries in 3 columns give 3 rows.
			int nNumRows = (m_NumChildren / m_Columns);
			if ((m_NumChildren % m_Columns) != 0)
			{
				nNumRows++;
			}

			float fOffsetX = (m_Columns - 1) * m_ItemWidth;
			float fOffsetY = (nNumRows - 1) * m_ItemHeight;

			Transform oChildTransform = transform.GetChild(0);

			Bounds oChildBounds = NGUIMath.CalculateRelativeWidgetBounds(oChildTransform, oChildTransform, true);

			// The bounds run from the first child's widget bounds to a copy shifted to the last
			// column and row. This lets the scroll view see the full grid size even though only
			// the pool exists.
			Bounds oAdditionalChildBounds = new Bounds(oChildBounds.center, oChildBounds.size);
			oAdditionalChildBounds.center += new Vector3(fOffsetX, -fOffsetY, 0f);

			m_Bounds = new Bounds(oChildBounds.center, oChildBounds.size);
			m_Bounds.Encapsulate(oAdditionalChildBounds);
		}
	}

	private void OnClipMove(UIPanel oPanel)
	{
		UpdateChildPositions();
	}

	private void UpdateChildPositions()
	{
		// Scrolling the content up makes clipOffset.y more negative. For example, an offset of
		// -250 with 120-high items gives row 2.
		int nFirstRowToShow = (int)(-m_Panel.clipOffset.y / m_ItemHeight);
		if (nFirstRowToShow < 0)
		{
			nFirstRowToShow = 0;
		}
		if (nFirstRowToShow != m_FirstRowVisible)
		{
			if (OnUpdateStart != null)
			{
				OnUpdateStart();
			}

			m_FirstRowVisible = nFirstRowToShow;
			int nChildIndex = m_FirstRowVisible * m_Columns;
			int nRow = m_FirstRowVisible;
			float fPosX = 0;
			float fPosY = m_FirstRowVisible * m_ItemHeight;
		
			int nFoundIndex = 0;
			// Layout starts at the pooled child that already holds the first visible row, so
			// existing children keep their rows and the pool wraps around. If no child matches,
			// index 0 is used.
			for (int i = 0; i < m_Children.Count; i++)
			{
				if (m_Children[i].Row == m_FirstRowVisible)
				{
					nFoundIndex = i;
					break;
				}
			}

			for (int i = 0; i < transform.childCount; i++)
			{
				// The modulo wraps through the pool. With 10 children and nFoundIndex 4, i = 6
				// picks child 0.
				int nDisplayIndex = (nFoundIndex + i) % m_Children.Count;
				ChildItemData oChildData = m_Children[nDisplayIndex];
				oChildData.Row = nRow;
				Transform oChildTransform = oChildData.Transform;

				oChildTransform.localPosition = new Vector3(fPosX, -fPosY, oChildTransform.localPosition.z);

				if ((i + 1) % m_Columns == 0)
				{
					fPosX = 0;
					fPosY += m_ItemHeight;
					nRow++;
				}
				else
				{
					fPosX += m_ItemWidth;
				}

				// nChildIndex + i is the data index. Children at or past m_NumChildren are hidden
				// and get Row -1, so they are never matched as a start row.
				bool bActive = (i + nChildIndex) < m_NumChildren;
				NGUITools.SetActive(oChildTransform.gameObject, bActive, false);
				if (bActive)
				{
					if (OnUpdateItemEvent != null)
					{
						OnUpdateItemEvent(oChildTransform.gameObject, nChildIndex + i);
					}
				}
				else
				{
					oChildData.Row = -1;
				}
			}

			if (OnUpdateEnd != null)
			{
				OnUpdateEnd();
			}
		}
	}
}
