using UnityEngine;

/// <summary>
/// Component to store room dimensions and metadata for stencil-based room selection
/// </summary>
[System.Serializable]
public class RoomData : MonoBehaviour
{
    [Header("Room Dimensions")]
    public int width = 10;
    
    public int height = 10;
    public bool isSpecialRoom = false;


    [Header("Room Properties (Optional)")]
    public string roomType = "Standard";
    
    public int minRoomSizeToUse;
    
    public int maxRoomSizeToUse = 100;
    

    
    /// <summary>
    /// Check if this room can fit within the given dimensions
    /// </summary>
    /// <param name="availableWidth">Available width</param>
    /// <param name="availableHeight">Available height</param>
    /// <returns>True if room can fit</returns>
    public bool CanFitInSpace(int availableWidth, int availableHeight)
    {
        // Equal sizes count as fitting.
        return width <= availableWidth && height <= availableHeight;
    }

    /// <summary>
    /// Check if this room is suitable for the given room size requirements
    /// </summary>
    /// <param name="generatedWidth">Width of the generated room location</param>
    /// <param name="generatedHeight">Height of the generated room location</param>
    /// <returns>True if suitable</returns>
    public bool IsSuitableForRoomSize(int generatedWidth, int generatedHeight)
    {
        // The value compared is the longer side, not width times height. A 12×7 location gives 12,
        // accepted when it lies between minRoomSizeToUse and maxRoomSizeToUse inclusive.
        int longerSide = Mathf.Max(generatedWidth, generatedHeight);
        return longerSide >= minRoomSizeToUse && longerSide <= maxRoomSizeToUse;
    }

    /// <summary>
    /// Get the room size as a Vector2Int
    /// </summary>
    /// <returns>Room dimensions</returns>
    public Vector2Int GetSize()
    {
        return new Vector2Int(width, height);
    }

    /// <summary>
    /// Check if this room matches the required dimensions for grid placement
    /// </summary>
    /// <param name="targetWidth">Required width</param>
    /// <param name="targetHeight">Required height</param>
    /// <returns>True if dimensions match exactly</returns>
    public bool MatchesDimensions(int targetWidth, int targetHeight)
    {
        return width == targetWidth && height == targetHeight;
    }

    /// <summary>
    /// Check if this room is reasonably close to the required dimensions
    /// </summary>
    /// <param name="targetWidth">Required width</param>
    /// <param name="targetHeight">Required height</param>
    /// <param name="tolerance">Tolerance in tiles (default: 2)</param>
    /// <returns>True if dimensions are close enough</returns>
    public bool IsCloseToDimensions(int targetWidth, int targetHeight, int tolerance = 2)
    {
        // Each axis is checked on its own. A 10×10 room matches 12×8 at tolerance 2, but not
        // 13×10.
        return Mathf.Abs(width - targetWidth) <= tolerance && 
               Mathf.Abs(height - targetHeight) <= tolerance;
    }

    /// <summary>
    /// Runs only for an instance that wakes. Values read straight from a prefab asset stay as
    /// serialized.
    /// </summary>
    private void Awake()
    {
        // Validate dimensions
        if (width <= 0) width = 10;
        if (height <= 0) height = 10;
    }
}
