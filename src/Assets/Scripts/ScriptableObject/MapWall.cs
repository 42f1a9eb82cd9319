/*
 * Places pooled map node buttons on the child points of m_MapPoints for one stretch of the level
 * map and keeps only the on-screen ones alive. SetNodes sorts the points by name and pairs them
 * with consecutive node numbers from a start node. It then refreshes visibility immediately and
 * every half second. Nodes leaving the screen return to the pool and are rebuilt when they come
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MapWall : MonoBehaviour
{
    // ----------------------
    //  Game Object References
    // ----------------------
    public Transform    m_MapPoints;
    public GameObject   m_MainChef;
    public MeshFilter   m_Plane;

    public List<GameObject> m_Characters = new List<GameObject>();

    public List<Transform> orderedTrans { get; private set; }
    public int             orderedTransCount { get { return (orderedTrans == null) ? 0 : orderedTrans.Count; } }

    // ----------------------
    //  Runtime Members
    // ----------------------
    private int m_StartNode;

    private HashSet<Transform>  m_VisibleTransforms;
    private Dictionary<Transform, MapNode> m_VisibleNodes;

    void EnableLevelSpecificCharacters(int baseLevelIndex) {
        // The main chef shows only when the wall's first node is the first level of the selected
        // set.
        bool isMainLevelChef = (Game.Get.selected.firstLevelIndexInSet == baseLevelIndex);
        UIGlobal.setActiveSafe(m_MainChef, isMainLevelChef);
    }

    List<Transform> CalcOrderedPoints() {
        if (m_MapPoints == null) {
            return null;
        }
        
        List<Transform> orderedTrans = new List<Transform>(m_MapPoints.childCount);
        foreach (Transform trans in m_MapPoints) {
            orderedTrans.Add(trans);
        }
        
        // Ordered by name as strings, so "P10" sorts before "P2"; point names must sort in node
        // order.
        orderedTrans.Sort( (Transform a, Transform b) => string.Compare(a.name, b.name) );
        
        return orderedTrans;
    }

    public void SetNodes( int nNode)
    {
        PuzzleLevelGame pPuzzleLevelGame = Game.Get.puzzleLevelGame;

        EnableLevelSpecificCharacters(pPuzzleLevelGame.GetNodeLevelIndex(nNode));

        orderedTrans = CalcOrderedPoints();
        if (orderedTrans == null) {
            return;
        }

        m_StartNode = nNode;
        m_VisibleTransforms = new HashSet<Transform>();
        m_VisibleNodes = new Dictionary<Transform, MapNode>();
        
        UpdateNodeVisibility();
        // Each call starts another half-second refresh loop, which runs until the GameObject is
        // deactivated or destroyed.
        StartCoroutine(crUpdateNodeVisibility(0.5f));
    }

    public void UpdateNodeVisibility()
    {        
        if (Map.Get == null) {
            return;
        }
        
        PuzzleLevelGame pPuzzleLevelGame = Game.Get.puzzleLevelGame;
        
        Map.ui      pUI = Map.Get.m_UI;
        // The i-th sorted point shows node m_StartNode + i. The walk stops at the first invalid
        // node, leaving later points empty.
        int         nNode = m_StartNode;
        for(int i = 0; i < orderedTrans.Count; ++i)
        {
            Transform pTrans = orderedTrans[i];
            if(!pPuzzleLevelGame.IsNodeValid(nNode))
                break;

            if(Map.Get.IsTransformOnScreen(pTrans))
            {
                if(!m_VisibleTransforms.Contains(pTrans)) 
                {
                    //Unrotate for text
                    pTrans.localRotation = Quaternion.Euler(new Vector3(0,0, pTrans.localRotation.eulerAngles.z));


                    //Add it to the pool
                    int nLevel = pPuzzleLevelGame.GetNodeLevelIndex(nNode);
                    // Negative level numbers mark viral nodes, which use the viral button and the
                    // negated, positive number.
                    if (nLevel >= 0) {
                        AddNode(pUI.m_MapButton, nLevel, pTrans);
                    }
                    else {
                        AddNode(pUI.m_MapButtonViral, -nLevel, pTrans);
                    }

                    m_VisibleTransforms.Add(pTrans);
                }
            }
            else
            {
                // Off-screen points release their node to the pool, so coming back on screen
                // builds a fresh one.
                m_VisibleTransforms.Remove(pTrans);
                MapNode node = null;
                if (m_VisibleNodes.TryGetValue(pTrans, out node)) {
                    node.ReturnToPool();
                }
                m_VisibleNodes.Remove(pTrans);
            }
            nNode++;
        }
    }

    private IEnumerator crUpdateNodeVisibility(float refreshRate)
    {
        while(true)
        {
            yield return new WaitForSeconds(refreshRate);
            UpdateNodeVisibility();
        }
    }
    
    private void AddNode(GameObject prefab, int nLevel, Transform t)
    {       
        MapNode pNodeObject = Map.Get.GetMapNodeFromPool(prefab, t);
        pNodeObject.transform.rotation = Quaternion.identity;

        MapNode pNodeScript = pNodeObject.GetComponent<MapNode>();
        // Dictionary.Add throws on a repeated transform; UpdateNodeVisibility calls this only for
        // transforms not yet in m_VisibleTransforms.
        m_VisibleNodes.Add(t, pNodeScript);
        pNodeScript.Set(nLevel, true);
    }

    public void SetNodeState(int indexInSet, MapNode.eState nodeState) {
        // Index 0 is rejected along with out-of-range indexes, and only nodes currently on screen
        // change state.
        if (orderedTrans != null && indexInSet < orderedTrans.Count && indexInSet > 0) {
            Transform nodeTransform = orderedTrans[indexInSet];
            MapNode node = null;
            if (m_VisibleNodes.TryGetValue(nodeTransform, out node) && node != null)
            {
                node.SetState(nodeState);
            }
        }
    }

}
