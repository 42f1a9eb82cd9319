/*
 * Serializable data that describes map rewards. A reward info holds a list of gifts with
 * quantities and a list of extra requirements, such as a star count or invited friends, each with
 * one integer parameter. A reward is attached either to a level, optionally needing that level
 * completed, or to the end of a chapter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapRewardGift
{
	public zFriendFlixUser.GiftTypes	m_Gift;
	public int							m_Quantity;

	public MapRewardGift(zFriendFlixUser.GiftTypes giftType, int nQuantity)
	{
		m_Gift = giftType;
		m_Quantity = nQuantity;
	}
}

[Serializable]
public class LevelMapReward
{
	public int						m_Level;
	public bool						m_RequiresLevelComplete = false;
	public MapRewardInfo			m_RewardInfo;
}

[Serializable]
public class EndChapterReward
{
	public int						m_Chapter;
	public MapRewardInfo			m_RewardInfo;
}

[Serializable]
public class MapRewardRequirement
{
	public enum RequirementType
	{
		StarCount,
		InviteFriends,

		invalid
	}

	public RequirementType	m_Requirement;
	public int				m_Parameter;

	public MapRewardRequirement(RequirementType reqType, int nParameter)
	{
		m_Requirement = reqType;
		m_Parameter = nParameter;
	}
}


[Serializable]
public class MapRewardInfo
{
	public List<MapRewardGift>				m_Rewards = new List<MapRewardGift>();
	public List<MapRewardRequirement>		m_AdditionalRequirements = new List<MapRewardRequirement>();
}
