using System.Collections;
using System.Linq;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
	// Plays and sets up each pregame powerup the player switched on before the round.
	IEnumerator crPowerupPresentation()
	{
		foreach (PowerupInventoryEvent.Inventory inv in Game.Get.powerupInventory.getInvList(true))
		{
			if (!inv.enabled)
			{
				continue;
			}

			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupPregameStart));
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupIndividualPregameStart));

			PuzzlePiece ppTarget = inViewPieces.Where(pp => pp.isPGPowerupSubmissive).ToList().RandomElement();
			Transform tTarget = GetGiveAwayPowerupTargetIfValid(inv);
			if (tTarget == null && ppTarget != null)
			{
				tTarget = ppTarget.transform;
			}

			PowerupInventoryEvent.GiveAwayPowerupQueueEntry oGiveAway = inv.IsGiveAway() ? Game.Get.powerupInventory.PeekGiveAwayPowerup() : null;
			UsePowerup(inv);
			inv.ForceDisabled();

			PowerupPresentation pup = new PowerupPresentation(inv, true, Environment.get.m_CenterAnchor, tTarget);
			while (pup.wait)
			{
				yield return null;
			}

			PowerupSetup pPowerupSetup = pup.uiGameObject != null ? pup.uiGameObject.GetComponent<PowerupSetup>() : null;
			if (pPowerupSetup != null)
			{
				pPowerupSetup.PreSetup(inv, oGiveAway != null ? oGiveAway.m_GiftParameter : 0);
				pPowerupSetup.DoSetup(inv, ppTarget != null ? ppTarget.boardSpot : null, tTarget, this);
				while (pPowerupSetup != null && pPowerupSetup.m_bWaitingForSetupDone)
				{
					yield return null;
				}
				if (pPowerupSetup != null)
				{
					ZDestroy.Destroy(pPowerupSetup.gameObject);
				}
			}

			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupPregameFinish));
		}
	}
}
