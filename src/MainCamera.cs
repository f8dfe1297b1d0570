/*
 * Controls the main camera: scroll-wheel zoom, smooth moves between a starting view and the attack
 * and block lanes on phase changes, and the pause menu. Phase handlers only set a target position
 * and rotation. Update steps the camera toward these targets at cameraSpeed per second and clears
 * each target once it is reached. Zoom changes both the transform and the stored angle and height,
 * so later lane moves keep the zoom level.
 */
using UnityEngine;
using static Shared.GamePhaseManager;
using UnityEngine.Localization.Settings;

public class MainCamera : MonoBehaviour
{
    /// <summary>
    /// Kept in step with the camera's X rotation; the lane moves use it as their target pitch.
    /// </summary>
    private int _cameraAngle = 50;

    [SerializeField]
    private int cameraZDistance = -50;

    [SerializeField]
    private int initialCameraYDistance = 250;
    /// <summary>
    /// Starts at 250 whatever initialCameraYDistance holds; only the Instant moves read the
    /// serialized value.
    /// </summary>
    private int _cameraYDistance = 250;

    private float cameraSpeed = 80;

    private const int MINCameraAngle = 35;
    private const int MAXCameraAngle = 60;

    private const int MINCameraYDistance = 200;
    private const int MAXCameraYDistance = 300;
    public GameObject pauseMenu;

    [SerializeField]
    private float blockLaneOffset = 60f;

    [SerializeField]
    private Vector3 attackReplayPosition = new(120, 200, 100);

    [SerializeField]
    private Vector3 attackReplayRotation = new(40, 270, 0);

    [SerializeField]
    private Vector3 blockReplayPosition = new(-40, 200, 70);

    [SerializeField]
    private Vector3 blockReplayRotation = new(40, 90, 0);
    private Vector3? _nextRotation;
    private Vector3? _nextPosition;

    [SerializeField]
    private Vector3 startingPosition;

    [SerializeField]
    private Vector3 startingRotation;

    public async void Start()
    {
        // The locale list is only valid after localization has initialized, so the first available
        // locale is selected after awaiting it.
        await LocalizationSettings.InitializationOperation.Task;
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[0];

        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            ps.BuyPhaseStarted += (s, e) => { MoveToStartingPosition(); };
            ps.AttackPhaseStarted += MoveToAttackLane;
            ps.BlockPhaseStarted += MoveToBlockLane;
        });
    }

    private void Update()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling back tilts and raises the camera by 2 per frame: starting at 50, the angle
        // climbs to 60 and the height to 300. Scrolling forward lowers the height to 200 but stops
        // the angle at 36, since 34 would fall below 35.
        if (scrollInput < 0)
        {
            if (_cameraAngle < MAXCameraAngle)
            {
                _cameraAngle += 2;
                Vector3 currEuler = transform.eulerAngles;
                currEuler.x += 2;
                transform.eulerAngles = currEuler;
            }
            if (_cameraYDistance < MAXCameraYDistance)
            {
                _cameraYDistance += 2;
                Vector3 currPos = transform.position;
                currPos.y += 2;
                transform.position = currPos;
            }
        }
        else if (scrollInput > 0)
        {
            if (_cameraAngle - 2 >= MINCameraAngle)
            {
                _cameraAngle -= 2;
                Vector3 currEuler = transform.eulerAngles;
                currEuler.x -= 2;
                transform.eulerAngles = currEuler;
            }
            if (_cameraYDistance > MINCameraYDistance)
            {
                _cameraYDistance -= 2;
                Vector3 currPos = transform.position;
                currPos.y -= 2;
                transform.position = currPos;
            }
        }

        if (_nextPosition.HasValue)
        {
            // MoveTowards caps each step at cameraSpeed * deltaTime; at 80 units per second and 60
            // fps, the camera moves about 1.33 units per frame.
            transform.position = Vector3.MoveTowards(transform.position, _nextPosition.Value, cameraSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.position, _nextPosition.Value) < 0.01f)
            {
                _nextPosition = null;
            }
        }

        if (_nextRotation.HasValue)
        {
            // Each Euler component moves by the same per-frame cap in degrees, and the target
            // clears once the angles are within 0.01.
            transform.eulerAngles = Vector3.MoveTowards(transform.eulerAngles, _nextRotation.Value, cameraSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.eulerAngles, _nextRotation.Value) < 0.01f)
            {
                _nextRotation = null;
            }
        }


        if (Input.GetKeyDown("escape"))
        {
            togglePauseMenu();
        }
    }

    public void togglePauseMenu()
    {
        if (pauseMenu.activeInHierarchy)
        {
            pauseMenu.SetActive(false);
        }
        else
        {
            pauseMenu.SetActive(true);
        }

    }

    public void lockInTurn()
    {
        Shared.GameState.Instance.skipToNextPhase();
    }

    public void MoveToStartingPosition()
    {
        _nextRotation = startingRotation;
        _nextPosition = startingPosition;
    }

    private void MoveToStartingPositionInstant()
    {
        transform.SetPositionAndRotation(startingPosition, Quaternion.Euler(startingRotation));
    }

    public void MoveToAttackLane()
    {
        // Uses the current zoomed angle and height, not the initial values.
        _nextRotation = new Vector3(_cameraAngle, 0, 0);
        _nextPosition = new Vector3(0, _cameraYDistance, cameraZDistance);
    }

    private void MoveToAttackLaneInstant()
    {
        transform.SetPositionAndRotation(new Vector3(0, initialCameraYDistance, cameraZDistance), Quaternion.Euler(_cameraAngle, 0, 0));
    }

    public void MoveToBlockLane()
    {
        _nextRotation = new Vector3(_cameraAngle, 0, 0);
        // Same height and pitch as the attack view, shifted blockLaneOffset along X.
        _nextPosition = new Vector3(blockLaneOffset, _cameraYDistance, cameraZDistance);
    }

    private void MoveToBlockLaneInstant()
    {
        transform.SetPositionAndRotation(new Vector3(blockLaneOffset, initialCameraYDistance, cameraZDistance), Quaternion.Euler(_cameraAngle, 0, 0));
    }

    private void MoveToAttackReplay()
    {
        // Clears any pending targets so that Update does not pull the camera away from the replay
        // view.
        _nextRotation = _nextPosition = null;
        transform.SetPositionAndRotation(attackReplayPosition, Quaternion.Euler(attackReplayRotation));
    }

    private void moveToBlockReplay()
    {
        _nextRotation = _nextPosition = null;
        transform.SetPositionAndRotation(blockReplayPosition, Quaternion.Euler(blockReplayRotation));
    }
}
