/*
 * Spawns a floating damage number at a random point range units from this object. The number shows
 * the damage rounded down, takes its colour by index into col and is removed after five seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageIndicator : MonoBehaviour
{
    public GameObject textPrefab;
    public float range;
    public Color[] col;
    public GameObject bp;
    public void Display(float damage, int colorIndex)
    {
        GameObject text = Instantiate(textPrefab, transform.position + new Vector3(Random.Range(-1f,1f),Random.Range(-1f,1f),0).normalized * range, Quaternion.identity);
        Destroy(text, 5f);

        TextMeshProUGUI tmp = text.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        // A damage of 12.9 shows as 12.
        tmp.SetText(Mathf.Floor(damage).ToString(), true);
        // colorIndex indexes col directly: 0 normal, 1 crit, so col needs at least two entries.
        tmp.color = col[colorIndex];
    }
}
