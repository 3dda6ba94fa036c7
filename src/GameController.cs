/*
 * Runs a round of the falling-block game. Each frame it drops the active shape on a timer and
 * reads keys to move, rotate, hard-drop, soft-drop or swap it; the ghost is redrawn afterward in
 * LateUpdate. Every move asks the Board whether the shape still fits and undoes the step if it
 * does not. When a timed drop fails, the shape either lands, which locks it, clears rows, scores
 * and schedules the next shape through OnShapeLanded, or, if it sits in the header, ends the game.
 */
using PlayerState;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[System.Serializable]
public class GameState
{
    /// <summary>
    /// Values are in seconds; OnLevelUp lowers the default drop interval as levels are gained.
    /// </summary>
    public float ShapeDefaultDropInterval = 0.5f;
    public float ShapeSoftDropInterval = 0.05f;
    public float KeyRepeatRateInterval = 0.05f;
    public float ShapeSpawnDelay = 0.2f;
}

[System.Serializable]
public class PlayerKeyBindings
{
    public KeyCode Left;
    public KeyCode Right;
    public KeyCode Rotate;
    public KeyCode SoftDrop;
    public KeyCode HardDrop;
    public KeyCode SwapShape;
}

public class GameController : MonoBehaviour
{
    public GameState GameState;
    public PlayerKeyBindings KeyBindings;
    
    private Board _gameBoard;
    private ShapeQueue _shapeQueue;
    private Shape _activeShape;
    private GhostShape _ghostShape;

    /// <summary>
    /// Allows one swap per shape: SwapShape clears it and LandShape sets it again.
    /// </summary>
    private bool _shapeStoringEnabled = true;
    
    /// <summary>
    /// False between a landing and the delayed NextShape call, which pauses drops and input during
    /// that gap.
    /// </summary>
    private bool _shapeActive = true;
    public System.Action OnShapeLanded;
    
    /// <summary>
    /// An absolute Time.time at which the next gravity step happens.
    /// </summary>
    private float _nextDropTime;
    
    // We use this rather than calling it directly from GameState as we are changing things slightly when softdropping
    private float _currentDropInterval;
    /// <summary>
    /// Absolute time before which a held left or right key will not move the shape again.
    /// </summary>
    private float _nextShapeMoveTime;
    /// <summary>
    /// Update does nothing until Time.time passes this; Awake sets it one second ahead.
    /// </summary>
    private float _currentGameDelayTime;
    private bool _gameOver;
    
    public GameObject BackgroundMusicObject;
    
    public Button RestartButton;

    PlayerStateManager _playerStateManager;

    public GameObject CloudEffect;
    public GameObject StarsEffect;
    public GameObject StarsEffect2;
    bool _softDropping;

    PlayableDirector _playableDirector;
    public PlayableAsset GameOverAnimationPlayable;
    private void Awake()
    {
        _shapeQueue = FindObjectOfType<ShapeQueue>();
        _gameBoard = FindObjectOfType<Board>();
        _ghostShape = FindObjectOfType<GhostShape>();
        _playerStateManager = FindObjectOfType<PlayerStateManager>();
        _playableDirector = FindObjectOfType<PlayableDirector>();
        
        _currentDropInterval = GameState.ShapeDefaultDropInterval;
        _nextDropTime = _currentDropInterval;
        _nextShapeMoveTime = 0f;
        _currentGameDelayTime = Time.time + 1f;
        RestartButton.onClick.AddListener(RestartGame);
    }

    void Start()
    {
        // The first spawn is requested directly, and after that each landing schedules the next
        // spawn through OnShapeLanded.
        SpawnNextShape();
        OnShapeLanded += SpawnNextShape;
        _playerStateManager.OnLevelUp += OnLevelUp;
    }

    private void OnLevelUp(int level)
    {
        // At levels 5, 10, 15 and so on the default interval drops by 0.05, so 0.5 becomes 0.45 at
        // level 5 and 0.40 at level 10; the soft-drop interval is unchanged.
        if (level % 5 == 0)
        {
            GameState.ShapeDefaultDropInterval -= 0.05f; // Increase speed
        }
    }

    private void Update()
    {
        if (_gameOver)
        {
            return;
        }
        
        if (_currentGameDelayTime > Time.time)
        {
            return;
        }
        
        DropShape();
        
        if (_shapeActive)
        {
            HandlePlayerInput();
        }
    }

    private void LateUpdate()
    {
        if (_gameOver)
        {
            return;
        }
        
        // Runs after Update, so the ghost reflects this frame's moves and drops.
        _ghostShape.DrawGhost(_activeShape, _gameBoard);
    }

    private void SpawnNextShape()
    {
        // NextShape runs after ShapeSpawnDelay seconds (0.2 by default); until then _shapeActive
        // stays false.
        Invoke(nameof(NextShape), GameState.ShapeSpawnDelay);
    }

    private void NextShape()
    {
        _activeShape = _shapeQueue.GetNextShapeInQueue();
        _shapeActive = true;
        AudioManager.Instance.PlaySpawnAudio();
        _ghostShape.Reset();
    }
    private void DropShape()
    {
        if (_activeShape == null)
        {
            return;
        }
        
        if (_shapeActive == false)
        {
            return;
        }
        
        if(Time.time > _nextDropTime )
        {
            if (_softDropping)
            {
                // One point for each gravity step taken while the soft-drop key is held.
                _playerStateManager.UpdateScore(PlayerScore.ForSoftDrop());
            }
            _activeShape.MoveDown();
            // The next step is scheduled from now rather than from the old deadline, so a late
            // frame pushes back later steps.
            _nextDropTime = Time.time + _currentDropInterval;
            
            // The shape is moved first and tested afterward, so a failed test means the step just
            // taken is the one that did not fit.
            if (!_gameBoard.IsValidPosition(_activeShape) && _shapeActive)
            {
                // The header check runs on the overlapping position, one row below the last valid
                // one.
                if (_gameBoard.IsOverLimit(_activeShape))
                {
                    GameOver();
                }
                else
                {
                    LandShape();
                }
            }
        }
    }

    void LandShape()
    {
        _shapeActive = false;
        // Undoes the failed downward step so the shape is locked at its last valid position.
        _activeShape.MoveUp();
        _gameBoard.LockShapeToGrid(_activeShape);
        int rowCount = _gameBoard.ClearCompletedRows();
        
        if (rowCount > 0)
        {
            // The shake grows with the number of rows: 2 rows give intensity 0.06 for half a
            // second.
            CameraShake.Instance.StartShake(0.03f * rowCount, 0.5f);
            AudioManager.Instance.PlayRowCompleteAudio(rowCount);
        }
        
        _playerStateManager.UpdateLinesCleared(rowCount);
        // FromRows returns 0 for zero rows, so a landing that clears nothing adds no row score.
        _playerStateManager.UpdateScore(PlayerScore.FromRows(rowCount, _playerStateManager.CurrentLevel()));

        AudioManager.Instance.PlaySoftDropAudio();
        _shapeStoringEnabled = true;
        OnShapeLanded?.Invoke();
    }

    private void GameOver()
    {
        // Moves the shape back out of the overlap it just stepped into, as LandShape does.
        _activeShape.MoveUp();
        Destroy(_ghostShape);

        _gameOver = true;
        // Input isn't read in the frame that ended the game, so the final score stays final.
        _shapeActive = false;
        
        _playableDirector.playableAsset = GameOverAnimationPlayable;
        _playableDirector.Play();

        _playerStateManager.SetFinalScore();
        
        BackgroundMusicObject.SetActive(false);
    }

    private void HandlePlayerInput()
    {
        if (_activeShape == null)
        {
            return;
        }
        
        // The else-if chain handles at most one of these actions per frame, in this priority
        // order; the soft-drop check below runs every frame regardless.
        if (Input.GetKeyDown(KeyBindings.HardDrop))
        {
            HardDropActiveShape();
        }
        else if (Input.GetKey(KeyBindings.Left))
        {
            // Left and right use GetKey, so a held key keeps moving the shape, paced by
            // KeyRepeatRateInterval in the move methods.
            MoveActiveShapeLeft();
        }
        else if (Input.GetKey(KeyBindings.Right))
        {
            MoveActiveShapeRight();
        }
        else if (Input.GetKeyDown(KeyBindings.Rotate))
        {
            RotateActiveShapeRight();
        }
        else if (Input.GetKeyDown(KeyBindings.SwapShape) && _shapeStoringEnabled)
        {
            SwapShape();
        }
        
        SoftDropActiveShape();
        
        if (Input.GetKeyUp(KeyBindings.Left) || Input.GetKeyUp(KeyBindings.Right))
        {
            // Releasing a direction resets the repeat timer, so the next press moves on its first
            // frame instead of waiting out the interval.
            _nextShapeMoveTime = Time.time;
        }
    }

    private void SwapShape()
    {
        // The swapped-in shape is placed where the outgoing one was.
        var previousLocation = _activeShape.transform.position;
        _activeShape = _shapeQueue.SwapShape(_activeShape);
        _activeShape.transform.position = previousLocation;
        if (!_gameBoard.IsValidPosition(_activeShape))
        {
            // If it doesn't fit there, it is swapped straight back, as a blocked rotation is undone.
            _activeShape = _shapeQueue.SwapShape(_activeShape);
            _activeShape.transform.position = previousLocation;
            return;
        }
        _ghostShape.Reset();
        
        AudioManager.Instance.PlaySwapAudio();
        Instantiate(StarsEffect2, _activeShape.transform.position, Quaternion.identity);
        
        _shapeStoringEnabled = false;
        
    }

    private void HardDropActiveShape()
    {
        Instantiate(CloudEffect, _activeShape.transform.position, Quaternion.identity);
        // Every step is counted, including the final blocked one: a shape that can fall 5 rows
        // takes 6 steps and scores 12.
        var hardDropCount = 0;
        bool cannotGoLower = false;
        while (!cannotGoLower)
        {
            _activeShape.MoveDown();
            hardDropCount++;
            
            if (!_gameBoard.IsValidPosition(_activeShape))
            {
                _playerStateManager.UpdateScore(PlayerScore.ForHardDrop(hardDropCount));
                
                cannotGoLower = true;
                CameraShake.Instance.StartShake(0.03f, .25f);
                AudioManager.Instance.PlayHardDropAudio();
                Instantiate(StarsEffect, _activeShape.transform.position, Quaternion.identity);
                
                // The shape is left just above the obstacle but not locked; the next timed step in
                // DropShape fails and lands it.
                _activeShape.MoveUp();
            }
        }
    }

    private void SoftDropActiveShape()
    {
        if (Input.GetKeyDown(KeyBindings.SoftDrop))
        {
            // A deadline of zero lets DropShape step on the same frame the key goes down.
            _nextDropTime = 0f;
        }
        
        if (Input.GetKey(KeyBindings.SoftDrop))
        {
            _softDropping = true;
            // Changes the interval DropShape uses for its next scheduling, 0.05 seconds by
            // default.
            _currentDropInterval = GameState.ShapeSoftDropInterval;
        }
        else
        {
            _softDropping = false;
            _currentDropInterval = GameState.ShapeDefaultDropInterval;
        }
    }

    private void RotateActiveShapeRight()
    {
        _activeShape.RotateRight();
        // The sound plays even when the rotation is undone below.
        AudioManager.Instance.PlayRotateAudio();

        if (!_gameBoard.IsValidPosition(_activeShape))
        {
            // A blocked rotation is reverted by rotating the other way; no other positions are
            // tried.
            _activeShape.RotateLeft();
        }
    }

    private void MoveActiveShapeRight()
    {
        if (Time.time > _nextShapeMoveTime)
        {
            _activeShape.MoveRight();

            if (!_gameBoard.IsValidPosition(_activeShape))
            {
                _activeShape.MoveLeft();
            }
            // With the default 0.05 interval, a held key moves the shape at most about 20 cells
            // per second.
            _nextShapeMoveTime = Time.time + GameState.KeyRepeatRateInterval;
        }
    }
    
    private void MoveActiveShapeLeft()
    {
        if (Time.time > _nextShapeMoveTime)
        {
            _activeShape.MoveLeft();
            if (!_gameBoard.IsValidPosition(_activeShape))
            {
                _activeShape.MoveRight();
            }

            _nextShapeMoveTime = Time.time + GameState.KeyRepeatRateInterval;
        }
    }
    
    public void RestartGame()
   {
        // Reloading the current scene by name rebuilds all scene objects and their state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
