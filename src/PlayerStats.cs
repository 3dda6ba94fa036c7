/*
 * PlayerTime formats seconds as mm:ss, so 125.7 becomes "02:05". PlayerStats holds score, lines,
 * time and level, all starting at zero.
 */
using UnityEngine;

public struct PlayerTime
{
	readonly float _time;
	public PlayerTime(float time)
	{
		this._time = time;
	}
	public override string ToString()
	{
		var min = Mathf.Floor(_time / 60).ToString("00");
		var sec = Mathf.Floor(_time % 60).ToString("00");
        return $"{min}:{sec}";
	}
}

public class PlayerStats
{
	public int Score;
	public int Lines;
	public PlayerTime Time;
	public int Level;

	public PlayerStats()
	{
		Score = 0;
		Lines = 0;
		Level = 0;
		Time = new PlayerTime(0);
	}
}
