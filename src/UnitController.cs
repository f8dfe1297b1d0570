/*
 * Presentation controller for one unit model: it wraps the Animator parameters for running,
 * attacking, casting, hits, falling, cheering and death, plays attack audio, toggles the
 * combinable and level-up effect objects, and adds the inherited hover outline. Awake adds a
 * TooltippableUnit so clicks select the unit, and caches IKHands; when combat starts with a
 * weapon, the weapon is shown and the left hand is blended toward it by IK.
 */
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class UnitController : HighlightableObject, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject weapon;
    
    [HideInInspector] 
    public IKHands ikHands;
    
    [SerializeField] Animator animator;
    [SerializeField] UnitAudio unitAudio;
    
    [SerializeField] private GameObject combinableHighlight;
    [SerializeField] private GameObject levelUpEffect;
    
    public UnitHealthBar healthBar;

    public void SetCombinableHighlight(bool active)
    {
        combinableHighlight.SetActive(active);
    }

    public void PlayLevelUp()
    {
        levelUpEffect.SetActive(true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Dehighlight();
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// Parameter names are hashed once and shared by all instances; they must match the Animator
    /// controller's parameter names.
    /// </summary>
    private static readonly int AttackTrigger = Animator.StringToHash("attack");
    private static readonly int Running = Animator.StringToHash("running");
    private static readonly int DeathParam = Animator.StringToHash("dead");
    private static readonly int WithWeapon = Animator.StringToHash("withWeapon");
    private static readonly int HitTrigger = Animator.StringToHash("Hit");
    private static readonly int Falling = Animator.StringToHash("falling");
    private static readonly int Cast = Animator.StringToHash("cast");
    private static readonly int Cheering = Animator.StringToHash("cheering");
    private static readonly int Speed = Animator.StringToHash("speed");

    protected override void Start()
    {
        base.Start();
        // The speed parameter is set to 1 after the base outline setup.
        animator.SetFloat(Speed, 1);
    }

    public void Hit()
    {
        animator.SetTrigger(HitTrigger);
    }

    public void Fall()
    {
        animator.SetBool(Falling, true);
    }

    public void StopFall()
    {
        animator.SetBool(Falling, false);
    }

    public void Shoot()
    {
    }

    public void FootR()
    {
    }

    public void FootL()
    {
    }

    public void Land()
    {
    }

    private void Awake()
    {
        gameObject.AddComponent(typeof(TooltippableUnit));
        ikHands = GetComponent<IKHands>();
    }

    public void startCombat()
    {
        if (weapon)
        {
            drawWeapon();
        }
    }

    public void drawWeapon()
    {
        if (weapon != null)
        {
            weapon.SetActive(true);
            animator.SetBool(WithWeapon, true);

            if (ikHands != null)
            {
                // Blends the IK weights from 1 down to 0 over 0.2 seconds with no delay; weapon
                // value 1 passes the coroutine's positive check.
                StartCoroutine(ikHands._BlendIK(false, 0.0f, 0.2f, 1));
            }
        }
    }

    public void startRunning()
    {
        animator.SetBool(Running, true);
    }

    public void stopRunning()
    {
        animator.SetBool(Running, false);
    }

    public void Attack()
    {
        // Running is cleared before the trigger fires, and an attack sound plays on each call.
        stopRunning();
        animator.SetTrigger(AttackTrigger);
        unitAudio.Attack();
    }

    public void stopAttacking()
    {
        animator.SetBool(AttackTrigger, false);
    }

    public void startCheering()
    {
        stopRunning();
        animator.SetBool(Cheering, true);
    }

    /// <summary>
    /// Set by Die and cleared by ResetToDefault; only those two change it.
    /// </summary>
    public bool Dead { get; private set; }

    public void Die()
    {
        Dead = true;
        stopRunning();
        animator.SetBool(AttackTrigger, false);
        animator.SetBool(DeathParam, true);
    }

    public void ResetToDefault()
    {
        // Clears the Dead flag and the attack, death, running and cheering parameters, but leaves
        // falling, speed and the weapon state as they are.
        Dead = false;
        animator.SetBool(AttackTrigger, false);
        animator.SetBool(DeathParam, false);
        animator.SetBool(Running, false);
        animator.SetBool(Cheering, false);
    }

    public void startCasting()
    {
        animator.SetTrigger(Cast);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(Vector3.up, new Vector3(1.0f, 2.0f, 1.0f));
    }

    public void LookAt(Vector3 targetPosition)
    {
        // Turns the whole transform, so the unit also pitches when the target is at another
        // height.
        transform.LookAt(targetPosition);
    }
}
