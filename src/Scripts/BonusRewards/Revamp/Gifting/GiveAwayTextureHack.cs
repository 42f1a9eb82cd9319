using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiveAwayTextureHack : MonoBehaviour
{
    // This is a super lightweight hack that gives all of the UITextures in the list an oscillating depth.
    // This encourages the UI to redraw, thus forcing the UITextures to refresh.
    // 
    // All of the UITextures must be in the list otherwise the hack and the subsequent broken textures will be limited to the UITexture they want to render on.
    public List<UITexture> textures;
    
    void Awake()
    {
        if (Game.Get.gameState == Game.eStates.puzzle)
        {
            StartCoroutine(crDepthHack());
        }
    }
    
    /// <summary>
    /// Runs for 60 frames, moving depth by +1 and then -1. After an even number of frames each
    /// texture is back at its starting depth.
    /// </summary>
    IEnumerator crDepthHack()
    {
        int nPolarity = 1;
        for (int i = 0; i < 60; ++i)
        {
            for (int j = 0; j < textures.Count; ++j)
            {
                UITexture pTexture = textures[j];
                pTexture.depth += nPolarity;
            }

            nPolarity *= -1;
            
            yield return null;  // wait one frame
        }
    }
}
