using System.Collections.Generic;
using UnityEngine;

public class FloorProcess : MonoBehaviour
{
    public Generation g;
    public TileCombine tc;

    private void Start()
    {
        // Generation runs first; the tilemaps are merged after a fixed 2-second delay, on the
        // assumption that the room objects exist by then.
        g.GenerateDungeon();
        Invoke("DelayedStart",2f);
    }

    private void DelayedStart()
    {
        tc.sourceTilemaps = g.createdRoomObjects.ToArray();
        tc.CombineTilemaps();
    }
}

[System.Serializable]
public class BSPNode
{
    public RectInt bounds;
    public BSPNode leftChild;
    public BSPNode rightChild;
    public RectInt room;
    public bool hasRoom;

    public BSPNode(RectInt bounds)
    {
        this.bounds = bounds;
        this.leftChild = null;
        this.rightChild = null;
        this.hasRoom = false;
    }

    // Check if this node is a leaf (no children)
    public bool IsLeaf()
    {
        return leftChild == null && rightChild == null;
    }

    // Split the node into two children
    public bool Split(int minRoomSize)
    {
        if (!IsLeaf())
            return false;

        // Random split direction
        bool splitHorizontally = Random.Range(0f,1f) > 0.5f;

        // Cut across the longer side when the area is clearly elongated
        if (bounds.width > bounds.height && (float)bounds.width / bounds.height >= 1.25f)
            splitHorizontally = false;
        else if (bounds.height > bounds.width && (float)bounds.height / bounds.width >= 1.25f)
            splitHorizontally = true;

        // Both children must be at least minRoomSize; the split is refused unless the usable range
        // is strictly wider than that.
        int max = (splitHorizontally ? bounds.height : bounds.width) - minRoomSize;
        if (max <= minRoomSize)
            return false; // Not enough space to split

        // Random split position
        int splitPoint = Random.Range(minRoomSize, max);

        if (splitHorizontally)
        {
            leftChild = new BSPNode(new RectInt(bounds.x, bounds.y, bounds.width, splitPoint));
            rightChild = new BSPNode(new RectInt(bounds.x, bounds.y + splitPoint, bounds.width, bounds.height - splitPoint));
        }
        else
        {
            leftChild = new BSPNode(new RectInt(bounds.x, bounds.y, splitPoint, bounds.height));
            rightChild = new BSPNode(new RectInt(bounds.x + splitPoint, bounds.y, bounds.width - splitPoint, bounds.height));
        }
        return true;
    }

    // Create a room within the leaf node
    public void CreateRoom(int minRoomSize, int maxRoomSize)
    {
        if (!IsLeaf())
        {
            if (leftChild != null) leftChild.CreateRoom(minRoomSize, maxRoomSize);
            if (rightChild != null) rightChild.CreateRoom(minRoomSize, maxRoomSize);
            return;
        }

        // Calculate maximum room size within bounds
        int roomPadding = 2;
        int maxRoomWidth = bounds.width - (roomPadding * 2);
        int maxRoomHeight = bounds.height - (roomPadding * 2);

        if (maxRoomWidth < minRoomSize || maxRoomHeight < minRoomSize)
            return; // Not enough space for a room

        // Random room size within constraints
        int roomWidth = Random.Range(minRoomSize, Mathf.Min(maxRoomSize, maxRoomWidth));
        int roomHeight = Random.Range(minRoomSize, Mathf.Min(maxRoomSize, maxRoomHeight));

        // Center the room within the bounds
        int roomX = bounds.x + roomPadding + (maxRoomWidth - roomWidth) / 2;
        int roomY = bounds.y + roomPadding + (maxRoomHeight - roomHeight) / 2;

        room = new RectInt(roomX, roomY, roomWidth, roomHeight);
        hasRoom = true;
    }

    // Get all rooms in this node and its children
    public List<RectInt> GetRooms()
    {
        // Returns rooms depth-first, left before right, and skips leaves that were too small to
        // get a room.
        List<RectInt> rooms = new List<RectInt>();

        if (IsLeaf())
        {
            if (hasRoom)
                rooms.Add(room);
        }
        else
        {
            if (leftChild != null) rooms.AddRange(leftChild.GetRooms());
            if (rightChild != null) rooms.AddRange(rightChild.GetRooms());
        }

        return rooms;
    }
}
