using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/FloorObject")]
public class FloorObject : ScriptableObject
{
    [Header("Regular Room Prefabs")]
    public GameObject[] rooms; // Array for regular room prefabs
    
    [Header("Special Room Prefabs")]
    public GameObject[] specialRooms; // Array for special/large room prefabs
    
    [Header("Boss Room Prefabs")]
    public GameObject[] bossRooms; // Array for boss room prefabs
    
    // Method to get all available room types
    public GameObject[] GetAllRooms()
    {
        // A null array in the asset becomes an empty one, so callers can loop without a null
        // check.
        return rooms ?? new GameObject[0];
    }
    
    // Method to get special rooms
    public GameObject[] GetSpecialRooms()
    {
        return specialRooms ?? new GameObject[0];
    }
    
    // Method to get boss rooms
    public GameObject[] GetBossRooms()
    {
        return bossRooms ?? new GameObject[0];
    }
    
    // Method to choose the correct array based on rectangle dimensions
    // Maximum size: Width: 15, Height: 15, Total Cells: 100
    public GameObject[] GetRoomArrayBySize(int width, int height)
    {
        // Either a large area or one long side makes a room special; a 10 by 11 room (110 cells)
        // counts as special, and so does a 16 by 2 room.
        int totalCells = width * height;
        int maxDimension = Mathf.Max(width, height);
        
        // Choose special rooms if dimensions are large
        // Uses more than 100 cells OR any dimension exceeds 15
        if (totalCells > 100 || maxDimension > 15)
        {
            return GetSpecialRooms();
        }
        
        // Otherwise use regular rooms
        return GetAllRooms();
    }
}
