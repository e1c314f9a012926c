using UnityEngine;
using System.Collections;

public class Spikes : MonoBehaviour
{
    private Animator animator;
    private BoxCollider2D trigger;

    public bool spikeUp;
    public bool spikeStatic; // если true — шипы не скрываются

    void Awake()
    {
        animator = GetComponent<Animator>();
        trigger = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Playing at normalized time 0 jumps straight to the state with no transition, and the
    /// collider matches the spike state.
    /// </summary>
    void Start()
    {
        // Принудительно запускаем нужное состояние и выключаем коллайдер, если шипы спрятаны
        animator.Play(spikeUp ? "Up" : "Down", 0, 0f);
        trigger.enabled = spikeUp;
    }

    public void Toggle()
    {
        if (spikeStatic) return; // если статик — ничего не меняем

        spikeUp = !spikeUp;

        if (spikeUp)
        {
            animator.SetTrigger("spikeUp");
            // The collider turns on 0.15 s after raising, if the spikes are still up, but turns off at
            // once when lowering.
            StartCoroutine(EnableColliderDelayed(0.15f));
        }
        else
        {
            animator.SetTrigger("spikeDown");
            trigger.enabled = false;
        }
    }

    private IEnumerator EnableColliderDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        trigger.enabled = spikeUp;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The spikeUp check keeps lowered spikes harmless.
        if (!spikeUp) return;

        if (other.CompareTag("Player"))
        {
            Player.Instance.OnSpikeDamage();
        }
        else if (other.CompareTag("Enemy"))
        {
            Destroy(other.gameObject);
        }
    }
}
