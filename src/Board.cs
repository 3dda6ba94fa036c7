/*
 * Keeps a SizeX by SizeY grid of block transforms that have been locked in place, and answers
 * whether a falling shape's blocks fit. Callers move a shape, ask IsValidPosition, and call
 * LockShapeToGrid when it can fall no further. ClearCompletedRows then removes full rows and
 * shifts the rows above down one cell for each cleared row. The top HeaderSize rows get no
 * background cells and count as over the limit.
 */
using System;
using UnityEngine;

public class Board : MonoBehaviour
{
	public int SizeX = 10;
	public int SizeY = 10;
	public int HeaderSize = 8;
	public GameObject[] EmptyCellGameObjects;	
	public GameObject ClearRowEffect;

	/// <summary>
	/// Indexed [x, y] by a block's rounded world position, so board cells sit at integer world
	/// coordinates starting at 0,0.
	/// </summary>
	private Transform[,] _grid;

	public bool IsValidPosition(Shape shape)
	{
		foreach (Transform child in shape.transform)
		{
			Vector2 position = Vectorf.Round(child.position);

			if (!IsWithinBoardBoundaries(position))
			{
				return false;
			}

			if (IsCellOccupied(position, shape))
			{
				return false;
			}
		}

		return true;
	}

	public bool IsOverLimit(Shape shape)
    {
		foreach (Transform child in shape.transform)
		{
			// With SizeY 10 and HeaderSize 8, any block at y 2 or higher is over the limit.
			if (child.transform.position.y >= (SizeY - HeaderSize))
			{
				return true;
			}
		}
		return false;
	}

	public int ClearCompletedRows()
    {
		int rowCount = 0;
		for (int y = 0; y < SizeY; y++)
		{
			if (RowIsComplete(y))
			{
				Instantiate(ClearRowEffect, _grid[5, y].transform.position, Quaternion.identity);
				ClearRow(y);
				MoveRowsDown(y);
				rowCount++;
				// The rows above have just shifted into y, so the same index is checked again; two
				// stacked full rows are both caught this way.
				y--;
			}
		}
		return rowCount;
	}

	public void LockShapeToGrid(Shape shape)
	{
		foreach (Transform child in shape.transform)
		{
			Vector2 position = Vectorf.Round(child.position);
			// Rounding snaps small float drift to the nearest cell before the cast to an index.
			_grid[(int)position.x, (int)position.y] = child;
		}
	}
	
	private void Awake()
	{
		_grid = new Transform[SizeX, SizeY];
	}

	private void Start()
	{
		CreateEmptyCells();
	}

	private void CreateEmptyCells()
	{
		for (int x = 0; x < SizeX; x++)
		{
			for (int y = 0; y < (SizeY - HeaderSize); y++)
			{
				GameObject cell = Instantiate(GetRandomEmptyCell(), new Vector3(x, y, 0), Quaternion.identity);
				cell.transform.parent = transform;
			}
		}
	}

	private bool IsCellOccupied(Vector2 position, Shape shape)
	{
		// A cell whose block's parent is this same shape counts as free, so a shape never collides
		// with its own blocks.
		return _grid[(int)position.x, (int)position.y] != null && _grid[(int)position.x, (int)position.y].parent != shape.transform;
	}

	private GameObject GetRandomEmptyCell()
	{
		int randomValue = UnityEngine.Random.Range(0, EmptyCellGameObjects.Length);
		return EmptyCellGameObjects[randomValue];
	}

	private bool IsWithinBoardBoundaries(Vector2 position)
	{
		return position.x >= 0 && position.x < SizeX && position.y >= 0;
	}

	private bool RowIsComplete(int y)
	{
		for (int x = 0; x < SizeX; x++)
		{
			if (_grid[x, y] == null)
			{
				return false;
			}
		}
		return true;
	}

	private void ClearRow(int y)
	{
		for (int x = 0; x < SizeX; x++)
		{
			if (_grid[x, y] != null)
			{
				Destroy(_grid[x, y].gameObject);
			}
			_grid[x, y] = null;
		}
	}

	private void MoveRowDown(int y)
	{
		for (int x = 0; x < SizeX; x++)
		{
			if (_grid[x, y] != null)
			{
				_grid[x, y - 1] = _grid[x, y];
				_grid[x, y] = null;
				_grid[x, y - 1].position += new Vector3(0, -1, 0);
			}
		}
	}

	private void MoveRowsDown(int startY)
	{
		for (int y = startY; y < SizeY; y++)
		{
			MoveRowDown(y);
		}
	}
}
