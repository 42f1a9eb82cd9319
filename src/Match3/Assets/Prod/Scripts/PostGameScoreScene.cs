/*
 * Shows the current level's high score in the label when the object starts, and skips this if the
 * game, the progress tracking, the level or the label is missing.
 */
using UnityEngine;

public class PostGameScoreScene : MonoBehaviour
{
    public GameObject m_HighScoreFlair = null;
    public UILabel m_ScoreLabel = null;

	void Start ()
	{
	    if (Game.Get != null && Game.Get.progressTracking != null)
        {
            ProgressTracking.Level level = Game.Get.progressTracking.GetLevel();

            if (level != null && m_ScoreLabel != null)
            {
                m_ScoreLabel.text = "" + level.highScore;
            }
        }
	}
}
