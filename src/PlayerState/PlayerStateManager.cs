/*
 * Tracks the player's lines, score, level and elapsed time in one PlayerStats object, and pushes
 * it to a PlayerStatsUI found in the scene after each change. Clearing lines counts down toward a
 * level up every ten lines and raises OnLevelUp. Awake must run before Start, which starts a timer
 * that refreshes the time once per real second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerState
{
  public class PlayerStateManager : MonoBehaviour
  {
    private PlayerStats _playerStats;
    private PlayerStatsUI _statsUI;
    private int _linesUntilLevelUp = 10;

    // Public
    public Action<int> OnLevelUp;
    public void UpdateLinesCleared(int lines)
    {
      _playerStats.Lines += lines;
      // If one call clears more lines than remain, the level still rises only once. For example,
      // with 2 lines left and 4 cleared, the counter reaches -2, then resets to 10.
      _linesUntilLevelUp -= lines;

      IncrementLevel();
      _statsUI.UpdateUI(_playerStats);
    }

    public void UpdateScore(int score)
    {
      _playerStats.Score += score;
      _statsUI.UpdateUI(_playerStats);
    }

    public int CurrentLevel()
    {
      return _playerStats.Level;
    }

    public void IncrementLevel()
    {
      if (_linesUntilLevelUp <= 0)
      {
        _linesUntilLevelUp = 10;
        _playerStats.Level++;
        OnLevelUp?.Invoke(_playerStats.Level);
      }
    }

    // Lifecycle
    private void Awake()
    {
      _playerStats = new PlayerStats();
      _statsUI = FindObjectOfType<PlayerStatsUI>();
    }

    private void Start()
    {
      _statsUI.UpdateUI(_playerStats);
      StartCoroutine(IncrementTimer());
    }

    // Timer
    IEnumerator IncrementTimer()
    {
      while (true)
      {
        // The shown time trails Time.time by 3 seconds, so at Time.time 10 it is 7.
        _playerStats.Time = new PlayerTime(Time.time - 3f);
        _statsUI.UpdateUI(_playerStats);
        yield return new WaitForSecondsRealtime(1f);
      }
    }

    // Final Score
    public void SetFinalScore()
    {
      _statsUI.UpdateGameOverScreen(_playerStats);
    }

  }

}
