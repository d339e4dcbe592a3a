// Stand-in for the A* Pathfinding Project package (Pathfinding): there are no obstacles, so a path is the
// straight line from start to end, delivered to the callback on the Seeker's next Update.
using System.Collections.Generic;
using UnityEngine;

// As in the package, AstarPath lives in the global namespace.
public class AstarPath : MonoBehaviour
{
    public int scanCount;

    public void Scan()
    {
        scanCount++;
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
    }

    public class Seeker : MonoBehaviour
    {
        private Path pending;
        private OnPathDelegate pendingCallback;

        public bool IsDone() => pending == null;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var p = new Path();
            p.vectorPath.Add(start);
            p.vectorPath.Add(end);
            pending = p;
            pendingCallback = callback;
            return p;
        }

        private void Update()
        {
            if (pending == null) return;
            Path p = pending;
            OnPathDelegate cb = pendingCallback;
            pending = null;
            pendingCallback = null;
            cb?.Invoke(p);
        }
    }
}
