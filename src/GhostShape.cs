using UnityEngine;

/// <summary>
/// Shows where the active shape would land: a copy of it, pushed down while the board has room.
/// </summary>
public class GhostShape : MonoBehaviour
{
    private Shape _ghost;

    public void DrawGhost(Shape shape, Board board)
    {
        if (shape == null)
        {
            return;
        }

        if (_ghost == null)
        {
            _ghost = Instantiate(shape, shape.transform.position, shape.transform.rotation);
            // The name lets a view draw the copy apart from real blocks.
            _ghost.gameObject.name = "Ghost";
        }

        _ghost.transform.position = shape.transform.position;
        _ghost.transform.rotation = shape.transform.rotation;
        do
        {
            _ghost.MoveDown();
        } while (board.IsValidPosition(_ghost));
        _ghost.MoveUp();
    }

    public void Reset()
    {
        // The next DrawGhost copies the new active shape.
        if (_ghost != null)
        {
            Destroy(_ghost.gameObject);
        }
        _ghost = null;
    }
}
