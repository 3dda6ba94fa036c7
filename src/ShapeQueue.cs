using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shapes to come, shown at the queue positions, and the shape held aside by a swap.
/// </summary>
public class ShapeQueue : MonoBehaviour
{
    public Shape[] Shapes;
    public Transform[] QueuePositions;
    public Transform SpawnPoint;
    public Transform HoldPosition;

    private readonly List<Shape> _queue = new List<Shape>();
    private Shape _heldShape;

    private void Awake()
    {
        FillQueue();
    }

    public Shape GetNextShapeInQueue()
    {
        Shape next = _queue[0];
        _queue.RemoveAt(0);
        FillQueue();
        next.transform.position = SpawnPoint.position;
        return next;
    }

    public Shape SwapShape(Shape shape)
    {
        Shape held = _heldShape;
        _heldShape = shape;
        shape.transform.position = HoldPosition.position;
        return held != null ? held : GetNextShapeInQueue();
    }

    private void FillQueue()
    {
        while (_queue.Count < QueuePositions.Length)
        {
            _queue.Add(Instantiate(Shapes[Random.Range(0, Shapes.Length)], transform.position, Quaternion.identity));
        }

        // Each shape moves up one place as the first leaves.
        for (int i = 0; i < _queue.Count; i++)
        {
            _queue[i].transform.position = QueuePositions[i].position;
        }
    }
}
