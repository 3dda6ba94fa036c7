using UnityEngine;

/// <summary>
/// A falling shape; its blocks are its direct children and it turns about its own position.
/// </summary>
public class Shape : MonoBehaviour
{
    public void MoveLeft()
    {
        Move(new Vector3(-1, 0, 0));
    }

    public void MoveRight()
    {
        Move(new Vector3(1, 0, 0));
    }

    public void MoveDown()
    {
        Move(new Vector3(0, -1, 0));
    }

    public void MoveUp()
    {
        Move(new Vector3(0, 1, 0));
    }

    public void RotateRight()
    {
        // A negative turn about z is clockwise.
        transform.Rotate(0, 0, -90);
    }

    public void RotateLeft()
    {
        transform.Rotate(0, 0, 90);
    }

    private void Move(Vector3 offset)
    {
        transform.position += offset;
    }
}
