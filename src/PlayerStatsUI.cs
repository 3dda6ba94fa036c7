/*
 * Writes PlayerStats to text fields. Time, lines and level change at once, while the shown score
 * climbs one point per 0.01 seconds toward the latest target.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerStatsUI : MonoBehaviour
{

  public TextMeshProUGUI TimeText;
  public TextMeshProUGUI ScoreText;
  public TextMeshProUGUI LinesText;
  public TextMeshProUGUI LevelText;

  public TextMeshProUGUI GameOverScoreText;

  int _targetScoreValue = 0;
  int _currentScoreValue = 0;

  private void Awake()
  {
    StartCoroutine(CountScore());
  }

  // Public
  public void UpdateUI(PlayerStats stats)
  {
    _targetScoreValue = stats.Score;
    TimeText.text = stats.Time.ToString();
    LinesText.text = stats.Lines.ToString();
    LevelText.text = stats.Level.ToString();
  }

  IEnumerator CountScore()
  {
    while (true)
    {
      // The count only goes up, so a lower target leaves the shown value unchanged.
      if (_currentScoreValue < _targetScoreValue)
      {
        _currentScoreValue++;
      }

      ScoreText.text = _currentScoreValue.ToString("N0");
      yield return new WaitForSeconds(0.01f);
    }

  }

  public void UpdateGameOverScreen(PlayerStats playerStats)
  {
    // Uses the real score, not the partly counted value.
    GameOverScoreText.text = playerStats.Score.ToString("N0");
  }

}
