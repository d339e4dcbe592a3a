using UnityEngine;

/// <summary>
/// Copies the sprite from target every frame, so sprR mirrors its animation.
/// </summary>
public class Clone : MonoBehaviour
{
    public GameObject target;
    public bool sprite;
    public SpriteRenderer sprR;
    private SpriteRenderer targetRenderer;
    // Start is called before the first frame update
    void Start()
    {
        targetRenderer = target.GetComponent<SpriteRenderer>();
    }
    void Update()
    {
        if(sprite) {
            sprR.sprite = targetRenderer.sprite;
        }
    }
}
