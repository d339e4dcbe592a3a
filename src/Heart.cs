/*
 * Shows the sprite at index v of sprs on the Image spr.
 */
using UnityEngine;
using UnityEngine.UI;

public class Heart : MonoBehaviour
{
    public Image spr;
    public Sprite[] sprs;
    
    public void Set(int v)
    {
        spr.sprite = sprs[v];
    }
}
